/*
 * Decodes JSON push payloads into typed record snapshots, applies them to the local store or
 * account settings, and registers the device's push token with an Azure Notification Hub.
 * pushNotificationData.Deserialize reads a "type" name and an "obj" body. It turns the body back
 * into text and hands it to the matching Pn*Data.Deserialize. Push then takes the shared lock,
 * casts the snapshot by its kind and writes it through that kind's InsertOrUpdate or
 * AccountSettings properties. All JSON here uses LocalisationOptions. A token refresh passes
 * through two methods to a new thread that registers the token with tags and saves it in
 * preferences.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading;
using ByteSmith.WindowsAzure.Messaging;
using com.bralavel.mobile.shared.DataClasses;
using BralaVel.secure.bralavel.com.v2;

namespace com.bralavel.mobile.shared
{
    public class PushNotificationsHelper
    {
        /// <summary>
        /// Push holds this lock for its whole body, so two payloads are never applied at the same
        /// time and one payload's read, compare and write steps don't interleave with another's.
        /// </summary>
        private static object SynchroniseMessagedReceivedLock = new object();

        /// <summary>
        /// Dates are written as ISO text, and Unspecified zone handling makes parsed DateTime
        /// values carry Unspecified kind rather than being converted to local time or UTC.
        /// </summary>
        static JsonSerializerSettings LocalisationOptions = new JsonSerializerSettings()
        {
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            DateTimeZoneHandling = DateTimeZoneHandling.Unspecified
        };

        /// <summary>
        /// Clock entry snapshot from a payload. Push compares its LastModifiedUtc ticks with the
        /// stored row's _ModifiedUtc before it updates a row in place.
        /// </summary>
        [Serializable]
        public class PnClockEntryData
        {
            public Guid GUID { get; set; }
            public RecordStatus RecordStatus { get; set; }
            public com.bralavel.mobile.shared.DataClasses.ClockEntry.ClockAction ClockAction { get; set; }
            public DateTime ClockDateTime { get; set; }
            public Guid ClockAuthority { get; set; }
            public Guid EmployeeGUID { get; set; }
            public Guid ContextEntryGUID { get; set; }
            public Guid JobCodeGUID { get; set; }
            public DateTime LastModifiedUtc { get; set; }

            /// <summary>
            /// Parses a body that pushNotificationData.Deserialize has turned back into text.
            /// Fields missing from the JSON keep their defaults, such as Guid.Empty and
            /// DateTime.MinValue.
            /// </summary>
            public static PnClockEntryData Deserialize(string jsonData)
            {
                return JsonConvert.DeserializeObject<PnClockEntryData>(jsonData, LocalisationOptions);
            }
        }

        /// <summary>
        /// Push writes only AllowJobAdditions, EnforceGps and CollectHashTag from this snapshot,
        /// and only into AccountSettings of the signed-in user on the same account.
        /// </summary>
        [Serializable]
        public class PnUserData
        {
            public Guid GUID { get; set; }
            public Guid AccountGUID { get; set; }
            public RecordStatus RecordStatus { get; set; }
            public User.RoleType Role { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public bool AllowJobAdditions { get; set; }
            public bool EnforceGps { get; set; }
            /// <summary>
            /// Nullable, so an absent or null value reaches AccountSettings.CollectHashTag as null
            /// rather than 0.
            /// </summary>
            public int? CollectHashTag { get; set; }
            public DateTime LastModifiedUtc { get; set; }

            public static PnUserData Deserialize(string jsonData)
            {
                return JsonConvert.DeserializeObject<PnUserData>(jsonData, LocalisationOptions);
            }
        }

        /// <summary>
        /// Push passes RequestCompletedUnits and ParentContextGUID to ActivityCode.InsertOrUpdate
        /// as text and LastModifiedUtc as ticks.
        /// </summary>
        [Serializable]
        public class PnActivityCodeData
        {
            public Guid GUID { get; set; }
            public Guid AccountGUID { get; set; }
            public RecordStatus RecordStatus { get; set; }
            public string Code { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public bool MeasureKpiData { get; set; }
            public Guid DefaultKpiGUID { get; set; }
            public decimal DefaultKpiTargetScore { get; set; }
            public bool RequestCompletedUnits { get; set; }
            public Guid ParentContextGUID { get; set; }
            public DateTime LastModifiedUtc { get; set; }

            public static PnActivityCodeData Deserialize(string jsonData)
            {
                return JsonConvert.DeserializeObject<PnActivityCodeData>(jsonData, LocalisationOptions);
            }
        }

        /// <summary>
        /// Push stores booleans, decimals and GUIDs of this snapshot as their ToString text.
        /// PromptJobCodes is therefore stored as "True" or "False", which
        /// ActivityCodeUIHelper.TryPrompt compares with false.ToString().
        /// </summary>
        [Serializable]
        public class PnJobCardData
        {
            public Guid GUID { get; set; }
            public Guid AccountGUID { get; set; }
            public RecordStatus RecordStatus { get; set; }
            public JobCardType ContextType { get; set; }
            public string Reference { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public bool EnforceGps { get; set; }
            public bool PromptJobCodes { get; set; }
            public bool MeasureKpiData { get; set; }
            public Guid DefaultKpiGUID { get; set; }
            public decimal DefaultKpiTargetScore { get; set; }
            public decimal DefaultKpiTargetTolerance { get; set; }
            public bool RequestCompletedUnits { get; set; }
            public string StartQrl { get; set; }
            public string StopQrl { get; set; }
            public Guid ParentContextGUID { get; set; }
            public DateTime LastModifiedUtc { get; set; }

            public static PnJobCardData Deserialize(string jsonData)
            {
                return JsonConvert.DeserializeObject<PnJobCardData>(jsonData, LocalisationOptions);
            }
        }

        /// <summary>
        /// Carries both local and UTC start and finish times. Push stores all four, and may replace
        /// OwnerGUID before storing.
        /// </summary>
        [Serializable]
        public class PnJobInstanceData
        {
            public Guid GUID { get; set; }
            public RecordStatus RecordStatus { get; set; }
            public Guid OwnerGUID { get; set; }
            public Guid ContextGUID { get; set; }
            public DateTime LocalStart { get; set; }
            public DateTime LocalFinish { get; set; }
            public DateTime UtcStart { get; set; }
            public DateTime UtcFinish { get; set; }
            public DateTime LastModifiedUtc { get; set; }
            public string JobName { get; set; }

            public static PnJobInstanceData Deserialize(string jsonData)
            {
                return JsonConvert.DeserializeObject<PnJobInstanceData>(jsonData, LocalisationOptions);
            }
        }

        /// <summary>
        /// Push writes this snapshot only when AccountGUID matches the signed-in account.
        /// </summary>
        [Serializable]
        public class PnEmployeeData
        {
            public Guid GUID { get; set; }
            public Guid AccountGUID { get; set; }
            public RecordStatus RecordStatus { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public bool EnforceGps { get; set; }
            public string Qrl { get; set; }
            public string DepartmentCode { get; set; }
            public DateTime LastModifiedUtc { get; set; }

            public static PnEmployeeData Deserialize(string jsonData)
            {
                return JsonConvert.DeserializeObject<PnEmployeeData>(jsonData, LocalisationOptions);
            }
        }

        /// <summary>
        /// A payload's "type" text is parsed into these names with Enum.Parse, so renaming a member
        /// changes which payloads decode. Deserialize has no case for pnKpi or
        /// pnDeviceActionInstructions.
        /// </summary>
        public enum DataTypeFlags
        {
            pnClockEntry,
            pnEmployee,
            pnActivityCode,
            pnJobCard,
            pnJobInstance,
            pnKpi,
            pnUser,
            pnDeviceActionInstructions,
        }

        /// <summary>
        /// Pairs a decoded snapshot with its kind. data is typed object and Push casts it by
        /// dataType, so the two must agree or the cast throws InvalidCastException.
        /// </summary>
        public class pushNotificationData
        {
            public Object data;
            public DataTypeFlags dataType;

            public pushNotificationData(Object obj, DataTypeFlags objType)
            {
                data = obj;
                dataType = objType;
            }

            public static String Serialize(pushNotificationData dataObj) { return JsonConvert.SerializeObject(dataObj, LocalisationOptions); }
            public static pushNotificationData Deserialize(String jsonStr)
            {
                Dictionary<string, object> dataObj = new Dictionary<string, object>();
                // The top level must be a JSON object. A payload without an "obj" or "type" key
                // throws KeyNotFoundException at the lookups below.
                dataObj = JsonConvert.DeserializeObject<Dictionary<string, Object>>(jsonStr, LocalisationOptions);

                // A nested object comes out of the dictionary as a JSON token. Writing it back to
                // text lets each typed Deserialize parse it with the same settings.
                String subJsonStr = JsonConvert.SerializeObject(dataObj["obj"], LocalisationOptions);

                // Case-sensitive name match. An unknown name throws ArgumentException. Numeric
                // text also parses, for example "2" gives pnActivityCode.
                var type = (DataTypeFlags)Enum.Parse(typeof(DataTypeFlags), dataObj["type"].ToString());

                switch (type)
                {
                    case DataTypeFlags.pnClockEntry:
                        return new pushNotificationData(PnClockEntryData.Deserialize(subJsonStr), DataTypeFlags.pnClockEntry);
                    case DataTypeFlags.pnEmployee:
                        return new pushNotificationData(PnEmployeeData.Deserialize(subJsonStr), DataTypeFlags.pnEmployee);
                    case DataTypeFlags.pnActivityCode:
                        return new pushNotificationData(PnActivityCodeData.Deserialize(subJsonStr), DataTypeFlags.pnActivityCode);
                    case DataTypeFlags.pnJobCard:
                        return new pushNotificationData(PnJobCardData.Deserialize(subJsonStr), DataTypeFlags.pnJobCard);
                    case DataTypeFlags.pnJobInstance:
                        return new pushNotificationData(PnJobInstanceData.Deserialize(subJsonStr), DataTypeFlags.pnJobInstance);
                    case DataTypeFlags.pnUser:
                        return new pushNotificationData(PnUserData.Deserialize(subJsonStr), DataTypeFlags.pnUser);
                    // Reached for pnKpi, pnDeviceActionInstructions and numeric values outside the
                    // named members. The null result makes Push do nothing.
                    default:
                        return null;
                }
            }

            /// <summary>
            /// Applies one decoded payload. A null argument does nothing. Every case breaks out of
            /// the switch, so at most one store write happens per call.
            /// </summary>
            public static void Push(pushNotificationData dataObj)
            {
                lock (SynchroniseMessagedReceivedLock)
                {
                    if (dataObj != null)
                    {
                        switch (dataObj.dataType)
                        {
                            case DataTypeFlags.pnClockEntry:
                                // Cast follows dataType, which Deserialize set together with the
                                // matching snapshot type.
                                PnClockEntryData pnClockEntryData = (PnClockEntryData)dataObj.data;
                                // Looks up the local row by the GUID's string form, which is the
                                // key format the store is queried with here.
                                com.bralavel.mobile.shared.DataClasses.ClockEntry oldEntry = com.bralavel.mobile.shared.DataClasses.ClockEntry.Find.ByGUID(pnClockEntryData.GUID.ToString());
                                // A row whose local status is deleted never takes the in-place
                                // update and always goes to InsertOrUpdate below.
                                if (oldEntry != null && oldEntry._RecordStatus != (short)DatabaseHelper.Records.Status.deleted)
                                {
                                    // An equal stamp still applies: stored 100 with payload 100
                                    // updates, while payload 99 is ignored. isSynced must also be
                                    // true, so local edits still waiting to upload are not
                                    // overwritten.
                                    if (pnClockEntryData.LastModifiedUtc.Ticks >= oldEntry._ModifiedUtc && oldEntry.isSynced)
                                    {
                                        oldEntry._RecordStatus = (short)pnClockEntryData.RecordStatus;
                                        oldEntry._ClockAction = (int)pnClockEntryData.ClockAction;
                                        oldEntry._ClockDateTimeLocal = pnClockEntryData.ClockDateTime.Ticks;
                                        oldEntry._EmployeeGUID = pnClockEntryData.EmployeeGUID.ToString();
                                        oldEntry._ContextEntryGUID = pnClockEntryData.ContextEntryGUID.ToString();
                                        oldEntry._JobCodeGUID = pnClockEntryData.JobCodeGUID.ToString();
                                        // The stamp stored is the payload's, so the next payload
                                        // takes this branch only if it was changed at or after it.
                                        oldEntry._ModifiedUtc = pnClockEntryData.LastModifiedUtc.Ticks;
                                        DatabaseHelper.Update(oldEntry);
                                    }
                                    // Leaves the switch: an older payload, or one for a row with
                                    // unsynced local changes, is not applied at all.
                                    break;
                                }

                                // Reached when there is no local row, or the local row is deleted.
                                com.bralavel.mobile.shared.DataClasses.ClockEntry.InsertOrUpdate(pnClockEntryData.GUID, (short)pnClockEntryData.RecordStatus, (int)pnClockEntryData.ClockAction, pnClockEntryData.ClockDateTime, DateTime.UtcNow, pnClockEntryData.EmployeeGUID, pnClockEntryData.ContextEntryGUID, pnClockEntryData.JobCodeGUID, pnClockEntryData.ClockAuthority, pnClockEntryData.ClockAuthority, pnClockEntryData.LastModifiedUtc, DateTime.UtcNow, 0, 0, 0, 0);

                                break;
                            case DataTypeFlags.pnEmployee:
                                PnEmployeeData pnEmployeeData = (PnEmployeeData)dataObj.data;
                                // Drops snapshots for another account. For example, a payload for
                                // account B on a device signed into account A leaves the store
                                // unchanged. The activity code and job card cases below use the
                                // same check.
                                if (AccountSettings.AccountGuid != pnEmployeeData.AccountGUID) { break; }
                                // Push makes no LastModifiedUtc comparison for employees before
                                // this write.
                                com.bralavel.mobile.shared.DataClasses.Employee.InsertOrUpdate(pnEmployeeData.GUID, pnEmployeeData.AccountGUID, Convert.ToInt16(pnEmployeeData.RecordStatus), pnEmployeeData.FirstName, pnEmployeeData.LastName, pnEmployeeData.EnforceGps, pnEmployeeData.Qrl, pnEmployeeData.DepartmentCode, null);

                                break;
                            case DataTypeFlags.pnActivityCode:
                                PnActivityCodeData pnActivityCodeData = (PnActivityCodeData)dataObj.data;
                                if (AccountSettings.AccountGuid != pnActivityCodeData.AccountGUID) { break; }
                                // The stamp goes in as ticks, and Push makes no comparison with
                                // the stored row for this kind.
                                com.bralavel.mobile.shared.DataClasses.ActivityCode.InsertOrUpdate(pnActivityCodeData.GUID, pnActivityCodeData.AccountGUID, Convert.ToInt16(pnActivityCodeData.RecordStatus), pnActivityCodeData.Code, pnActivityCodeData.Name, pnActivityCodeData.Description, pnActivityCodeData.RequestCompletedUnits.ToString(), pnActivityCodeData.ParentContextGUID.ToString(), pnActivityCodeData.LastModifiedUtc.Ticks);

                                break;
                            case DataTypeFlags.pnJobCard:
                                PnJobCardData pnJobCardData = (PnJobCardData)dataObj.data;
                                if (AccountSettings.AccountGuid != pnJobCardData.AccountGUID) { break; }
                                // Non-string values go in as ToString text. Decimal scores and
                                // tolerances are formatted with the current culture.
                                com.bralavel.mobile.shared.DataClasses.JobContext.InsertOrUpdate(pnJobCardData.GUID.ToString(), pnJobCardData.AccountGUID.ToString(), Convert.ToInt16(pnJobCardData.RecordStatus), Convert.ToInt16(pnJobCardData.ContextType), pnJobCardData.Reference, pnJobCardData.Name, pnJobCardData.Description, pnJobCardData.EnforceGps.ToString(), pnJobCardData.PromptJobCodes.ToString(), pnJobCardData.MeasureKpiData.ToString(), pnJobCardData.DefaultKpiGUID.ToString(), pnJobCardData.DefaultKpiTargetScore.ToString(), pnJobCardData.DefaultKpiTargetTolerance.ToString(), pnJobCardData.RequestCompletedUnits.ToString(), pnJobCardData.StartQrl, pnJobCardData.StopQrl, pnJobCardData.ParentContextGUID.ToString());

                                break;
                            case DataTypeFlags.pnJobInstance:
                                PnJobInstanceData pnJobInstanceData = (PnJobInstanceData)dataObj.data;

                                // No account check is made for job instances, only the stamp check
                                // that follows.
                                com.bralavel.mobile.shared.DataClasses.JobInstance oldInstance = com.bralavel.mobile.shared.DataClasses.JobInstance.Find.ByGUID(pnJobInstanceData.GUID.ToString());
                                // Only a strictly newer payload is applied, unlike clock entries
                                // where an equal stamp applies. For example, stored 500 with
                                // payload 500 is skipped, and payload 501 is written.
                                if (oldInstance != null) { if (pnJobInstanceData.LastModifiedUtc.Ticks <= oldInstance._ModifiedUtc) { break; } }

                                // When the account may see all open projects, the instance is
                                // stored as owned by the signed-in user instead of the payload's
                                // owner.
                                if (AccountSettings.CanSeeAllOpenProjects)
                                {
                                    pnJobInstanceData.OwnerGUID = AccountSettings.UserGuid;
                                }
                                // The stored stamp is the payload's ticks, which the check above
                                // compares against the next time this instance arrives.
                                com.bralavel.mobile.shared.DataClasses.JobInstance.InsertOrUpdate(pnJobInstanceData.GUID.ToString(), Convert.ToInt16(pnJobInstanceData.RecordStatus), pnJobInstanceData.OwnerGUID.ToString(), pnJobInstanceData.ContextGUID.ToString(), pnJobInstanceData.LocalStart, pnJobInstanceData.LocalFinish, pnJobInstanceData.UtcStart, pnJobInstanceData.UtcFinish, pnJobInstanceData.JobName, string.Empty, pnJobInstanceData.LastModifiedUtc.Ticks, true);

                                break;
                            case DataTypeFlags.pnUser:
                                PnUserData pnUserData = (PnUserData)dataObj.data;
                                // Applies only to the signed-in user on the signed-in account.
                                // Permission changes for any other user are ignored.
                                if (AccountSettings.AccountGuid != pnUserData.AccountGUID || AccountSettings.UserGuid != pnUserData.GUID) { break; }
                                AccountSettings.AllowJobAdditions = pnUserData.AllowJobAdditions;
                                AccountSettings.UserEnforceGps = pnUserData.EnforceGps;
                                // These settings take effect without a store write, because they
                                // live on AccountSettings.
                                AccountSettings.CollectHashTag = pnUserData.CollectHashTag;

                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Entry point for a new or refreshed push token. forceServerRegistrationRefresh
        /// re-registers even when the token matches the saved one.
        /// </summary>
        public static void OnTokenRefresh(string token, bool forceServerRegistrationRefresh)
        {
            UpdateTokenOnRegistrationServer(token, forceServerRegistrationRefresh);
        }

        public static void UpdateTokenOnRegistrationServer(string token, bool forceServerRegistrationRefresh)
        {
            SendRegistrationToAzureNotificationHub(token, forceServerRegistrationRefresh);
        }

        /// <summary>
        /// Returns at once. The work runs on a new thread not marked as background, and any
        /// exception is logged rather than reaching the caller.
        /// </summary>
        static void SendRegistrationToAzureNotificationHub(string token, bool forceRegistrationUpdate)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    // A null or empty token ends the thread without registering or saving
                    // anything.
                    if (token == null || token == String.Empty) { return; }

                    NotificationHub hub = new NotificationHub("firebasemessaginghubforbralavel", "Endpoint=sb://pushnotifications-ns.servicebus.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<shared-access-key>");

                    // Registers only when forced or when the token differs from the last saved
                    // one. For example, the same token sent twice without force does nothing the
                    // second time.
                    if (forceRegistrationUpdate || (ApplicationPreferences.DeviceFirebaseMessagingregistrationId != token))
                    {
                        Guid accountGuid = AccountSettings.AccountGuid;
                        Guid userGuid = AccountSettings.UserGuid;

                        // Hub tags let notifications target this device by account, by user, by
                        // the API key and by the fixed platform label.
                        List<string> tags = new List<string> { };
                        tags.Add(accountGuid.ToString());
                        tags.Add(userGuid.ToString());
                        tags.Add(com.mobile.api.ServerSync._ApiKey.ToString());
                        tags.Add("Android");

                        // The token is saved below even when registration is skipped here. A later
                        // call with the same token therefore registers only if forced. A failed
                        // registration goes to the catch, and the token is not saved.
                        if (accountGuid != Guid.Empty && userGuid != Guid.Empty)
                        {
                            // Wait blocks only this worker thread. A failed registration surfaces
                            // as an AggregateException, which the catch logs.
                            hub.RegisterNativeAsync(token, tags).Wait();
                        }

                        ApplicationPreferences.DeviceFirebaseMessagingregistrationId = token;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogging.SendError(ex);
                }
            });
            thread.Start();
        }
    }
}
