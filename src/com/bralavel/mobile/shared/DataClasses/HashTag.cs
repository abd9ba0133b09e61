/*
 * Keeps hashtag rows in SQLite, looked up by GUID or by Qrl, and merges server results into them.
 * ProcessApiGetResponse upserts each returned tag through Find.ByGUID, Insert and Update. It then
 * records the server's most recent modified time in a shared property, which GetLastSync reads
 * back. HitMe records a use of a tag as a local HashTagEntry and sends it to the server on a
 * separate thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace com.bralavel.mobile.shared.DataClasses
{
    public class HashTag : TableBase
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int _ID { get; set; } // Primary Key

        public string _GUID { get; set; } // Alternate Key

        public short _RecordStatus { get; set; } // Record Status

        public string _Tag { get; set; }

        public string _Description { get; set; }

        public string _Qrl { get; set; }

        public class Find
        {
            /// <summary>
            /// Returns the first row with the Qrl, or null when there is none.
            /// </summary>
            public static HashTag ByQrl(string _QRL)
            {
                var lstHashTags = DatabaseHelper.Query<HashTag>("SELECT * FROM HashTag WHERE _Qrl=?", _QRL);
                if (lstHashTags != null && lstHashTags.Count > 0) return lstHashTags[0];
                return null;
            }

            public static List<HashTag> AllAvailable()
            {
                // Only rows whose status column is 0 are returned.
                return DatabaseHelper.Query<HashTag>("SELECT * FROM HashTag WHERE _RecordStatus=0");
            }

            public static HashTag ByGUID(string _Guid)
            {
                var lstHashTags = DatabaseHelper.Query<HashTag>("SELECT * FROM HashTag WHERE _GUID=?", _Guid);
                if (lstHashTags != null && lstHashTags.Count > 0) return lstHashTags[0];
                return null;
            }
        }

        /// <summary>
        /// Inserts only when no row has the GUID; a duplicate yields false and no notification.
        /// </summary>
        public static bool Insert(HashTag _hashtag)
        {
            Boolean _return = false;
            if (HashTag.Find.ByGUID(_hashtag._GUID) == null)
            {
                if (_return = DatabaseHelper.Insert(_hashtag))
                {
                    OnTableDataChanged();
                }
            }

            return _return;
        }

        public static bool Update(HashTag hashTag)
        {
            // The short status widens to long here and is narrowed back to short in the overload.
            return Update(hashTag._GUID, hashTag._RecordStatus, hashTag._Tag, hashTag._Description, hashTag._Qrl);
        }

        /// <summary>
        /// Overwrites the status, tag, description and Qrl of the row with this GUID. It returns
        /// false when no such row exists, and notifies listeners only on a successful update.
        /// </summary>
        public static bool Update(string _GUID, long _RecordStatus, string _Tag, string _Description, string _Qrl)
        {
            var existing_record = HashTag.Find.ByGUID(_GUID);
            if (existing_record != null)
            {
                existing_record._RecordStatus = (short)_RecordStatus;
                existing_record._Tag = _Tag;
                existing_record._Description = _Description;
                existing_record._Qrl = _Qrl;

                Boolean _return = DatabaseHelper.Update(existing_record);
                if (_return)
                {
                    OnTableDataChanged();
                }

                return _return;
            }
            else
            {
                return false;
            }
        }

        public static void ProcessApiGetResponse(com.mobile.api.HashTagsResponse response, Action<Exception> onErrorCallback)
        {
            // A null response returns early and leaves the last-sync time untouched.
            if (response == null) return;

            com.bralavel.mobile.shared.AppSharedProperties.Sync.SyncProperties.Set.ConsoleOutput("Getting hashtags");

            try
            {
                List<DataClasses.HashTag> lstHashTags = response.HashTags();

                if (lstHashTags != null)
                {
                    foreach (DataClasses.HashTag newHashTag in lstHashTags.ToList())
                    {
                        if (HashTag.Find.ByGUID(newHashTag._GUID) != null)
                        {
                            HashTag.Update(newHashTag);
                        }
                        else
                        {
                            HashTag.Insert(newHashTag);
                        }
                    }
                }

                // This is reached only when every tag was merged without an exception, so a
                // failure leaves the previous mark in place for the next fetch.
                SetLastSync(response.header.MostRecentResultModifiedUtc);
            }
            catch (Exception ex)
            {
                onErrorCallback(ex);
            }
        }

        public static DateTime GetLastSync()
        {
            DateTime result;

            try
            {
                string key = "LastSync-HashTag";
                result = new DateTime(2000, 1, 1, 00, 00, 00);

                // A missing or unparsable value falls back to 1 January 2000 at midnight, through
                // the catch block.
                result = Convert.ToDateTime(SharedProperty.GetValue(key, result.ToString()), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                result = new DateTime(2000, 1, 1, 00, 00, 00);
            }

            return result;
        }

        public static void SetLastSync(DateTime value)
        {
            // Invariant culture keeps the stored text readable by GetLastSync whatever the device
            // culture.
            SharedProperty.Set("LastSync-HashTag", value.ToString(CultureInfo.InvariantCulture));
        }

        public bool HitMe(Guid _guid, DateTime _localTime, DateTime _utcTime, Decimal _longitude, Decimal _latitude, Int64 _gpsAccuracy, Guid _authority, TimeSpan connectionTimeout)
        {
            DataClasses.HashTagEntry newHashTagEntry = new DataClasses.HashTagEntry();

            newHashTagEntry._GUID = _guid.ToString();
            newHashTagEntry._RecordStatus = (int)DatabaseHelper.Records.Status.available;
            newHashTagEntry._UserGUID = _authority.ToString();
            newHashTagEntry._HashTagGUID = this._GUID;
            newHashTagEntry._Longitude = _longitude.ToString();
            newHashTagEntry._Latitude = _latitude.ToString();
            newHashTagEntry._GpsAccuracy = (int)_gpsAccuracy;
            // Stored as the text form of false.
            newHashTagEntry._IsSynced = false.ToString();
            newHashTagEntry._DateTimeLocal = _localTime.Ticks;
            newHashTagEntry._DateTimeUtc = _utcTime.Ticks;

            // The entry is saved locally before the upload starts, so a local copy exists before
            // the send begins.
            DataClasses.HashTagEntry.Insert(newHashTagEntry);

            // The upload runs on a new thread, so HitMe returns true without waiting for or
            // checking the server call.
            new Thread(() => {
                com.mobile.api.ServerSync.Insert.HashtagHit(ApplicationPreferences.AuthenticationKey, newHashTagEntry, true, connectionTimeout);
            }).Start();

            return true;
        }
    }
}
