/*
 * Builds configured web service clients and converts records between the service's public-info
 * types and the app's local data classes. The WebServiceHelper overloads build on one base
 * overload. It attaches an authentication header with device OS and battery details, and the other
 * overloads add either a filter header or an insert-options header. Each *Response class pairs a
 * downloaded list with its ResponseHeader and maps every item to a local record.
 * ToPublicInfoExtensionMethods map local records back into service types for upload.
 * EnumExtensions translate between the numeric codes stored locally and the service enums, in both
 * directions.
 */
using System;
using System.Net.NetworkInformation;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Linq;
using System.Web.Services;
using System.Web.Services.Protocols;
using BralaVel.secure.bralavel.com.v2;
using System.Collections.Generic;

namespace com.mobile.api
{
    /// <summary>
    /// Every overload returns a new client, and the authentication header and timeout are always
    /// set. Callers pick an overload by which extra header the request needs; the base overload
    /// sets none.
    /// </summary>
    internal class WebServiceHelper
    {
        // this method contructs a default object without the filter header
        internal static BRALAVELAuthenticatedWebServiceVersion1 New(Guid apiKey, Guid authenticationKey, TimeSpan connectionTimeout)
        {
            BRALAVELAuthenticatedWebServiceVersion1 newWebService = new BRALAVELAuthenticatedWebServiceVersion1();
            newWebService.AuthenticationHeaderValue = AuthenticationHeaderHelper.NewDefault(apiKey, authenticationKey);
            // The timeout is set as whole milliseconds, so a 30-second TimeSpan becomes 30000.
            newWebService.Timeout = (int)connectionTimeout.TotalMilliseconds;
            return newWebService;
        }
        // This method constructs an object with the filter header
        internal static BRALAVELAuthenticatedWebServiceVersion1 New(Guid apiKey, Guid authenticationKey, TimeSpan connectionTimeout, bool includeDeletedItems, DateTime sinceUtc)
        {
            // Starts from the base overload, so the authentication header and timeout are already
            // in place before the filter is added.
            BRALAVELAuthenticatedWebServiceVersion1 newWebService = WebServiceHelper.New(apiKey, authenticationKey, connectionTimeout);
            // includeDeletedItems becomes AllowDeleted and sinceUtc becomes SinceUtc; no other
            // filter fields are set. The insert-options header stays unset on this client.
            newWebService.FilterHeaderValue = new FilterHeader
            {
                AllowDeleted = includeDeletedItems,
                SinceUtc = sinceUtc
            };
            newWebService.Timeout = (int)connectionTimeout.TotalMilliseconds;
            return newWebService;
        }
        // This method constructs an object with the options header for inserts
        internal static BRALAVELAuthenticatedWebServiceVersion1 New(Guid apiKey, Guid authenticationKey, TimeSpan connectionTimeout, bool updateIfAlreadyExists)
        {
            BRALAVELAuthenticatedWebServiceVersion1 newWebService = WebServiceHelper.New(apiKey, authenticationKey, connectionTimeout);
            // AllowUpdateExistingRecordOnInsert is taken straight from updateIfAlreadyExists. The
            // filter header is left unset on this client.
            newWebService.OptionsHeaderForInsertsValue = new OptionsHeaderForInserts()
            {
                AllowUpdateExistingRecordOnInsert = updateIfAlreadyExists
            };
            newWebService.Timeout = (int)connectionTimeout.TotalMilliseconds;
            return newWebService;
        }
    }

    /// <summary>
    /// Besides the two keys, the header reports the device OS, its release string and a battery
    /// snapshot. Those values are read once, when the header is built. A client built earlier
    /// therefore keeps sending the battery values from its construction time.
    /// </summary>
    internal class AuthenticationHeaderHelper
    {
        // This method constructs a default empty authentication header
        internal static AuthenticationHeader NewDefault(Guid apiKey, Guid authKey)
        {
            AuthenticationHeader result = new AuthenticationHeader();
            result.ApiKey = apiKey;
            result.AuthKey = authKey;
            // The OS name is fixed text. Only the version comes from the running device, through
            // Build.VERSION.Release.
            result.DeviceOs = "Android";
            result.DeviceOsVersion = Android.OS.Build.VERSION.Release;
            result.DeviceBatteryInfo = new BatteryPublicInfo()
            {
                ChargePercent = com.bralavel.mobile.shared.DeviceInfo.GetBatteryPercentIndicator(),
                Status = com.bralavel.mobile.shared.DeviceInfo.GetBatteryStatus(),
                Plugged = com.bralavel.mobile.shared.DeviceInfo.GetBatteryPlugged()
            };

            return result;
        }
    }
    /// <summary>
    /// Describes the connecting client in one of two ways: by email and password, or by a device
    /// connection request key. Both overloads mark the client type as User.
    /// </summary>
    public class ClientConnectionContextHelper
    {
        internal static ClientConnectionContext NewDefault(string email, string password)
        {
            return new ClientConnectionContext()
            {
                ClientEmail = email,
                ClientPassword = password,
                ClientType = ClientContextTypes.User
            };
        }
        /// <summary>
        /// The key-based overload fills the user fields with empty strings and ClientId with
        /// Guid.Empty. Maker and model are left empty, and the OS text is upper-case "ANDROID", not
        /// the "Android" sent in the authentication header.
        /// </summary>
        internal static ClientConnectionContext NewDefault(string authenticationKey)
        {
            return new ClientConnectionContext()
            {
                ClientDeviceConnectionRequestKey = authenticationKey,
                ClientDeviceLabel = "Mobile Device",
                ClientDeviceMaker = "",
                ClientDeviceModel = "",
                ClientDeviceOS = "ANDROID",
                ClientId = Guid.Empty,
                ClientEmail = "",
                ClientPassword = "",
                ClientType = ClientContextTypes.User
            };
        }
    }
    /// <summary>
    /// Holds one downloaded activity list with its response header. ActivityCodes turns the pair
    /// into local records. The public fields are set here only by the constructor.
    /// </summary>
    public class ActivityCodesResponse
    {
        // member variables
        public List<ActivityPublicInfo> results;
        public ResponseHeader header;

        public ActivityCodesResponse(List<ActivityPublicInfo> resultsList, ResponseHeader returnedResponseHeader)
        {
            this.results = resultsList;
            this.header = returnedResponseHeader;
        }

        public List<com.bralavel.mobile.shared.DataClasses.ActivityCode> ActivityCodes()
        {
            // A failed header yields null even when a list is present, and a missing list yields
            // null too. An empty list gives an empty result, so callers can tell "failed" apart
            // from "nothing returned".
            if (!header.DidSucceed) return null;
            if (this.results == null) return null;

            List<com.bralavel.mobile.shared.DataClasses.ActivityCode> activityCodes = new List<com.bralavel.mobile.shared.DataClasses.ActivityCode>();
            foreach (ActivityPublicInfo item in this.results)
            {
                com.bralavel.mobile.shared.DataClasses.ActivityCode newItem = new com.bralavel.mobile.shared.DataClasses.ActivityCode();
                // Guids become their string form in the local record. The same pattern is used in
                // every converter in this file.
                newItem._GUID = item.Id.ToString();
                newItem._RecordStatus = (short)item.Status;
                newItem._Code = item.Code;
                newItem._Name = item.Name;
                // The account guid is not in the downloaded item; it is taken from the current
                // AccountSettings. Records are therefore stamped with whichever account is active
                // at conversion time.
                newItem._AccountGuid = com.bralavel.mobile.shared.AccountSettings.AccountGuid.ToString();
                // Local fields with no counterpart in ActivityPublicInfo are set to empty strings.
                newItem._Description = "";
                newItem._MeasureKpiData = "";
                newItem._DefaultKpiGUID = "";
                newItem._DefaultKpiTargetScore = "";
                newItem._RequestCompletedUnits = item.CollectUnits.ToString();
                // The item's JobCardId is stored as the parent context, as text.
                newItem._ParentContextGuid = item.JobCardId.ToString();
                // The modified time is stored as DateTime ticks taken from LastModifiedUtc.
                newItem._ModifiedUtc = item.LastModifiedUtc.Value.Ticks;
                activityCodes.Add(newItem);
            }
            return activityCodes;
        }
    }
    /// <summary>
    /// Holds one downloaded clock entry list with its response header. ClockEntries converts the
    /// pair to local records under the same null rules as the other responses.
    /// </summary>
    public class ClockEntriesResponse
    {
        // member variables
        public List<ClockentryPublicInfo> results;
        public ResponseHeader header;

        public ClockEntriesResponse(List<ClockentryPublicInfo> resultsList, ResponseHeader returnedResponseHeader)
        {
            this.results = resultsList;
            this.header = returnedResponseHeader;
        }

        public List<com.bralavel.mobile.shared.DataClasses.ClockEntry> ClockEntries()
        {
            if (!header.DidSucceed) return null;
            if (this.results == null) return null;

            List<com.bralavel.mobile.shared.DataClasses.ClockEntry> clockentries = new List<com.bralavel.mobile.shared.DataClasses.ClockEntry>();
            foreach (ClockentryPublicInfo item in this.results)
            {
                com.bralavel.mobile.shared.DataClasses.ClockEntry newItem = new com.bralavel.mobile.shared.DataClasses.ClockEntry();
                newItem._GUID = item.Id.ToString();
                // _IsSynced is stored as the text "True" or "False", decided by
                // IsWaitingForBetterLocation on the record being built.
                newItem._IsSynced = !newItem.IsWaitingForBetterLocation() ? System.Boolean.TrueString : System.Boolean.FalseString;
                // Status and action go through the ToInt code maps. For example,
                // RecordStatus.deleted is stored as 60 and ClockedOut as 20, which are the codes
                // ToRecordStatus and ToClockingAction read back on upload.
                newItem._RecordStatus = (short)item.Status.ToInt();
                newItem._ClockAction = item.Action.ToInt();
                // OwnerId is kept as guid text in _ClockAuthority. ClockEntry.ToPublicInfo parses
                // it back with new Guid.
                newItem._ClockAuthority = item.OwnerId.ToString();
                newItem._EmployeeGUID = item.PersonId.ToString();
                newItem._ContextEntryGUID = item.JobId.ToString();
                newItem._JobCodeGUID = item.ActivityId.ToString();
                // ModifiedBy is filled with the empty guid's text, not with an id from the item.
                newItem._ModifiedBy = Guid.Empty.ToString();
                newItem._Longitude = item.Longitude.ToString();
                newItem._Latitude = item.Latitude.ToString();
                newItem._GpsAccuracy = item.GpsAccuracy;
                newItem._UnitsCompleted = item.Units.ToString();
                newItem._ClockDateTimeLocal = item.LocalTime.Ticks;
                newItem._ClockDateTimeUtc = item.UtcTime.Ticks;
                // The created time is the current UTC time, passed through alignWithServerUtc, in
                // ticks. When the item has no LastModifiedUtc, the next line reuses this value as
                // the modified time.
                newItem._CreatedUtc = com.bralavel.mobile.shared.DateTimeExtensionMethods.alignWithServerUtc(System.DateTime.UtcNow).Ticks;
                newItem._ModifiedUtc = item.LastModifiedUtc.HasValue ? item.LastModifiedUtc.Value.Ticks : newItem._CreatedUtc;
                clockentries.Add(newItem);
            }
            return clockentries;
        }
    }
    /// <summary>
    /// Holds one downloaded employee list with its response header. Employees converts the pair to
    /// local records, stamped with the current account guid.
    /// </summary>
    public class EmployeesResponse
    {
        // member variables
        public List<EmployeePublicInfo> results;
        public ResponseHeader header;

        public EmployeesResponse(List<EmployeePublicInfo> resultsList, ResponseHeader returnedResponseHeader)
        {
            this.results = resultsList;
            this.header = returnedResponseHeader;
        }

        public List<com.bralavel.mobile.shared.DataClasses.Employee> Employees()
        {
            if (!header.DidSucceed) return null;
            if (this.results == null) return null;

            List<com.bralavel.mobile.shared.DataClasses.Employee> employees = new List<com.bralavel.mobile.shared.DataClasses.Employee>();
            foreach (EmployeePublicInfo item in this.results)
            { 
                com.bralavel.mobile.shared.DataClasses.Employee newItem = new com.bralavel.mobile.shared.DataClasses.Employee();
                newItem._GUID = item.Id.ToString();
                newItem._AccountGuid = com.bralavel.mobile.shared.AccountSettings.AccountGuid.ToString();
                // Convert.ToInt16 takes the enum's underlying numeric value here, rather than the
                // ToInt code map used for clock entries and job cards.
                newItem._RecordStatus = System.Convert.ToInt16(item.Status);
                newItem._FirstName = item.FName;
                newItem._LastName = item.LName;
                // The boolean is stored as "True" or "False" text.
                newItem._EnforceGps = item.GetGps.ToString();
                newItem._Qrl = item.Qrl;
                // Department is kept as _DepartmentCode and PayrollId as _ReferenceCode. Only
                // these fields and the name, Qrl, id and status are filled.
                newItem._DepartmentCode = item.Department;
                newItem._ReferenceCode = item.PayrollId;
                employees.Add(newItem);
            }
            return employees;
        }
    }
    /// <summary>
    /// Holds one downloaded hashtag list with its response header. HashTags copies the id, status,
    /// tag and Qrl of each item.
    /// </summary>
    public class HashTagsResponse
    {
        // member variables
        public List<HashtagPublicInfo> results;
        public ResponseHeader header;

        public HashTagsResponse(List<HashtagPublicInfo> resultsList, ResponseHeader returnedResponseHeader)
        {
            this.results = resultsList;
            this.header = returnedResponseHeader;
        }

        public List<com.bralavel.mobile.shared.DataClasses.HashTag> HashTags()
        {
            if (!header.DidSucceed) return null;
            if (this.results == null) return null;

            List<com.bralavel.mobile.shared.DataClasses.HashTag> hashTags = new List<com.bralavel.mobile.shared.DataClasses.HashTag>();
            foreach (HashtagPublicInfo item in this.results)
            {
                com.bralavel.mobile.shared.DataClasses.HashTag newItem = new com.bralavel.mobile.shared.DataClasses.HashTag();
                newItem._GUID = item.Id.ToString();
                // Convert.ToInt16 takes the enum's underlying numeric value, not the ToInt code
                // map.
                newItem._RecordStatus = System.Convert.ToInt16(item.Status);
                newItem._Tag = item.Tag;
                newItem._Qrl = item.Qrl;
                hashTags.Add(newItem);
            }
            return hashTags;
        }
    }
    /// <summary>
    /// Holds one downloaded job card list with its response header. JobCards converts each card
    /// into a local JobContext.
    /// </summary>
    public class JobCardsResponse
    {
        // member variables
        public List<JobcardPublicInfo> results;
        public ResponseHeader header;

        public JobCardsResponse(List<JobcardPublicInfo> resultsList, ResponseHeader returnedResponseHeader)
        {
            this.results = resultsList;
            this.header = returnedResponseHeader;
        }

        public List<com.bralavel.mobile.shared.DataClasses.JobContext> JobCards()
        {
            if (!header.DidSucceed) return null;
            if (this.results == null) return null;

            List<com.bralavel.mobile.shared.DataClasses.JobContext> jobCards = new List<com.bralavel.mobile.shared.DataClasses.JobContext>();
            foreach (JobcardPublicInfo item in this.results)
            {
                com.bralavel.mobile.shared.DataClasses.JobContext newItem = new com.bralavel.mobile.shared.DataClasses.JobContext();
                newItem._GUID = item.Id.ToString();
                newItem._AccountGuid = com.bralavel.mobile.shared.AccountSettings.AccountGuid.ToString();
                // Through the shared code map, as ToPublicInfo reads it back on upload.
                newItem._RecordStatus = (short)item.Status.ToInt();
                // The card type is stored through Convert.ToInt16. On upload, ToJobCardType reads
                // 0 as StaticContext, 1 as DynamicContext and any other value as StaticContext.
                newItem._ContextType = System.Convert.ToInt16(item.JobJobCardType);
                newItem._Reference = "";
                newItem._Name = item.Name;
                newItem._Description = item.Description;
                // These flags are stored as "True" or "False" text. JobContext.ToPublicInfo reads
                // them back with Boolean.Parse, which needs text of that form.
                newItem._EnforceGps = item.GetGps.ToString();
                newItem._PromptJobCodes = item.GetActivity.ToString();
                // The KPI fields have no source in the download and get fixed defaults: "False",
                // the empty guid's text, and "0".
                newItem._MeasureKpiData = false.ToString();
                newItem._DefaultKpiGUID = Guid.Empty.ToString();
                newItem._DefaultKpiTargetScore = 0.ToString();
                newItem._DefaultKpiTargetTolerance = 0.ToString();
                newItem._RequestCompletedUnits = item.GetUnits.ToString();
                newItem._StartQrl = item.Qrl;
                newItem._StopQrl = "";
                // A card with no parent Jobcard gets the empty guid's text. ToPublicInfo compares
                // against exactly that text to decide there is no parent.
                newItem._ParentContextGUID = item.Jobcard == null ? Guid.Empty.ToString() : item.Jobcard.Id.ToString();
                jobCards.Add(newItem);
            }
            return jobCards;
        }
    }
    /// <summary>
    /// Holds one downloaded job instance list with its response header. JobInstances converts the
    /// pair, skipping null entries.
    /// </summary>
    public class JobInstancesResponse
    {
        // member variables
        public List<JobinstancePublicInfo> results;
        public ResponseHeader header;

        public JobInstancesResponse(List<JobinstancePublicInfo> resultsList, ResponseHeader returnedResponseHeader)
        {
            this.results = resultsList;
            this.header = returnedResponseHeader;
        }
        public List<com.bralavel.mobile.shared.DataClasses.JobInstance> JobInstances()
        {
            if (!header.DidSucceed) return null;
            if (this.results == null) return null;

            var jobs = new List<com.bralavel.mobile.shared.DataClasses.JobInstance>();
            foreach (var job in this.results)
            {
                // Null entries are dropped, so the result can be shorter than results. For
                // example, three items with one null give two records.
                if (job != null)
                {
                    com.bralavel.mobile.shared.DataClasses.JobInstance newJob = new com.bralavel.mobile.shared.DataClasses.JobInstance();
                    newJob._GUID = job.Id.ToString();
                    // Instances built from a download are marked synced with the text "True".
                    newJob._IsSynced = System.Boolean.TrueString;
                    newJob._RecordStatus = (short)job.Status.ToInt();
                    newJob._OwnerGUID = job.OwnerId.ToString();
                    // Without a Jobcard, the context guid is the empty guid's text and the name is
                    // empty. jobCard then keeps whatever the new JobInstance already held.
                    newJob._ContextGUID = job.Jobcard != null ? job.Jobcard.Id.ToString() : Guid.Empty.ToString();
                    newJob._StartLocal = job.LocalStart.Ticks;
                    newJob._StartUtc = job.UtcStart.Ticks;
                    newJob._FinishLocal = job.LocalFinish.Ticks;
                    newJob._FinishUtc = job.UtcFinish.Ticks;
                    newJob._jobName = (job.Jobcard != null ? job.Jobcard.Name : "");
                    newJob.jobCard = (job.Jobcard != null ? job.Jobcard : newJob.jobCard);
                    newJob._ModifiedUtc = job.LastModifiedUtc.Value.Ticks;
                    jobs.Add(newJob);
                }
            }
            return jobs;
        }
    }

    // Custom ExtensionMethods
    public static class ToPublicInfoExtensionMethods
    {
        // Hashtag
        public static HashtagHitPublicInfo ToPublicInfo(this com.bralavel.mobile.shared.DataClasses.HashTagEntry source)
        {
            // The hit carries only the hashtag's Id; the nested Qrl and Tag are sent as empty
            // strings.
            return new HashtagHitPublicInfo()
            {
                Tag = new HashtagPublicInfo()
                {
                    Qrl = "",
                    Tag = "",
                    Id = source.hashTagGUID
                },
                Id = source.GUID,
                OwnerId = source.userGUID,
                Status = source._RecordStatus.ToRecordStatus(),
                LocalTime = source.dateLocal,
                UtcTime = source.dateUtc,
                Longitude = source.longitude,
                Latitude = source.latitude,
                GpsAccuracy = source._GpsAccuracy
            };
        }
        /// <summary>
        /// Maps items in order, one to one. Of the list overloads, only the JobContext one filters
        /// out null entries first.
        /// </summary>
        public static List<HashtagHitPublicInfo> ToPublicInfoList(this List<com.bralavel.mobile.shared.DataClasses.HashTagEntry> source)
        {
            return source.Select(item => item.ToPublicInfo()).ToList();
        }

        // Jobcard
        public static JobcardPublicInfo ToPublicInfo(this com.bralavel.mobile.shared.DataClasses.JobContext source)
        {
            JobcardPublicInfo result = new JobcardPublicInfo()
            {
                Id = source.GUID,
                Status = source._RecordStatus.ToRecordStatus(),
                JobJobCardType = source._ContextType.ToJobCardType(),
                Name = source._Name,
                Description = source._Description,
                Qrl = source._StartQrl,
                GetGps = System.Boolean.Parse(source._EnforceGps),
                GetActivity = System.Boolean.Parse(source._PromptJobCodes),
                GetUnits = source.RequestCompletedUnits
            };
            // The parent is looked up only when _ParentContextGUID differs from the empty guid's
            // text. Its own ToPublicInfo call does the same, so a chain of parents ends up nested
            // level by level inside Jobcard.
            com.bralavel.mobile.shared.DataClasses.JobContext parent = source._ParentContextGUID != Guid.Empty.ToString() ? source.parentContext() : null;
            result.Jobcard = parent != null ? parent.ToPublicInfo() : null;
            return result;
        }
        public static List<JobcardPublicInfo> ToPublicInfoList(this List<com.bralavel.mobile.shared.DataClasses.JobContext> source)
        {
            return source.Where(item => item != null).Select(item => item.ToPublicInfo()).ToList();
        }

        // Clockentry
        public static ClockentryPublicInfo ToPublicInfo(this com.bralavel.mobile.shared.DataClasses.ClockEntry source)
        {
            // The owner is rebuilt with new Guid from _ClockAuthority, which throws for text that
            // is not a guid. The action goes through ToClockingAction, so 20 becomes ClockedOut
            // and any code other than 10 or 20 becomes ClockedIn.
            return new ClockentryPublicInfo()
            {
                Id = source.GUID,
                OwnerId = new Guid(source._ClockAuthority),
                PersonId = source.EmployeeGUID,
                JobId = source.jobInstanceGUID,
                ActivityId = source.activityCodeGUID,
                Status = source._RecordStatus.ToRecordStatus(),
                Action = source._ClockAction.ToClockingAction(),
                LocalTime = source.LocalTime,
                UtcTime = source.UtcTime,
                Longitude = source.longitude,
                Latitude = source.latitude,
                GpsAccuracy = source._GpsAccuracy,
                Units = source.unitsCompleted
            };
        }
        public static List<ClockentryPublicInfo> ToPublicInfoList(this List<com.bralavel.mobile.shared.DataClasses.ClockEntry> source)
        {
            return source.Select(item => item.ToPublicInfo()).ToList();
        }

        // Jobinstance
        public static JobinstancePublicInfo ToPublicInfo(this com.bralavel.mobile.shared.DataClasses.JobInstance source)
        {
            // Jobcard is converted only when jobContext() returns a record; otherwise null is
            // sent.
            com.bralavel.mobile.shared.DataClasses.JobContext jobcard = source.jobContext();
            return new JobinstancePublicInfo()
            {
                Id = source.GUID,
                OwnerId = source.ownerGuid,
                Status = source._RecordStatus.ToRecordStatus(),
                Jobcard = (jobcard != null ? source.jobContext().ToPublicInfo() : null),
                LocalStart = source.localStart,
                LocalFinish = source.localFinish,
                UtcStart = source.utcStart,
                UtcFinish = source.utcFinish
            };
        }
        public static List<JobinstancePublicInfo> ToPublicInfoList(this List<com.bralavel.mobile.shared.DataClasses.JobInstance> source)
        {
            return source.Select(item => item.ToPublicInfo()).ToList();
        }

        // DeviceAction
        public static DeviceBroadcastMessagePublicInfo ToPublicInfo(this com.bralavel.mobile.shared.DataClasses.DeviceAction source)
        {
            // Any exception while building, such as _GUID or _DeviceId not parsing as a guid,
            // returns null. ToPublicInfoList can therefore hold null entries for such actions.
            try
            {
                return new DeviceBroadcastMessagePublicInfo()
                {
                    Id = new Guid(source._GUID),
                    LocalTime = source.LocalTime,
                    Message = source._Action,
                    OwnerId = new Guid(source._DeviceId),
                    UtcTime = source.UtcTime
                };
            }
            catch
            {
                return null;
            }
        }
        public static List<DeviceBroadcastMessagePublicInfo> ToPublicInfoList(this List<com.bralavel.mobile.shared.DataClasses.DeviceAction> source)
        {
            return source.Select(item => item.ToPublicInfo()).ToList();
        }
    }

    public static class EnumExtensions
    {
        /// <summary>
        /// The codes step by ten from 0 to 70. Any other value, for example 15 or -1, falls back to
        /// available, the same result as 0.
        /// </summary>
        internal static RecordStatus ToRecordStatus(this short source)
        {
            switch (source)
            {
                case 0:
                    return RecordStatus.available;
                case 10:
                    return RecordStatus.unavailable;
                case 20:
                    return RecordStatus.pending;
                case 30:
                    return RecordStatus.cancelled;
                case 40:
                    return RecordStatus.suspended;
                case 50:
                    return RecordStatus.archived;
                case 60:
                    return RecordStatus.deleted;
                case 70:
                    return RecordStatus.superceded;
                default:
                    return RecordStatus.available;
            }
        }

        /// <summary>
        /// This is the inverse of ToRecordStatus: for the eight named statuses, ToInt followed by
        /// ToRecordStatus gives back the starting value. Any other enum value maps to 0, which
        /// reads back as available.
        /// </summary>
        internal static int ToInt(this RecordStatus source)
        {
            switch (source)
            {
                case RecordStatus.available:
                    return 0;
                case RecordStatus.unavailable:
                    return 10;
                case RecordStatus.pending:
                    return 20;
                case RecordStatus.cancelled:
                    return 30;
                case RecordStatus.suspended:
                    return 40;
                case RecordStatus.archived:
                    return 50;
                case RecordStatus.deleted:
                    return 60;
                case RecordStatus.superceded:
                    return 70;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Only 10 and 20 are recognised. Every other value, including 0, becomes ClockedIn.
        /// </summary>
        internal static ClockingAction ToClockingAction(this int source)
        {
            switch (source)
            {
                case 10:
                    return ClockingAction.ClockedIn;
                case 20:
                    return ClockingAction.ClockedOut;
                default:
                    return ClockingAction.ClockedIn;
            }
        }

        /// <summary>
        /// Unlisted ClockingAction values give 0, which ToClockingAction reads back as ClockedIn.
        /// </summary>
        internal static int ToInt(this ClockingAction source)
        {
            switch (source)
            {
                case ClockingAction.ClockedIn:
                    return 10;
                case ClockingAction.ClockedOut:
                    return 20;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// 0 maps to StaticContext and 1 to DynamicContext. Any other short also gives
        /// StaticContext.
        /// </summary>
        internal static JobCardType ToJobCardType(this short source)
        {
            switch (source)
            {
                case 0:
                    return JobCardType.StaticContext;
                case 1:
                    return JobCardType.DynamicContext;
                default:
                    return JobCardType.StaticContext;
            }
        }

        /// <summary>
        /// The codes match ToJobCardType, so a round trip keeps both StaticContext and
        /// DynamicContext. Unlisted values become 0, which reads back as StaticContext.
        /// </summary>
        internal static int ToInt(this JobCardType source)
        {
            switch (source)
            {
                case JobCardType.StaticContext:
                    return 0;
                case JobCardType.DynamicContext:
                    return 1;
                default:
                    return 0;
            }
        }

    }
}
