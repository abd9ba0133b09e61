// Stand-in for the company's SOAP web service: the calls the app makes, computed from the account's
// data (ServerData) and what devices send. One printed line per call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BralaVel.secure.bralavel.com.v2;

namespace Server
{
    [XmlRoot(Namespace = "http://tempuri.org/"), XmlType(Namespace = "http://tempuri.org/")]
    public class ServerData
    {
        public string Email;
        public string Password;
        public int ResultLimit = 100;
        public int InsertLimit = 100;
        public UserPublicInfo User;
        public List<EmployeePublicInfo> Employees = new List<EmployeePublicInfo>();
        public List<JobcardPublicInfo> Jobcards = new List<JobcardPublicInfo>();
        public List<JobinstancePublicInfo> Jobinstances = new List<JobinstancePublicInfo>();
        public List<ClockentryPublicInfo> Clockentries = new List<ClockentryPublicInfo>();
        public List<HashtagPublicInfo> Hashtags = new List<HashtagPublicInfo>();
        public List<ActivityPublicInfo> Activities = new List<ActivityPublicInfo>();
        public List<HashtagHitPublicInfo> HashtagHits = new List<HashtagHitPublicInfo>();
        public List<DeviceBroadcastMessagePublicInfo> DeviceMessages = new List<DeviceBroadcastMessagePublicInfo>();

        public static ServerData Load(string path)
        {
            using (var f = File.OpenRead(path)) return (ServerData)new XmlSerializer(typeof(ServerData)).Deserialize(f);
        }
    }

    public class Service
    {
        readonly ServerData data;
        readonly HashSet<Guid> keys = new HashSet<Guid>();
        readonly DateTime loadedUtc = DateTime.UtcNow;
        DateTime lastStamp;

        /// <summary>
        /// The data's clock times are moved, whole, to end an hour before the server starts: a roll
        /// call is about who is clocked in now, and the app clears synced entries over 14 days old.
        /// </summary>
        public Service(ServerData data)
        {
            this.data = data;
            if (data.Clockentries.Count == 0) return;
            var shift = loadedUtc.AddHours(-1) - data.Clockentries.Max(c => c.UtcTime.ToUniversalTime());
            foreach (var c in data.Clockentries) { c.UtcTime += shift; c.LocalTime += shift; }
            foreach (var j in data.Jobinstances) { j.UtcStart += shift; j.LocalStart += shift; }
        }

        static void Say(string line) => Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + line);

        /// <summary>A modified time later than every one handed out before.</summary>
        DateTime Stamp()
        {
            var now = new DateTime(DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond * TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);
            lastStamp = now > lastStamp ? now : lastStamp.AddMilliseconds(1);
            return lastStamp;
        }

        void Authenticate(Headers h, string call)
        {
            var key = h.Get<AuthenticationHeader>()?.AuthKey ?? Guid.Empty;
            lock (keys)
                if (!keys.Contains(key))
                {
                    Say($"{call}: refused key {key}");
                    throw new UnauthorizedAccessException("Authentication failed. No such registered client.");
                }
        }

        public Guid GetClientAuthenticationKey(Headers h, string apiKey, ClientConnectionContext context)
        {
            if (context?.ClientEmail != data.Email || context?.ClientPassword != data.Password)
            {
                Say($"GetClientAuthenticationKey: wrong email or password for '{context?.ClientEmail}'");
                return Guid.Empty;
            }
            var key = Guid.NewGuid();
            lock (keys) keys.Add(key);
            Say($"GetClientAuthenticationKey: {context.ClientEmail} signed in, key {key}");
            return key;
        }

        static DateTime Modified(object record, DateTime otherwise) =>
            (DateTime?)record.GetType().GetProperty("LastModifiedUtc")?.GetValue(record) ?? otherwise;

        static Guid Id(object record) => (Guid)record.GetType().GetProperty("Id").GetValue(record);

        /// <summary>What changed since the date, oldest first, at most the account's result limit.</summary>
        T[] Page<T>(string call, List<T> all, DateTime sinceUtc, bool allowDeleted, bool allowArchived, out ResponseHeader header)
        {
            List<T> changed;
            lock (data)
                changed = all.Where(r => Modified(r, loadedUtc).Ticks > sinceUtc.Ticks)
                    .Where(r => allowDeleted || (RecordStatus)r.GetType().GetProperty("Status").GetValue(r) != RecordStatus.deleted)
                    .Where(r => allowArchived || !(r is JobinstancePublicInfo j) || j.Status != RecordStatus.archived)
                    .OrderBy(r => Modified(r, loadedUtc)).ToList();
            var page = changed.Take(data.ResultLimit).ToArray();
            header = new ResponseHeader
            {
                DidSucceed = true,
                IsCompleteResultSet = page.Length == changed.Count,
                MostRecentResultModifiedUtc = page.Length > 0 ? Modified(page.Last(), loadedUtc) : sinceUtc,
                ServerUtc = DateTime.UtcNow,
            };
            Say($"{call}: {page.Length} of {changed.Count} changed since {sinceUtc:yyyy-MM-dd HH:mm:ss.fff}");
            return page;
        }

        T[] Filtered<T>(Headers h, string call, List<T> all)
        {
            Authenticate(h, call);
            var filter = h.Get<FilterHeader>() ?? new FilterHeader();
            var page = Page(call, all, filter.SinceUtc, filter.AllowDeleted, false, out var header);
            h.Set(header);
            return page;
        }

        public UserPublicInfo GetUser(Headers h)
        {
            Authenticate(h, "GetUser");
            h.Set(new ResponseHeader { DidSucceed = true, IsCompleteResultSet = true, ServerUtc = DateTime.UtcNow });
            Say("GetUser: " + data.Email);
            return data.User;
        }

        public DevicePublicInfo GetDevice(Headers h)
        {
            Authenticate(h, "GetDevice");
            h.Set(new ResponseHeader { DidSucceed = true, IsCompleteResultSet = true, ServerUtc = DateTime.UtcNow });
            Say("GetDevice: " + h.Get<AuthenticationHeader>().DeviceOs);
            return new DevicePublicInfo();
        }

        public PublicInfoGroup GetLatestData(Headers h, PublicInfoFilter[] filters)
        {
            Authenticate(h, "GetLatestData");
            var group = new PublicInfoGroup();
            foreach (var f in filters ?? new PublicInfoFilter[0])
            {
                ResponseHeader header;
                switch (f.RequestType)
                {
                    case PublicInfoTypes.USER:
                        group.User = data.User;
                        group.UserResponseHeader = new ResponseHeader { DidSucceed = true, IsCompleteResultSet = true, MostRecentResultModifiedUtc = loadedUtc, ServerUtc = DateTime.UtcNow };
                        Say("GetLatestData USER: " + data.Email);
                        break;
                    case PublicInfoTypes.EMPLOYEE:
                        group.Employees = Page("GetLatestData EMPLOYEE", data.Employees, f.SinceUtc, f.AllowDeleted, false, out header);
                        group.EmployeesResponseHeader = header;
                        break;
                    case PublicInfoTypes.CLOCKENTRY:
                        group.Clockentries = Page("GetLatestData CLOCKENTRY", data.Clockentries, f.SinceUtc, f.AllowDeleted, false, out header);
                        group.ClockentriesesponseHeader = header;
                        break;
                    case PublicInfoTypes.JOBCARD:
                        group.Jobcards = Page("GetLatestData JOBCARD", data.Jobcards, f.SinceUtc, f.AllowDeleted, false, out header);
                        group.JobcardsResponseHeader = header;
                        break;
                    case PublicInfoTypes.JOBINSTANCE:
                        group.Jobinstances = Page("GetLatestData JOBINSTANCE", data.Jobinstances, f.SinceUtc, f.AllowDeleted, f.AllowArchived, out header);
                        group.JobinstancesResponseHeader = header;
                        break;
                    case PublicInfoTypes.HASHTAG:
                        group.Hashtags = Page("GetLatestData HASHTAG", data.Hashtags, f.SinceUtc, f.AllowDeleted, false, out header);
                        group.HashtagsResponseHeader = header;
                        break;
                    case PublicInfoTypes.ACTIVITY:
                        group.Activities = Page("GetLatestData ACTIVITY", data.Activities, f.SinceUtc, f.AllowDeleted, false, out header);
                        group.ActivitiesResponseHeader = header;
                        break;
                }
            }
            return group;
        }

        public EmployeePublicInfo[] GetEmployees(Headers h) => Filtered(h, "GetEmployees", data.Employees);
        public ClockentryPublicInfo[] GetMostRecentClockentries(Headers h) => Filtered(h, "GetMostRecentClockentries", data.Clockentries);
        public JobcardPublicInfo[] GetJobcards(Headers h) => Filtered(h, "GetJobcards", data.Jobcards);
        public JobinstancePublicInfo[] GetJobinstances(Headers h) => Filtered(h, "GetJobinstances", data.Jobinstances);
        public HashtagPublicInfo[] GetHashtags(Headers h) => Filtered(h, "GetHashtags", data.Hashtags);
        public ActivityPublicInfo[] GetActivities(Headers h) => Filtered(h, "GetActivities", data.Activities);

        public ApiDefaults GetApiDefaults(Headers h)
        {
            Authenticate(h, "GetApiDefaults");
            Say($"GetApiDefaults: results {data.ResultLimit}, inserts {data.InsertLimit} per call");
            return new ApiDefaults { MaxInsertLengthPerType = data.InsertLimit, MaxResultLengthPerType = data.ResultLimit, MaxInsertsPer24HrsPerDeviceClientId = data.InsertLimit * 100, MaxResultsPer24HrsPerDeviceClientId = data.ResultLimit * 100 };
        }

        /// <summary>Stores the records; an existing id is replaced only when the options allow it.</summary>
        void Store<T>(Headers h, string call, List<T> all, T[] items, Func<T, string> describe)
        {
            Authenticate(h, call);
            items = items ?? new T[0];
            if (items.Length > data.InsertLimit)
            {
                Say($"{call}: refused {items.Length} records, the limit is {data.InsertLimit}");
                h.Set(new ResponseHeaderForInserts { DidSucceed = false });
                return;
            }
            bool update = h.Get<OptionsHeaderForInserts>()?.AllowUpdateExistingRecordOnInsert == true;
            lock (data)
                foreach (var item in items)
                {
                    var at = all.FindIndex(r => Id(r) == Id(item));
                    if (at >= 0 && !update) { Say($"{call}: kept existing {describe(item)}"); continue; }
                    item.GetType().GetProperty("LastModifiedUtc")?.SetValue(item, (DateTime?)Stamp());
                    if (at >= 0) all[at] = item; else all.Add(item);
                    Say($"{call}: {(at >= 0 ? "updated" : "stored")} {describe(item)}");
                }
            h.Set(new ResponseHeaderForInserts { DidSucceed = true });
        }

        string Person(Guid id) => data.Employees.FirstOrDefault(e => e.Id == id) is EmployeePublicInfo e ? e.FName + " " + e.LName : id.ToString();

        public void InsertClockEntries(Headers h, ClockentryPublicInfo[] items) =>
            Store(h, "InsertClockEntries", data.Clockentries, items, c => $"{c.Action} of {Person(c.PersonId)} at {c.LocalTime:yyyy-MM-dd HH:mm:ss}");

        public void InsertJobcards(Headers h, JobcardPublicInfo[] items) => Store(h, "InsertJobcards", data.Jobcards, items, j => "job card " + j.Name);
        public void InsertJobinstances(Headers h, JobinstancePublicInfo[] items) => Store(h, "InsertJobinstances", data.Jobinstances, items, j => "job instance " + j.Id);
        public void InsertHashtagHits(Headers h, HashtagHitPublicInfo[] items) => Store(h, "InsertHashtagHits", data.HashtagHits, items, x => "hashtag hit " + x.Tag?.Id);
        public void BroadcastDeviceMessages(Headers h, DeviceBroadcastMessagePublicInfo[] items) => Store(h, "BroadcastDeviceMessages", data.DeviceMessages, items, m => "message " + m.Message);

        public void LogError(Headers h, string stackTrace, string message, ExceptionLocation location, string[] tags, Prop[] properties)
        {
            Authenticate(h, "LogError");
            Say($"LogError: {location}: {message} [{string.Join(", ", tags ?? new string[0])}]");
            h.Set(new ResponseHeaderForInserts { DidSucceed = true });
        }

        public void Ping(Headers h)
        {
            Authenticate(h, "Ping");
            Say("Ping");
        }
    }
}
