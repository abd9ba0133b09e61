/*
 * Keeps captured errors as rows of a SQLite Error table and hands them to a web-service callback
 * that the caller supplies. Insert and Delete go through DatabaseHelper and raise
 * OnTableDataChanged only when the write succeeds. Tags and PropertyTags store their lists as JSON
 * text columns. Sync sends this single instance on a new thread, while SyncUp sends a batch of
 * stored rows on the calling thread.
 */
#pragma warning disable 1591 // xml comments

using com.bralavel.mobile.shared.AppAnalytics;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Threading;

namespace com.bralavel.mobile.shared.DataClasses
{
	public class Error : TableBase
	{
		[SQLite.PrimaryKeyAttribute, SQLite.AutoIncrementAttribute]
		public int _ID { get; set; }
		public string _StackTrace { get; set; }
		public string _Message { get; set; }
		public string _TagsJson { get; set; }
		public string _PropertiesJson { get; set; }
		public static void Insert(Error _error)
		{
			if (DatabaseHelper.Insert(_error))
			{
				OnTableDataChanged(null);
			}
		}
		public void Delete()
		{
			// Reloads the row by its key before deleting it, so the delete works on what the table
			// holds for _ID rather than on this in-memory copy.
			if (DatabaseHelper.Delete(Find.ById(_ID.ToString())))
			{
				OnTableDataChanged(null);
			}
		}
        /// <summary>
        /// Each get deserializes a new list, so changes to the returned list are lost unless the
        /// list is assigned back through the setter; PropertyTags works the same way with Prop
        /// objects.
        /// </summary>
        [SQLite.Ignore]
        public List<string> Tags
        {
            get
            {
                // A null column, as on a new Error, reads as an empty list, but assigning null
                // stores the JSON text null, which then reads back as null.
                if (this._TagsJson == null)
                {
                    return new List<string>();
                }
                else
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(_TagsJson);
                }
            }
            set
            {
                this._TagsJson = Newtonsoft.Json.JsonConvert.SerializeObject(value);
            }
        }

        [SQLite.Ignore]
        public List<BralaVel.secure.bralavel.com.v2.Prop> PropertyTags
        {
            get
            {
                if (this._PropertiesJson == null)
                {
                    return new List<BralaVel.secure.bralavel.com.v2.Prop>();
                }
                else
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<List<BralaVel.secure.bralavel.com.v2.Prop>>(_PropertiesJson);
                }
            }
            set
            {
                this._PropertiesJson = Newtonsoft.Json.JsonConvert.SerializeObject(value);
            }
        }

        public void Sync(
                    Func<Guid, List<Error>, bool> sendErrorsEntriesToWebService,
                    Guid apiAuthenticationKey
                )
        {
            // An empty key skips the send entirely and starts no thread.
            if (apiAuthenticationKey == Guid.Empty)
            {
                return;
            }

            var thread = new Thread(delegate () //1. Send error asynchronously, so errors inside will fail with out locking the UI.
            {
                try
                {
                    var errorsToSendToCloud = new List<Error>();
                    // Only this instance is sent, in a one-item list; the callback's result is
                    // ignored, and any exception is swallowed so the caller never sees it.
                    errorsToSendToCloud.Add(this);
                    if (errorsToSendToCloud != null && errorsToSendToCloud.Count > 0)
                    {
                        sendErrorsEntriesToWebService(apiAuthenticationKey, errorsToSendToCloud);
                    }
                }
                catch
                {
                } //NOTE: Never allow errors to interrupt App flow again
            }
            );
            thread.Start();
        }

        public class Find
        {
            public static List<Error> All()
            {
                string query = "SELECT * FROM Error";
                return DatabaseHelper.Query<Error>(query);
            }

            public static Error ById(string _Id)
            {
                string query = "SELECT * FROM Error WHERE _ID=?";
                // The id is bound to the ? placeholder as a parameter, not joined into the SQL
                // text; the first match is returned, or null when there is none.
                var results = DatabaseHelper.Query<Error>(query, _Id);
                if (results != null && results.Count > 0)
                {
                    return results[0];
                }
                return null;
            }
        }

        public static bool SyncUp(long serverUtcOffsetInTicks, Func<Guid, List<Error>, TimeSpan, bool> sendErrorsEntriesToWebService, Guid apiAuthenticationKey, long pageSize, bool spawnNewThreading, TimeSpan connectionTimeout)
        {
            bool success = true;
            try
            {
              
                var errorsToSendToCloud = Find.All();
                if (errorsToSendToCloud != null && errorsToSendToCloud.Count > 0)
                {
                    // At most the first 10 rows from Find.All go out in one call, in the order the
                    // query returns them; for example, 25 stored rows still send only 10.
                    var limit = 10;
                    errorsToSendToCloud = new List<Error>(System.Linq.Enumerable.Take(errorsToSendToCloud, limit));

                    // A failed send, or an exception, makes SyncUp return false.
                    if (!sendErrorsEntriesToWebService(apiAuthenticationKey, errorsToSendToCloud, connectionTimeout)) return false;
                }
                
                success = true;
            }
            catch (Exception exception)
            {
                // Exceptions from the query or from the callback are reported through ErrorLogging
                // and become a false result instead of propagating.
                ErrorLogging.SendError(exception, false);
                success = false;
            }

            return success;
        }
	}
}
