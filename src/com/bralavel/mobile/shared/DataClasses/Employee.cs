/*
 * Keeps a local SQLite table of employees and records their clock-in and clock-out events as
 * ClockEntry rows. Server responses pass through ProcessApiGetResponse into InsertOrUpdate, which
 * matches rows by GUID, and the sync point is kept in a shared property. Whether an employee is
 * clocked in comes from the ClockEntry table: the employee is in when the latest active entry at
 * or before a local time, compared as ticks, has the In action. Clocking in or out inserts an
 * entry, then starts background threads that update job instance helpers and send the entry to the
 * server. The nested Find class holds the table queries, several of which also require that the
 * current user recorded the latest entry unless the account can see all active persons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using System.Globalization;

using Android.Content;
using System.Threading;
using ZXing.PDF417.Internal;
using com.bralavel.mobile.shared.ui.navigation;
using com.bralavel.mobile.shared.AppSharedProperties.Sync;

using com.mobile.api;
using System.Runtime;

namespace com.bralavel.mobile.shared.DataClasses
{
    /// <summary>
    /// Maps one row of the Employee table. Static members act on the table as a whole, and instance
    /// members act on this employee's clock entries.
    /// </summary>
    public class Employee : TableBase
    {
		/// <summary>
		/// Local row key only; lookups and updates match rows by _GUID instead.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int _ID { get; set; }
		public string _GUID { get; set; }
		public string _AccountGuid { get; set; }
		/// <summary>
		/// Every query in this class treats 0 as the active state, for employees and clock entries
		/// alike.
		/// </summary>
		public short _RecordStatus { get; set; }
		public string _DateCreated { get; set; }
		public string _LastModified { get; set; }
		public string _ModifiedBy { get; set; }
		/// <summary>
		/// Holds the payroll id: InsertOrUpdate writes it and Find.ByPayrollId searches it.
		/// </summary>
		public string _ReferenceCode { get; set; }
		public string _Email { get; set; }
		public string _Address { get; set; }
		public string _FirstName { get; set; }
		public string _LastName { get; set; }
		public string _Mobile { get; set; }
		public string _Landline { get; set; }
		public string _RegularRate { get; set; }
		public string _OvertimeRate { get; set; }
		public string _PublicHolidayRate { get; set; }
		public string _TaxCode { get; set; }
		public short _Sex { get; set; }
		public string _Occupation { get; set; }
		public string _QrlGuid { get; set; }
        /// <summary>
        /// Searched by Find.ByQrl, which returns only the first matching row.
        /// </summary>
        public string _Qrl { get; set; }
		public string _PhotoBase64 { get; set; }
        /// <summary>
        /// Stored as the text of a bool ("True" or "False"), because InsertOrUpdate writes it with
        /// ToString and ProcessApiGetResponse reads it back with bool.Parse.
        /// </summary>
        public string _EnforceGps { get; set; }
        public string _DepartmentCode { get; set; }

		/// <summary>
		/// Joins the two names with one space, so a null last name gives a trailing space, e.g.
		/// "Ann ".
		/// </summary>
		public string FullName { get { return _FirstName + " " + _LastName; } }

		/// <summary>
		/// Returns the helper's result as is; listeners are notified only when the insert succeeds.
		/// </summary>
		public static bool Insert(Employee _employee)
		{
			bool success = DatabaseHelper.Insert(_employee);
			if(success)
			{
				OnTableDataChanged();
			}
			return success;
		}

        /// <summary>
        /// Overwrites only the listed fields of the row with this GUID and leaves the rest
        /// unchanged. Returns false without writing when no row matches; the long status is
        /// narrowed to short by a cast.
        /// </summary>
        public static bool Update(string _GUID, string _AccountGUID, long _RecordStatus, string _FirstName, string _LastName, string _EnforceGps, string _Qrl, string _DepartmentCode)
        {
            Employee employee = Employee.Find.ByGUID(_GUID);
            if (employee != null)
            {
                employee._AccountGuid = _AccountGUID;
                employee._RecordStatus = (short)_RecordStatus;
                employee._FirstName = _FirstName;
                employee._LastName = _LastName;
                employee._EnforceGps = _EnforceGps;
                employee._Qrl = _Qrl;
                employee._DepartmentCode = _DepartmentCode;
                bool success = DatabaseHelper.Update(employee);
                if (success)
                {
                    OnTableDataChanged();
                }
                return success;
            }
            return false;
        }

        /// <summary>
        /// Creates or updates the row keyed by Id's string form and overwrites the sync-owned
        /// fields. Nothing is returned, so a failed write shows only as a missing change
        /// notification.
        /// </summary>
        public static void InsertOrUpdate(Guid Id, Guid AccountId, long RecordStatus, string FirstName, string LastName, Boolean EnforceGps, string Qrl,
			string DepartmentCode, string payrollId)
        {
			Employee thisEmployee = Employee.Find.ByGUID(Id.ToString());
			// Captured before a new instance is created, so the final branch still knows whether
			// to insert or update.
			bool employeeIsKnown = thisEmployee != null;
			if (thisEmployee == null)
			{
				thisEmployee = new Employee();
			}
			thisEmployee._GUID = Id.ToString();
			thisEmployee._AccountGuid = AccountId.ToString();
			thisEmployee._RecordStatus = (short)RecordStatus;
			thisEmployee._FirstName = FirstName;
			thisEmployee._LastName = LastName;
			thisEmployee._EnforceGps = EnforceGps.ToString();
			thisEmployee._Qrl = Qrl;
			thisEmployee._DepartmentCode = DepartmentCode;
			// A null or empty payroll id keeps the stored reference code, e.g. "" leaves an
			// existing code in place, while a new employee keeps null.
			thisEmployee._ReferenceCode = payrollId != null && payrollId != string.Empty ? payrollId : thisEmployee._ReferenceCode;
			if (!employeeIsKnown)
			{
				bool success = DatabaseHelper.Insert(thisEmployee);
				if (success) { OnTableDataChanged(); }
			}
			else
			{
				bool success = DatabaseHelper.Update(thisEmployee);
				if (success) { OnTableDataChanged(); }
			}
        }

		/// <summary>
		/// A null response returns without touching the sync point. Any exception, such as a
		/// malformed GUID or an _EnforceGps value that isn't a boolean, goes to the callback and
		/// ends the loop. Employees already written stay stored, but SetLastSync is skipped, so the
		/// next request starts from the earlier sync point.
		/// </summary>
		public static void ProcessApiGetResponse(EmployeesResponse response, Action<Exception> onErrorCallback)
		{
			if (response == null) { return; }
            SyncProperties.Set.ConsoleOutput("Getting employees");
            try
			{
				List<Employee> newServerEmployees = response.Employees();
				if (newServerEmployees != null)
				{
					// Iterates a copied list, so InsertOrUpdate cannot change the collection being
					// enumerated.
					foreach (Employee newEmployee in newServerEmployees.ToList())
					{
                   		// new Guid and bool.Parse both throw on unreadable text, which sends
                   		// control to the catch below.
                   		Employee.InsertOrUpdate(new Guid(newEmployee._GUID), new Guid(newEmployee._AccountGuid),
							newEmployee._RecordStatus, newEmployee._FirstName, newEmployee._LastName, bool.Parse(newEmployee._EnforceGps), newEmployee._Qrl,
							newEmployee._DepartmentCode, newEmployee._ReferenceCode);
					}
				}
                // Runs even when the response carried no employee list, so an empty reply still
                // moves the sync point forward.
                SetLastSync(response.header.MostRecentResultModifiedUtc);
            }
            catch (Exception ex)
            {
				onErrorCallback(ex);
            }
		}

        /// <summary>
        /// Reads the stored sync time with the invariant culture. Any failure to read or parse it
        /// yields 2000-01-01 00:00 from the catch, so the caller then asks for everything after
        /// that.
        /// </summary>
        public static DateTime GetLastSync()
        {
            try
            {
                string tag = "LastSync-Employees";
                DateTime defaultDate = new DateTime(2000, 1, 1, 0, 0, 0);
                return Convert.ToDateTime(SharedProperty.GetValue(tag, defaultDate.ToString()), CultureInfo.InvariantCulture);
            }
            catch
            {
                return new DateTime(2000, 1, 1, 0, 0, 0);
            }
        }

        /// <summary>
        /// Written with the invariant culture so that GetLastSync can parse it whatever the device
        /// culture is.
        /// </summary>
        public static void SetLastSync(DateTime value)
        {
            SharedProperty.Set("LastSync-Employees", value.ToString(CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// Returns the latest active entry of any action whose local ticks are at or before
        /// _dateTime, or null when there is none. The ticks are written into the SQL text, and the
        /// employee GUID is bound as a parameter.
        /// </summary>
        public ClockEntry MostRecentClockEntryOnDevice(DateTime _dateTime)
		{
			List<ClockEntry> clockEntries =
				DatabaseHelper.Query<ClockEntry>("SELECT * FROM ClockEntry WHERE _EmployeeGUID=?"+
					" AND _RecordStatus=0 AND _ClockDateTimeLocal<=" + _dateTime.Ticks.ToString() +
					" ORDER BY _ClockDateTimeLocal DESC LIMIT 1", _GUID);
			if (clockEntries != null && clockEntries.Count > 0) { return clockEntries[0]; }
			return null;
		}
		/// <summary>
		/// Same lookup limited to In entries. With no LIMIT, every match is read and the first,
		/// which is the newest, is returned.
		/// </summary>
		public ClockEntry MostRecentClockInOnDevice (DateTime _dateTime)
		{
            List<ClockEntry> clockEntries =
                DatabaseHelper.Query<ClockEntry>("SELECT * FROM ClockEntry WHERE _EmployeeGUID=?" +
                    " AND _RecordStatus=0 AND _ClockAction=" + (int)ClockEntry.ClockAction.In + 
                    " AND _ClockDateTimeLocal<=" + _dateTime.Ticks.ToString() +
                    " ORDER BY _ClockDateTimeLocal DESC", _GUID);
            if (clockEntries != null && clockEntries.Count > 0) { return clockEntries[0]; }
			return null;
        }

        /// <summary>
        /// Counterpart for Out entries: all matches are read, newest first, and the first is
        /// returned.
        /// </summary>
        public ClockEntry MostRecentClockOutOnDevice(DateTime _dateTime)
        {
            List<ClockEntry> clockEntries =
                DatabaseHelper.Query<ClockEntry>("SELECT * FROM ClockEntry WHERE _EmployeeGUID=?" +
                    " AND _RecordStatus=0 AND _ClockAction=" + (int)ClockEntry.ClockAction.Out +
                    " AND _ClockDateTimeLocal<=" + _dateTime.Ticks.ToString() +
                    " ORDER BY _ClockDateTimeLocal DESC", _GUID);
            if (clockEntries != null && clockEntries.Count > 0) { return clockEntries[0]; }
            return null;
        }

        /// <summary>
        /// The SQL returns 1 only when this employee is active and the latest active entry at or
        /// before atLocalTime is an In. A configured day reset can then override that answer. For
        /// example, with a reset at 04:00, a query at 09:00 whose last entry was an In at 22:00 the
        /// previous day returns false. At 03:00 the same entry still counts as clocked in, because
        /// 03:00 is before the start of day.
        /// </summary>
        public bool IsClockedIn(DateTime atLocalTime) 
		{
			int isIn = DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(*) FROM Employee WHERE _RecordStatus=0 AND _GUID=? AND " +
				"(SELECT _ClockAction FROM ClockEntry WHERE _EmployeeGUID = Employee._GUID " +
				"AND ClockEntry._RecordStatus=0 AND ClockEntry._ClockDateTimeLocal<="+atLocalTime.Ticks.ToString()+
				" ORDER BY _ClockDateTimeLocal DESC LIMIT 1) == "+((int)ClockEntry.ClockAction.In).ToString(), _GUID);
			if (isIn > 0)
			{
				DateTime? dayResetTime = AccountSettings.DayResetTime;
				if (dayResetTime != null)
				{
					// Looked up without any time bound, unlike the query above, so an entry later
					// than atLocalTime can take part in the check.
					ClockEntry lastEntry = ClockEntry.Find.MostRecentEntry(_GUID);
					// Uses atLocalTime's calendar day with the reset hour and minute, and seconds
					// set to 0.
					DateTime startOfDay = new DateTime(atLocalTime.Year, atLocalTime.Month, atLocalTime.Day, dayResetTime.Value.Hour, dayResetTime.Value.Minute, 0);
					if (lastEntry != null && atLocalTime >= startOfDay)
					{
						// Only dates are compared, so an In at 02:00 on the same day as a 04:00
						// reset is not stopped by this check.
						if (lastEntry.LocalTime.Date < startOfDay.Date)  //Stop if the last in was before the start of day
						{
                            return false;
						}
					}
				}
			}
            return (isIn > 0);
		}

		/// <summary>
		/// Creates a new database entry to represent the employee clocking in.
		/// </summary>
		/// <param name="_guid">Guid for new database entry</param>
		/// <param name="_localTime">Local time of the account</param>
		/// <param name="_utcTime">UTC time aligned with the server</param>
		/// <param name="_jobInstanceGUID">Current job instance if any or Guid.Empty</param>
		/// <param name="_jobCodeGuid">Current activity code if any or Guid.Empty</param>
		/// <param name="_longitude">Gps location</param>
		/// <param name="_latitude">Gps location</param>
		/// <param name="_gpsAccuracy">Gps accuracy</param>
		/// <param name="_clockAuthority">Id of the worker that operated the app</param>
		/// <returns>True or False successful</returns>
		public bool ClockIn(Guid _guid, DateTime _localTime, DateTime _utcTime, Guid _jobInstanceGUID, Guid _jobCodeGuid,
			decimal _longitude, decimal _latitude, long _gpsAccuracy, Guid _clockAuthority)
		{
			// Thrown before the try block, so the exception reaches the caller instead of
			// producing a false result.
			if (_guid == Guid.Empty)
			{
				throw new System.NullReferenceException("Paramater [_guid] must not be Guid.Empty");
			}
			try
			{
				ClockEntry newClockEntry = new ClockEntry().With(x =>
				{
					x._GUID = _guid.ToString();
					x._RecordStatus = 0;
					// Clock-in entries record an empty GUID as modifier, whereas ClockOut records
					// the clock authority.
					x._ModifiedBy = Guid.Empty.ToString();
					x._ClockAction = (int)ClockEntry.ClockAction.In;
					x._ClockAuthority = _clockAuthority.ToString();
					x._EmployeeGUID = _GUID;
					x._Longitude = _longitude.ToString();
					x._Latitude = _latitude.ToString();
					x._GpsAccuracy = (int)_gpsAccuracy;
					x._ContextEntryGUID = _jobInstanceGUID.ToString();
					x._JobCodeGUID = _jobCodeGuid.ToString();
					x._UnitsCompleted = (0).ToString();
					x._IsSynced = false.ToString();
					// Times are stored as ticks so that the queries in this class can compare them
					// numerically against DateTime.Ticks.
					x._ClockDateTimeLocal = _localTime.Ticks;
					x._ClockDateTimeUtc = _utcTime.Ticks;
					x._CreatedUtc = _utcTime.Ticks;
					x._ModifiedUtc = _utcTime.Ticks;
				});
				// The insert result is not checked; the threads below start and ClockIn returns
				// true either way.
				ClockEntry.Insert(newClockEntry);
				// Runs on its own thread so ClockIn does not wait. Exceptions raised there are not
				// caught by this method's catch.
				if(_jobInstanceGUID != Guid.Empty) {
						new Thread(()=> {
							JobInstance thisInstance = JobInstance.Find.ByGUID(_jobInstanceGUID.ToString());
							if (thisInstance != null)
							{
                              thisInstance.updateHelpers(_localTime, _clockAuthority);
							}
						}).Start();
				}		
				// The server upload runs in the background with a 15-second timespan. The returned
				// true only means the local entry was built and the threads were started.
				new Thread(() =>
				{
					ServerSync.Insert.ClockEntry(ApplicationPreferences.AuthenticationKey, newClockEntry,true, TimeSpan.FromSeconds(15));
				}).Start();
			}
			catch (Exception ex)
			{
				// Logs every argument in the message so that a failed clock-in can be traced, then
				// reports false.
				ErrorLogging.SendError(ex, string.Format("com.bralavel.mobile.shared : Employee.cs : ClockIn ({0},{1},{2},{3},{4},{5},{6},{7},{8})", _guid.ToString(),
					_localTime.ToString(), _utcTime.ToString(), _jobInstanceGUID.ToString(), _jobCodeGuid.ToString(), _longitude.ToString(),
					_latitude.ToString(), _gpsAccuracy.ToString(), _clockAuthority.ToString()), false);
				return false;
			}
			return true;
		}

        /// <summary>
        /// Clocks out at the current account time and server-aligned UTC, with zero units and zero
        /// coordinates. GPS accuracy comes from the placeholder with no employee or context, and
        /// the current user is the authority.
        /// </summary>
        public bool ClockOut()
        {
            return ClockOut(Guid.NewGuid(), AccountSettings.AccountDateTime, DateTime.UtcNow.alignWithServerUtc(),
                decimal.Zero, decimal.Zero, decimal.Zero, Gps.GpsAccuracyPlaceholder(null, null), AccountSettings.UserGuid);
        }

        /// <summary>
        /// Unlike ClockIn, this overload does not check for an empty _guid. Out entries carry empty
        /// job and activity GUIDs, so the job being left is read from the In entry that opened the
        /// session.
        /// </summary>
        public bool ClockOut(Guid _guid, DateTime _localTime, DateTime _utcTime,
			decimal _unitsCompleted, decimal _longitude, decimal _latitude, long _gpsAccuracy, Guid _clockAuthority)
		{
			try
			{
				// Finds the newest In entry at or before _localTime, which is the session this Out
				// closes.
				ClockEntry recentEntry = MostRecentClockInOnDevice(_localTime);
                ClockEntry newClockEntry = new ClockEntry().With(x =>
                {
                    x._GUID = _guid.ToString();
                    x._RecordStatus = 0;
                    x._ModifiedBy = _clockAuthority.ToString();
                    x._ClockAction = (int)ClockEntry.ClockAction.Out;
                    x._ClockAuthority = _clockAuthority.ToString();
                    x._EmployeeGUID = _GUID;
                    x._Longitude = _longitude.ToString();
                    x._Latitude = _latitude.ToString();
                    x._GpsAccuracy = (int)_gpsAccuracy;
                    x._ContextEntryGUID = Guid.Empty.ToString();
                    x._JobCodeGUID = Guid.Empty.ToString();
                    x._UnitsCompleted = _unitsCompleted.ToString();
                    x._IsSynced = false.ToString();
                    x._ClockDateTimeLocal = _localTime.Ticks;
                    x._ClockDateTimeUtc = _utcTime.Ticks;
                    x._CreatedUtc = _utcTime.Ticks;
                    x._ModifiedUtc = _utcTime.Ticks;
                });
                ClockEntry.Insert(newClockEntry);

				// Job helpers are refreshed only when the opening In entry named a job instance.
				if ((recentEntry != null) && (recentEntry._ContextEntryGUID != Guid.Empty.ToString()))
				{
					new Thread(() =>
					{
						JobInstance thisInstance = JobInstance.Find.ByGUID(recentEntry._ContextEntryGUID);
						if (thisInstance != null)
						{
							thisInstance.updateHelpers(_localTime, _clockAuthority);
						}
					}).Start();
				}
				new Thread(() =>
				{
					ServerSync.Insert.ClockEntry(ApplicationPreferences.AuthenticationKey, newClockEntry, true, TimeSpan.FromSeconds(15));
				}).Start();
			}
			catch (Exception ex)
			{
				// Logged without the arguments, unlike ClockIn.
				ErrorLogging.SendError(ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Any intention other than the In value is treated as a clock-out. Job and activity GUIDs
		/// are used only for In, and units only for Out.
		/// </summary>
		public bool ClockInOrOut(long _scanIntention, Guid _guid, DateTime _localTime, DateTime _utcTime,
			decimal _longitude, decimal _latitude, long _gpsAccuracy, Guid _clockAuthority, decimal _unitsCompleted = 0,
			Guid _jobInstanceGUID = default(Guid), Guid _jobCodeGuid = default(Guid))
		{
			if (_scanIntention == (int)ClockEntry.ClockAction.In)
			{
                return ClockIn(_guid, _localTime, _utcTime, 
					_jobInstanceGUID, _jobCodeGuid, _longitude, _latitude, _gpsAccuracy, _clockAuthority);
			}
			return ClockOut(_guid, _localTime, _utcTime, _unitsCompleted, _longitude, _latitude, _gpsAccuracy, _clockAuthority);
		}

		/// <summary>
		/// Goes through IsClockedIn, so the day-reset rule applies. Returns null when the employee
		/// is not in or the latest entry names no job instance.
		/// </summary>
		public JobInstance currentJobInstance(DateTime atLocalTime)
		{
			if (IsClockedIn(atLocalTime))
			{
				ClockEntry recentEntry = MostRecentClockEntryOnDevice(atLocalTime);
				if (recentEntry != null && recentEntry.jobInstanceGUID != Guid.Empty)
				{
					return JobInstance.Find.ByGUID(recentEntry._ContextEntryGUID);
				}
			}
			return null;
		}

		/// <summary>
		/// Unlike currentJobInstance, this skips IsClockedIn, so the day-reset rule is not applied.
		/// Only the latest entry being an In matters.
		/// </summary>
		public ActivityCode currentActivityCode(DateTime atLocalTime)
		{
			ClockEntry recentEntry = MostRecentClockEntryOnDevice(atLocalTime);
			if (recentEntry != null && recentEntry._ClockAction == (int)ClockEntry.ClockAction.In)
			{
				return ActivityCode.Find.ByGUID(recentEntry._JobCodeGUID);
			}
			return null;
		}

		public bool ValidateActivityCode(Guid? activityCodeId, Guid? jobInstanceId)
		{
			// An activity code that is null or empty is accepted without checking any list.
			if (activityCodeId == null || activityCodeId == Guid.Empty) { return true; } //No activity selected, no need to validate

			// When no job instance is given, or it cannot be resolved, the check runs against the
			// codes that have no specific parent.
			List<ActivityCode> visibleActivityCodes = VisibleActivityCodes(jobInstanceId);
			if (visibleActivityCodes == null || visibleActivityCodes.Count == 0) { return false; }

			// Matches on the GUID text, so the stored text must have the same format as
			// Guid.ToString().
			if (visibleActivityCodes.Where(a => a._GUID == activityCodeId.ToString()).Count() > 0) { return true; }
			return false;
		}

		/// <summary>
		/// Uses the job context's available codes when the job instance and its context resolve;
		/// otherwise returns the codes that have no specific parent.
		/// </summary>
		public List<ActivityCode> VisibleActivityCodes(Guid? onJobInstanceId)
		{
			if (onJobInstanceId != null)
			{
                JobInstance ji = JobInstance.Find.ByGUID(onJobInstanceId.ToString());
				if (ji!=null)
				{
                    JobContext jc = ji.jobContext();
					if (jc != null)
					{
						return jc.activityCodesAvailable();
					}
				}
			}
			return ActivityCode.Find.NoSpecificParent();
		}

		/// <summary>
		/// Uses the same account time both as the clock-out time and as the point at which
		/// clocked-in status is judged.
		/// </summary>
		public static List<Employee> ClockEveryoneOut(Action<Action> invokeOnMainThread, Context activityContext)	
		{
			Guid clockAuthority = AccountSettings.UserGuid;
			DateTime atLocalTime = AccountSettings.AccountDateTime;
			return ClockEveryoneOut(invokeOnMainThread, activityContext, 
				atLocalTime, DateTime.UtcNow.alignWithServerUtc(), clockAuthority, atLocalTime);
        }

        /// <summary>
        /// Clocks out each employee who is in at _atLocalTime, limited to those the current user
        /// last recorded unless the account can see all active persons. Returns an empty list,
        /// without clocking anyone out, when a GPS-disabled prompt or a hash-tag check interrupts.
        /// Returns the queried list whether or not each ClockOut succeeded, and an empty list after
        /// any exception.
        /// </summary>
        public static List<Employee> ClockEveryoneOut(Action<Action> invokeOnMainThread, Context activityContext,
			DateTime _localTime, DateTime _utcTime, Guid _clockAuthority, DateTime _atLocalTime)
		{
			try
			{
                if (GpsNotificationUIHelper.ShowGpsDisabledPromptIfRequired(invokeOnMainThread, activityContext, null, null))
				{
					return new List<Employee>();
				}

                if (HashTagUIHelper.IsHashTagHitRequired(invokeOnMainThread, activityContext, true))
				{
					return new List<Employee>();
				}

                List<string> fullNames = new List<string>();
                List<Guid> logoutGuids = new List<Guid>();
                List<Employee> clockedInEmployees = Employee.Find.AllClockedInLocallyByAuthority(_atLocalTime, _clockAuthority.ToString());
                if (clockedInEmployees == null) { return new List<Employee>(); }

                foreach (Employee thisEmployee in clockedInEmployees.ToList())
				{
					// Read before ClockOut because once the Out entry exists it becomes the latest
					// entry, and both lookups would return null.
					JobInstance ji = thisEmployee.currentJobInstance(_atLocalTime);
                    ActivityCode ac = thisEmployee.currentActivityCode(_atLocalTime);
					if (ji != null)
					{
						// Refreshed here synchronously; ClockOut also starts its own refresh for
						// the job of the closing In entry.
						ji.updateHelpers(_localTime, _clockAuthority);
					}
					GpsAccuracyHelper gpsStatus = (GpsAccuracyHelper)Gps.GpsAccuracyPlaceholder(thisEmployee, ji?.jobContext());
					LocationUnit thisLocation = null;
					if (gpsStatus == GpsAccuracyHelper.RECORD_GPS_WHERE_POSSIBLE)
					{
						Gps.TryStartLocationServices();
						thisLocation = Gps.GetLocation();
					}
					// With no fix, or when GPS need not be recorded, zero coordinates are stored
					// and the GPS status value stands in as the accuracy.
					if (thisLocation == null)
					{
						thisLocation = new LocationUnit(decimal.Zero, decimal.Zero, (int)gpsStatus, DateTime.UtcNow);
					}
					// Units stay zero here; the real count comes later from the feedback prompt,
					// keyed by the clock entry GUID collected below.
					decimal unitsCompleted = 0;
					Guid clockEntryGuid = Guid.NewGuid();
                    thisEmployee.ClockOut(clockEntryGuid, _localTime, _utcTime, unitsCompleted, thisLocation.longitude, thisLocation.latitude, thisLocation.accuracy, _clockAuthority);
					// Collects the employee for the units prompt when either the job context or
					// the activity code asks for completed units.
					if ((ji != null && ji.jobContext() != null && ji.jobContext().RequestCompletedUnits) ||
						(ac != null && ac.RequestCompletedUnits))
					{
						fullNames.Add(thisEmployee.FullName);
						logoutGuids.Add(clockEntryGuid);
                    }
				}

				//Once all the ClockOut messages are sent start prompt for unit count feedback.
                if (fullNames.Count > 0)
                {
                    // One prompt covers every collected employee; the names and GUIDs are added
                    // together, so their positions in the two lists match.
                    UnitsFeedbackUIHelper.ShowPrompt(invokeOnMainThread, activityContext, logoutGuids, fullNames, true);
                }

				return clockedInEmployees;
			}
			catch (Exception ex)
			{
				ErrorLogging.SendError(ex);
				return new List<Employee>();
			}
		}

		/// <summary>
		/// True only when the latest entry is an In and either its job context or, when no context
		/// resolves, its activity code requests completed units.
		/// </summary>
		public bool ShouldCollectUnit(DateTime atLocalTime)
		{
            ClockEntry recentEntry = MostRecentClockEntryOnDevice(atLocalTime);
            if (recentEntry != null && recentEntry._ClockAction == (int)ClockEntry.ClockAction.In)
			{
				JobInstance ji = recentEntry.jobInstance();
				if (ji != null)
				{
					JobContext jc = ji.jobContext();
					if (jc != null)
					{
						// Returns the context's flag directly, e.g. a context with false wins over
						// an activity code with true.
						return jc.RequestCompletedUnits;
					}
				}
				ActivityCode ac = ActivityCode.Find.ByGUID(recentEntry._JobCodeGUID);
				if (ac != null && ac.RequestCompletedUnits)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Runs the switch through the main-thread invoker, with both the job instance and the
		/// activity cleared.
		/// </summary>
		public void SwitchToNoJobInstanceOrActivity(Action<Action> invokeOnMainThread, Context activityContext)
		{
			invokeOnMainThread(() =>
			{ 
				SwitchToNewActivity(invokeOnMainThread, activityContext, Guid.Empty, Guid.Empty);
            });
		}

		/// <summary>
		/// Keeps the current job instance and clears only the activity.
		/// </summary>
		public void SwitchToNoActivity(Action<Action> invokeOnMainThread, Context activityContext)
		{
			SwitchToNewActivity(invokeOnMainThread, activityContext, default(Guid));
		}

        public static bool SwitchActivity(List<Employee> employees)
		{
			return false;
        }

        /// <summary>
        /// Uses the job the employee is in at the current account time, or an empty GUID when there
        /// is none.
        /// </summary>
        public void SwitchToNewActivity(Action<Action> invokeOnMainThread, Context activityContext, Guid activityCodeGUID)
        {
            SwitchToNewActivity(invokeOnMainThread, activityContext, currentJobInstance(AccountSettings.AccountDateTime)?.GUID ?? default(Guid), activityCodeGUID);
        }

        /// <summary>
        /// Moves the employee to a new job or activity. If the session being left requires a units
        /// count, it is first closed with an Out entry, then the new In entry is written, and then
        /// the units prompt is shown for that Out entry. Without that requirement, the new In
        /// simply follows the previous In with no Out between them.
        /// </summary>
        public void SwitchToNewActivity(Action<Action> invokeOnMainThread, Context activityContext, Guid jobInstanceGUID, Guid activityCodeGUID)
		{
			JobInstance jobInstance = JobInstance.Find.ByGUID(jobInstanceGUID.ToString());
            DateTime accountDT = AccountSettings.AccountDateTime;
            if ((GpsAccuracyHelper)Gps.GpsAccuracyPlaceholder(this, jobInstance?.jobContext()) == GpsAccuracyHelper.RECORD_GPS_WHERE_POSSIBLE)
            {
                Gps.TryStartLocationServices();
            }

			// Checked before any new entry is written, so it reflects the session being left.
			bool logoutOutRequired = ShouldCollectUnit(accountDT);
			Guid? clockedInEntryGuid = new Guid();
			Guid? clockedOutEntryGuid = Guid.NewGuid();

            if (logoutOutRequired)
            {
                clockedOutEntryGuid = ClockEmployeeInOrOut(invokeOnMainThread, activityContext, Guid.Empty, Guid.Empty, ClockEntry.ClockAction.Out);
            }

            clockedInEntryGuid = ClockEmployeeInOrOut(invokeOnMainThread, activityContext, jobInstance?.GUID ?? Guid.Empty, activityCodeGUID, ClockEntry.ClockAction.In);

            // A clock-out that returned null, for example after a GPS prompt, skips the units
            // prompt.
            if (logoutOutRequired && clockedOutEntryGuid.HasValue)
            {
                UnitsFeedbackUIHelper.ShowPrompt(invokeOnMainThread, activityContext, clockedOutEntryGuid.Value, FullName, true);
			}

			if (jobInstance != null)
			{
                // The job helpers are refreshed in the background after the switch, using the
                // account time read at the start.
                new Thread(() =>
				{
					jobInstance.updateHelpers(accountDT, AccountSettings.UserGuid);
				}).Start();
			}
		}

		/// <summary>
		/// Deletes this employee's clock entries one row at a time; the employee row itself stays,
		/// and no change notification is raised.
		/// </summary>
		public void RemoveAllClockEntriesFromLocalDatabase()
		{
			List<ClockEntry> theEntries = ClockEntry.Find.ByEmployeeGUID(_GUID);
			if (theEntries != null && theEntries.Count > 0)
			{
				foreach (ClockEntry ce in theEntries)
				{
					DatabaseHelper.Delete(ce);
				}
			}
		}

		/// <summary>
		/// Returns the GUID of the new clock entry, or null when a GPS prompt interrupts or the
		/// clock action fails. With no mode given, it toggles: a clocked-in employee is clocked
		/// out, and anyone else is clocked in.
		/// </summary>
		public Guid? ClockEmployeeInOrOut(Action<Action> invokeOnMainThread, Context activityContext, Guid jobInstanceGuid, Guid activityCodeGuid, ClockEntry.ClockAction? mode = null)
		{
			DateTime atLocalTime = AccountSettings.AccountDateTime;
			if (mode == null)
			{
				//we don't know if the intended action is clockIn or clockOut, so let's work it out
				if (IsClockedIn(atLocalTime))
				{
					mode = ClockEntry.ClockAction.Out;
				}
				else
				{
					mode = ClockEntry.ClockAction.In;
				}
			}
			// An empty job GUID skips the lookup, leaving the context null for the GPS decision.
			JobInstance ji = jobInstanceGuid != Guid.Empty ? JobInstance.Find.ByGUID(jobInstanceGuid.ToString()) : null;
			JobContext jc = ji == null ? null : ji.jobContext();
			GpsAccuracyHelper gpsStatus = (GpsAccuracyHelper)Gps.GpsAccuracyPlaceholder(this, jc);
			LocationUnit thisLocation = null;
			if (gpsStatus == GpsAccuracyHelper.RECORD_GPS_WHERE_POSSIBLE)
			{
                // When the prompt is shown, nothing is recorded and the caller gets null.
                if (GpsNotificationUIHelper.ShowGpsDisabledPromptIfRequired(invokeOnMainThread, activityContext, this, jc))
				{
					return default(Guid?);
				}
				//Do this asynchronously so the user doesn't have to wait for the location to update
				new Thread(() =>
				{
					Gps.TryStartLocationServices();
				}).Start();
				// Read right away while location services start on the other thread, so this can
				// be null and fall back to the placeholder below.
				thisLocation = Gps.GetLocation();
			}
			if (thisLocation == null)
			{
				// Zero coordinates, with the GPS status value used as the accuracy.
				thisLocation = new LocationUnit(decimal.Zero, decimal.Zero, (int)gpsStatus, DateTime.UtcNow);
			}
			//Clock Employee in or out
			Guid clockEntryGuid = Guid.NewGuid();
			// Uses the current user as authority and zero units. The freshly generated GUID is
			// never empty, so ClockIn's empty-GUID check cannot throw here.
			if (ClockInOrOut((int)mode, clockEntryGuid, atLocalTime, DateTime.UtcNow.alignWithServerUtc(), thisLocation.longitude, thisLocation.latitude, thisLocation.accuracy, AccountSettings.UserGuid, decimal.Zero, jobInstanceGuid, activityCodeGuid))
			{
				return clockEntryGuid;
			}
			return default(Guid?);
		}

		/// <summary>
		/// Deletes every employee row one at a time and leaves clock entries alone. The first
		/// failure is logged and returns false, and rows already deleted stay deleted.
		/// </summary>
		public static bool Clean()
		{
			try
			{
                List<Employee> currentRecords = Employee.Find.All();
                if (currentRecords != null && currentRecords.Count > 0)
				{
					foreach (Employee l in currentRecords.ToList())
					{
						DatabaseHelper.Delete(l);
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				ErrorLogging.SendError(ex);
				return false;
			}
		}

		/// <summary>
		/// Query helpers over the Employee table. They return the helper's list as is, which is why
		/// callers in this class check for null.
		/// </summary>
		public class Find
		{
            public static List<Employee> All()
            {
                return DatabaseHelper.Query<Employee>("SELECT * FROM Employee");
            }

            public static List<Employee> ByDepartment(string department)
            {
                return DatabaseHelper.Query<Employee>("SELECT * FROM Employee WHERE _DepartmentCode=?", department);
            }

            /// <summary>
            /// Matches, ignoring ASCII case, either the exact "first last" text or the first word
            /// of the first name plus the last word of the last name. For example, "Mary Ann" with
            /// "Van Dyke" is tried as "Mary Ann Van Dyke" and as "Mary Dyke". A null name throws at
            /// Split.
            /// </summary>
            public static List<Employee> ByName(string firstName, string lastName)
            {
                return DatabaseHelper.Query<Employee>(
                    "SELECT *, (_FirstName || ' ' || _LastName) AS _FullName FROM Employee " +
                    "WHERE _FullName = ? COLLATE NOCASE " +
                    "OR _FullName = ? COLLATE NOCASE",
                    firstName + " " + lastName,
                    firstName.Split(" ").FirstOrDefault() + " " + lastName.Split(" ").LastOrDefault());
            }

            public static List<Employee> ByPayrollId(string payrollId)
            {
                return DatabaseHelper.Query<Employee>("SELECT * FROM Employee WHERE _ReferenceCode=?", payrollId);
            }

            /// <summary>
            /// Returns only active employees, i.e. those with _RecordStatus 0.
            /// </summary>
            public static List<Employee> AllAvailable()
            {
                return DatabaseHelper.Query<Employee>("SELECT * FROM Employee WHERE _RecordStatus=0");
            }

            /// <summary>
            /// Returns active employees whose latest active entry at or before atLocalTime is an
            /// In. When the account cannot see all active persons, the latest entry recorded by
            /// userAuthority must also be that same overall latest entry, i.e. the user made the
            /// employee's most recent entry. In the other branch the extra condition compares two
            /// identical subqueries, so it holds whenever the first condition does.
            /// </summary>
            public static List<Employee> AllClockedInLocallyByAuthority(DateTime atLocalTime, string userAuthority)
            {
                if (!AccountSettings.CanSeeAllActivePersons)
                {
                    return DatabaseHelper.Query<Employee>("SELECT * FROM Employee WHERE _RecordStatus=0 AND " +
                "(SELECT _ClockAction FROM ClockEntry WHERE _EmployeeGUID = Employee._GUID " +
				"AND ClockEntry._RecordStatus=0 AND ClockEntry._ClockDateTimeLocal<=" + atLocalTime.Ticks.ToString() +
				" ORDER BY _ClockDateTimeLocal DESC LIMIT 1) == " + ((int)ClockEntry.ClockAction.In).ToString() +
                " AND (SELECT _GUID FROM ClockEntry WHERE _EmployeeGUID = Employee._GUID " +
                "AND ClockEntry._RecordStatus=0 AND ClockEntry._ClockAuthority=? AND ClockEntry._ClockDateTimeLocal<=" + atLocalTime.Ticks.ToString() +
                " ORDER BY _ClockDateTimeLocal DESC LIMIT 1) == " +
                "(SELECT _GUID FROM ClockEntry WHERE _EmployeeGUID = Employee._GUID " +
                "AND ClockEntry._RecordStatus=0 AND ClockEntry._ClockDateTimeLocal<=" + atLocalTime.Ticks.ToString() +
                " ORDER BY _ClockDateTimeLocal DESC LIMIT 1)", userAuthority);
                }
                return DatabaseHelper.Query<Employee>("SELECT * FROM Employee WHERE _RecordStatus=0 AND " +
                    "(SELECT _ClockAction FROM ClockEntry WHERE _EmployeeGUID = Employee._GUID " +
                    "AND ClockEntry._RecordStatus=0 AND ClockEntry._ClockDateTimeLocal<=" + atLocalTime.Ticks.ToString() +
                    " ORDER BY _ClockDateTimeLocal DESC LIMIT 1) == " + ((int)ClockEntry.ClockAction.In).ToString() +
                    " AND (SELECT _GUID FROM ClockEntry WHERE _EmployeeGUID = Employee._GUID " +
                    "AND ClockEntry._RecordStatus=0 AND ClockEntry._ClockDateTimeLocal<=" + atLocalTime.Ticks.ToString() +
                    " ORDER BY _ClockDateTimeLocal DESC LIMIT 1) == " +
                    "(SELECT _GUID FROM ClockEntry WHERE _EmployeeGUID = Employee._GUID " +
                    "AND ClockEntry._RecordStatus=0 AND ClockEntry._ClockDateTimeLocal<=" + atLocalTime.Ticks.ToString() +
                    " ORDER BY _ClockDateTimeLocal DESC LIMIT 1)");
            }

            /// <summary>
            /// Adds a job filter to the query above: the latest entry's _ContextEntryGUID must
            /// equal jobInstanceId. In the restricted branch the three parameters bind in order as
            /// authority, job id and authority.
            /// </summary>
            public static List<Employee> AllClockedInLocallyByAuthority(DateTime atLocalTime, string userAuthority, string jobInstanceId)
            {
                if (!AccountSettings.CanSeeAllActivePersons)
                {
                    return DatabaseHelper.Query<Employee>("SELECT * FROM Employee WHERE _RecordStatus=0 AND " +
               "(SELECT _ClockAction FROM ClockEntry WHERE _EmployeeGUID = Employee._GUID " +
               "AND ClockEntry._RecordStatus=0 AND ClockEntry._ClockDateTimeLocal<=" + atLocalTime.Ticks.ToString() +
               " ORDER BY _ClockDateTimeLocal DESC LIMIT 1) == " + ((int)ClockEntry.ClockAction.In).ToString() +
               " AND (SELECT _ContextEntryGUID FROM ClockEntry WHERE _EmployeeGUID = Employee._GUID " +
               "AND ClockEntry._RecordStatus=0 AND ClockEntry._ClockAuthority=? AND ClockEntry._ClockDateTimeLocal<=" + atLocalTime.Ticks.ToString() +
               " ORDER BY _ClockDateTimeLocal DESC LIMIT 1) == ? " +
                " AND (SELECT _GUID FROM ClockEntry WHERE _EmployeeGUID = Employee._GUID " +
                "AND ClockEntry._RecordStatus=0 AND ClockEntry._ClockAuthority=? AND ClockEntry._ClockDateTimeLocal<=" + atLocalTime.Ticks.ToString() +
                " ORDER BY _ClockDateTimeLocal DESC LIMIT 1) == " +
                "(SELECT _GUID FROM ClockEntry WHERE _EmployeeGUID = Employee._GUID " +
                "AND ClockEntry._RecordStatus=0 AND ClockEntry._ClockDateTimeLocal<=" + atLocalTime.Ticks.ToString() +
                " ORDER BY _ClockDateTimeLocal DESC LIMIT 1)", userAuthority, jobInstanceId, userAuthority);
                }
                return DatabaseHelper.Query<Employee>("SELECT * FROM Employee WHERE _RecordStatus=0 AND " +
                    "(SELECT _ClockAction FROM ClockEntry WHERE _EmployeeGUID = Employee._GUID " +
                    "AND ClockEntry._RecordStatus=0 AND ClockEntry._ClockDateTimeLocal<=" + atLocalTime.Ticks.ToString() +
                    " ORDER BY _ClockDateTimeLocal DESC LIMIT 1) == " + ((int)ClockEntry.ClockAction.In).ToString() +
                    " AND (SELECT _ContextEntryGUID FROM ClockEntry WHERE _EmployeeGUID = Employee._GUID " +
                    "AND ClockEntry._RecordStatus=0 AND ClockEntry._ClockDateTimeLocal<=" + atLocalTime.Ticks.ToString() +
					" ORDER BY _ClockDateTimeLocal DESC LIMIT 1) == ? " +
                    " AND (SELECT _GUID FROM ClockEntry WHERE _EmployeeGUID = Employee._GUID " +
                    "AND ClockEntry._RecordStatus=0 AND ClockEntry._ClockDateTimeLocal<=" + atLocalTime.Ticks.ToString() +
                    " ORDER BY _ClockDateTimeLocal DESC LIMIT 1) == " +
                    "(SELECT _GUID FROM ClockEntry WHERE _EmployeeGUID = Employee._GUID " +
                    "AND ClockEntry._RecordStatus=0 AND ClockEntry._ClockDateTimeLocal<=" + atLocalTime.Ticks.ToString() +
                    " ORDER BY _ClockDateTimeLocal DESC LIMIT 1)", jobInstanceId);
            }

            /// <summary>
            /// Counts active employees by joining each one to a single latest active entry at or
            /// before atLocalTime; the inner join condition means employees with no such entry are
            /// not counted. In the restricted branch the joined entry is the latest one by
            /// userAuthority, and it must carry the action value and the job. The other branch
            /// filters only on the job, not on the action. The visibility flag comes from the
            /// argument rather than from AccountSettings.
            /// </summary>
            public static int CountAllClockedInLocallyByAuthority(DateTime atLocalTime, string userAuthority,
                string jobInstanceId, bool accountSettingsCanSeeAllActiveEmployees)
            {
                if (!accountSettingsCanSeeAllActiveEmployees)
                {
                    return DatabaseHelper.ExecuteScalar<int>(
                    " SELECT COUNT(DISTINCT Employee._ID)"
                    + " FROM Employee"
                    + " LEFT JOIN ClockEntry"
                    + " ON ClockEntry._ID ="
                    + "      ( SELECT _ID FROM ClockEntry"
                    + "        WHERE _EmployeeGUID = Employee._GUID AND _ClockDateTimeLocal<=" + atLocalTime.Ticks.ToString() +
                    "  AND _ClockAuthority=? " + 
                    "        AND _RecordStatus = 0"
                    + "        ORDER BY _ClockDateTimeLocal DESC LIMIT 1  )"
                    + " WHERE ClockEntry._ClockAction = 10"
                    + " AND ClockEntry._ContextEntryGUID =? "
                    + " AND Employee._RecordStatus = 0", userAuthority, jobInstanceId);
                }
                return DatabaseHelper.ExecuteScalar<int>(
                " SELECT COUNT(DISTINCT Employee._ID)"
                + " FROM Employee"
                + " LEFT JOIN ClockEntry"
                + " ON ClockEntry._ID ="
                + "      ( SELECT _ID FROM ClockEntry"
                + "        WHERE _EmployeeGUID = Employee._GUID AND _ClockDateTimeLocal<=" + atLocalTime.Ticks.ToString() +
                "        AND _RecordStatus = 0"
                + "        ORDER BY _ClockDateTimeLocal DESC LIMIT 1  )"
                + " WHERE ClockEntry._ContextEntryGUID =? "
                + " AND Employee._RecordStatus = 0", jobInstanceId);
            }

            /// <summary>
            /// Count form of the two-argument AllClockedInLocallyByAuthority, with the same
            /// authority rule.
            /// </summary>
            public static int CountAllClockedInLocallyByAuthority(DateTime atLocalTime, Guid userAuthority)
            {
                if (!AccountSettings.CanSeeAllActivePersons)
				{
                    return DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(*) FROM Employee WHERE _RecordStatus=0 AND " +
                    "(SELECT _ClockAction FROM ClockEntry WHERE _EmployeeGUID = Employee._GUID " +
                    "AND ClockEntry._RecordStatus=0 AND ClockEntry._ClockDateTimeLocal<=" + atLocalTime.Ticks.ToString() +
                    " ORDER BY _ClockDateTimeLocal DESC LIMIT 1) == " + ((int)ClockEntry.ClockAction.In).ToString() +
                    " AND (SELECT _GUID FROM ClockEntry WHERE _EmployeeGUID = Employee._GUID " +
                    "AND ClockEntry._RecordStatus=0 AND ClockEntry._ClockAuthority=? AND ClockEntry._ClockDateTimeLocal<=" + atLocalTime.Ticks.ToString() +
                    " ORDER BY _ClockDateTimeLocal DESC LIMIT 1) == " +
                    "(SELECT _GUID FROM ClockEntry WHERE _EmployeeGUID = Employee._GUID " +
                    "AND ClockEntry._RecordStatus=0 AND ClockEntry._ClockDateTimeLocal<=" + atLocalTime.Ticks.ToString() +
                    " ORDER BY _ClockDateTimeLocal DESC LIMIT 1)", userAuthority.ToString());
				}
                return DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(*) FROM Employee WHERE _RecordStatus=0 AND " +
                "(SELECT _ClockAction FROM ClockEntry WHERE _EmployeeGUID = Employee._GUID " +
                "AND ClockEntry._RecordStatus=0 AND ClockEntry._ClockDateTimeLocal<=" + atLocalTime.Ticks.ToString() +
                " ORDER BY _ClockDateTimeLocal DESC LIMIT 1) == " + ((int)ClockEntry.ClockAction.In).ToString() +
                " AND (SELECT _GUID FROM ClockEntry WHERE _EmployeeGUID = Employee._GUID " +
                "AND ClockEntry._RecordStatus=0 AND ClockEntry._ClockDateTimeLocal<=" + atLocalTime.Ticks.ToString() +
                " ORDER BY _ClockDateTimeLocal DESC LIMIT 1) == " +
                "(SELECT _GUID FROM ClockEntry WHERE _EmployeeGUID = Employee._GUID " +
                "AND ClockEntry._RecordStatus=0 AND ClockEntry._ClockDateTimeLocal<=" + atLocalTime.Ticks.ToString() +
                " ORDER BY _ClockDateTimeLocal DESC LIMIT 1)");
            }

            /// <summary>
            /// Applies neither the authority filter nor the day-reset rule used by IsClockedIn.
            /// </summary>
            public static List<Employee> AllClockedIn(DateTime atLocalTime)
            {
                return DatabaseHelper.Query<Employee>("SELECT * FROM Employee WHERE _RecordStatus=0 AND " +
                "(SELECT _ClockAction FROM ClockEntry WHERE _EmployeeGUID = Employee._GUID " +
                "AND ClockEntry._RecordStatus=0 AND ClockEntry._ClockDateTimeLocal<=" + atLocalTime.Ticks.ToString() +
                " ORDER BY _ClockDateTimeLocal DESC LIMIT 1) == " + ((int)ClockEntry.ClockAction.In).ToString());
            }

            /// <summary>
            /// Returns the first row with this GUID, or null when there is none.
            /// </summary>
            public static Employee ByGUID(string _Guid)
			{
				List<Employee> employees = DatabaseHelper.Query<Employee>("SELECT * FROM Employee WHERE _GUID=?", _Guid);
				if (employees != null && employees.Count > 0) { return employees[0]; }
				return null;
			}

			/// <summary>
			/// Returns the first row with this QR value, or null when none matches.
			/// </summary>
			public static Employee ByQrl(string _Qrl)
			{
                List<Employee> employees = DatabaseHelper.Query<Employee>("SELECT * FROM Employee WHERE _Qrl=?", _Qrl);
                if (employees != null && employees.Count > 0) { return employees[0]; }
                return null;
            }
		}
	}
}
