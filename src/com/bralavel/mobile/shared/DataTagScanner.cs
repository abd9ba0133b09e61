/*
 * Turns a raw scanned string into a DataTag and routes it by what the tag matches: an employee, a
 * job card, a hash tag or an activity code, each reported through the callback given to the
 * constructor. An employee match or a job-card match ends the routing. A hash-tag match does not,
 * so the same tag still goes on to the activity-code lookup. In In or Out mode an employee scan
 * can prompt for an activity code and clock the employee, while in Auto mode it is only reported.
 * Job-card and activity-code scans store the selected job instance and activity code in
 * AppSharedProperties.Common.ScannerHelpers, and the next employee scan reads them back. Several
 * branches run on new threads, so callbacks can fire off the caller's thread.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using com.bralavel.mobile.shared.DataClasses;
using com.bralavel.mobile.shared.ui.navigation;
using BralaVel.secure.bralavel.com.v2;

namespace com.bralavel.mobile.shared {
    internal class DataTagScanner {
        /// <summary>
        /// Handed to every UI helper and to ClockEmployeeInOrOut; nothing in this class calls it
        /// directly.
        /// </summary>
        internal System.Action<System.Action> InvokeOnMainThread;

#region Constructors

        /// <summary>
        /// A null callback turns off its whole lookup, because OnTagFound tests each callback for
        /// null before searching for that kind of record.
        /// </summary>
        internal DataTagScanner(System.Action<Action> invokeOnMainThread, Context activityContext, System.Action<DataTag, Employee, Boolean, Boolean> onEmployeeFound,
                              System.Action<DataTag, JobInstance, Boolean> onJobCardFound,
                              System.Action<DataTag, HashTag, Boolean> onHashTagFound,
                              System.Action<DataTag, ActivityCode, Boolean> onActivityCodeFound,
                              bool playSound = true, ScanMode scanMode = ScanMode.Auto) {
            InvokeOnMainThread = invokeOnMainThread;

            OnEmployeeFound = onEmployeeFound;
            OnJobCardFound = onJobCardFound;
            OnHashTagFound = onHashTagFound;
            OnActivityCodeFound = onActivityCodeFound;

            this.playSound = playSound;
            this.scanMode = scanMode;
            this.activityContext = activityContext;
        }
#endregion
#region scan

        /// <summary>
        /// The constructor does not set this; while it is null, employee lookups go straight to
        /// Employee.Find.
        /// </summary>
        internal List<Employee> employeeCache;
        internal ScanMode scanMode;
        internal Context activityContext;
        internal bool playSound = true;

        internal void scan (string raw) {
            DataTag _tag = DataTag.TryParse(raw);
            if (_tag != null) {
                OnTagFound(_tag);
            }
        }

        private System.Action<DataTag, Employee, bool, bool> OnEmployeeFound;
        private System.Action<DataTag, JobInstance, bool> OnJobCardFound;
        private System.Action<DataTag, HashTag, bool> OnHashTagFound;
        private System.Action<DataTag, ActivityCode, bool> OnActivityCodeFound;

        /// <summary>
        /// When set, this is passed to ActivityCodeUIHelper.TryPrompt for the activity-code prompt
        /// of In/Out employee scans.
        /// </summary>
        public Action<List<ActivityCode>> OverrideActivityPrompt;
        /// <summary>
        /// On an Out job-card scan with exactly one job instance, this replaces
        /// SelectedJobInstanceUIHelper.PromptFinishJobInstance.
        /// </summary>
        public Action<JobInstance> OverrideFinishJobPrompt;
        /// <summary>
        /// On an Out job-card scan with several job instances, this replaces the
        /// PromptFinishJobInstances selection dialog.
        /// </summary>
        public Action<List<JobInstance>> OverrideSelectJobPrompt;

        /// <summary>
        /// Invoked with null just before a flow that stops or prompts: when a hash-tag hit is still
        /// required, or before the units feedback prompt.
        /// </summary>
        public Action<System.Action> OnPauseScanner;


        internal enum ResultDataType {
            Employee                ,
            JobContext              ,
            HashTag                 ,
        }

        /// <summary>
        /// In and Out are cast by value to ClockEntry.ClockAction and passed as an int to
        /// ActivityCodeUIHelper, so changing 10 or 20 changes what those receive.
        /// </summary>
        internal enum ScanMode {
            Auto, In = 10, Out = 20
        }


        /// <summary>
        /// The checks run in a fixed order: scan counter, permission, employee, job card, hash tag,
        /// activity code.
        /// </summary>
        void OnTagFound (DataTag tag) {
            //Incrementing ScaneCounter before getting to the logic of reading in ClockingandHash Tag- Bug #24582//
            new Thread(() =>
            {
                // Keyed by the current UTC hour (0 to 23), and it runs on its own thread, so a
                // scan the permission check then rejects is still counted.
                AppSharedProperties.Common.scanCounter.Grow(DateTime.UtcNow.Hour);
            }).Start();

                // Check for clock in/out permissions- Bug-25667 //
                if (DataClasses.FeaturePermission.Find.ActivePermission(FeatureFlag.AddRecords, AccountSettings.AccountDateTime)?.Permission == PermissionFlag.NoAccess) {
                // Only an explicit NoAccess blocks the scan; when no active permission is found,
                // the ?. yields null, which is not NoAccess, and the scan goes on.
                CustomMessageUIHelper.ShowMessage(InvokeOnMainThread, activityContext, CustomMessageUIHelper.MessageFlags.CLOCKING_PERMISSION_NOT_GRANTED);
                return;
                }
            


            if (OnEmployeeFound != null) {
                // Searches the cache first and falls back to the database; either way only records
                // with available status are returned.
                Employee employee = DataFinder.TryFindEmployee(employeeCache, tag);
                if (employee != null) {
                    // In Auto mode all prompting and clocking is skipped, and the employee is
                    // reported straight away with true.
                    if (scanMode != ScanMode.Auto) {
                        // When a hash-tag hit must come first, the scanner is paused and the
                        // employee callback is never called.
                        if (HashTagUIHelper.IsHashTagHitRequired(InvokeOnMainThread, activityContext, true)) {
                            OnPauseScanner?.Invoke(null);
                            return;
                        }

                        var selectedJobId = AppSharedProperties.Common.ScannerHelpers.Get.SelectedJobInstanceId();
                        var selectedActivityCode = AppSharedProperties.Common.ScannerHelpers.Get.SelectedActivityCodeId();

                        //pop prompt to select activity code
                        if (selectedActivityCode == Guid.Empty) {
                            // Guid.Empty means no activity code is chosen, and the stored id is
                            // set to null before the prompt.
                            AppSharedProperties.Common.ScannerHelpers.Set.SelectedActivityCodeId(null);

                            // When a prompt is shown, the employee is reported with false and no
                            // clocking happens in this call.
                            var prompted = ActivityCodeUIHelper.TryPrompt(InvokeOnMainThread, activityContext, (int) scanMode, employee, selectedJobId, OverrideActivityPrompt);

                            if (prompted) {
                                OnEmployeeFound(tag, employee, false, playSound);
                                return;
                            }
                        }

                        // Units are only asked about on Out scans, and the check runs before
                        // ClockEmployeeInOrOut.
                        bool needCollectUnits = scanMode == ScanMode.Out ? employee.ShouldCollectUnit(AccountSettings.AccountDateTime) : false;

                        // The ScanMode value becomes the clock action (In = 10, Out = 20); a null
                        // result ends the scan with no callback.
                        var clockingResult = employee.ClockEmployeeInOrOut(InvokeOnMainThread, activityContext, selectedJobId, selectedActivityCode, (ClockEntry.ClockAction) scanMode);

                        if (clockingResult != null) {
                            if (needCollectUnits) {
                                OnPauseScanner?.Invoke(null);
                                // The scanner is paused before the prompt, and the employee
                                // callback below still fires afterward.
                                UnitsFeedbackUIHelper.ShowPrompt(InvokeOnMainThread, activityContext, clockingResult.Value, employee.FullName, true);
                            }
                        } else {
                            return;
                        }
                    }
                    // The third argument is true here and false only on the activity-prompt path
                    // above.
                    OnEmployeeFound(tag, employee, true, playSound);
                    return;
                }
            }

            if (OnJobCardFound != null) {
                // Only the database lookup is used here, since no job-context cache is passed.
                JobContext jobCard = DataFinder.TryFindJobContext(tag);
                if (jobCard != null) {
                    // The method returns at once while this thread does the work, so
                    // OnJobCardFound and the prompts run later and off the caller's thread.
                    new Thread(() => {
                        Guid? result;
                        switch (scanMode) {
                            case ScanMode.In:
                                // The new instance id becomes the selected job, which the next
                                // In/Out employee scan reads as selectedJobId.
                                result = JobContext.ScanStart(jobCard, AccountSettings.UserGuid, AccountSettings.AccountDateTime, DateTime.UtcNow.alignWithServerUtc());

                                if (result != null) {
                                    AppSharedProperties.Common.ScannerHelpers.Set.SelectedJobInstanceId(result);
                                    OnJobCardFound(tag, JobInstance.Find.ByGUID(result.ToString()), playSound);
                                }
                                break;
                            case ScanMode.Out:
                                // One instance goes to the finish prompt, several go to the
                                // selection prompt, and none does nothing; OnJobCardFound is not
                                // called on Out scans.
                                var finishJobRows = jobCard.jobInstances();

                                if (finishJobRows.Count == 1) {
                                    if (OverrideFinishJobPrompt != null) {
                                        OverrideFinishJobPrompt(finishJobRows[0]);
                                        // This return leaves only the thread's lambda, skipping
                                        // the built-in prompt.
                                        return;
                                    }
                                    SelectedJobInstanceUIHelper.PromptFinishJobInstance(InvokeOnMainThread, activityContext, finishJobRows[0]);
                                } else if (finishJobRows.Count > 1) {
                                    if (OverrideSelectJobPrompt != null) {
                                        OverrideSelectJobPrompt(finishJobRows);
                                        return;
                                    }
                                    SelectedJobInstanceUIHelper.PromptFinishJobInstances(InvokeOnMainThread, activityContext, finishJobRows);
                                }
                                break;
                            case ScanMode.Auto:
                                // In Auto mode a job-card scan is consumed with no action and no
                                // callback.
                                break;
                        }
                    }).Start();
                    return;
                }
            }

            if (OnHashTagFound != null) {
                HashTag hashTag = DataFinder.TryFindHashTag(tag);
                if (hashTag != null) {
                    new Thread(() => {
                        // Only when this setting is DO_NOT_RECORD_GPS does the thread try to start
                        // location services before recording the hit.
                        GpsAccuracyHelper accuracy = (GpsAccuracyHelper) Gps.GpsAccuracyPlaceholder();

                        if (accuracy == GpsAccuracyHelper.DO_NOT_RECORD_GPS) {
                            Gps.TryStartLocationServices();
                        }

                        // Each hit gets a fresh Guid, and the callback fires only when HitMe
                        // returns true; no return follows, so the activity-code check still runs.
                        if (hashTag.HitMe(Guid.NewGuid(), AccountSettings.AccountDateTime, DateTime.UtcNow.alignWithServerUtc(), 0, 0, (int) accuracy, AccountSettings.UserGuid, TimeSpan.FromSeconds(15))) {
                            OnHashTagFound(tag, hashTag, playSound);
                        }
                    }).Start();
                }
            }

            if (OnActivityCodeFound != null) {
                ActivityCode activityCode = DataFinder.TryFindActivityCode(tag);
                // Deleted or otherwise unavailable codes are ignored, even if the tag matches.
                if (activityCode != null && activityCode.RecordStatus == DatabaseHelper.Records.Status.available) {
                    var selectedJobId = AppSharedProperties.Common.ScannerHelpers.Get.SelectedJobInstanceId();
                    // Only codes visible under the currently selected job instance are accepted.
                    var allowedActivityCodes = ActivityCode.Find.VisibleToParent(selectedJobId.ToString());

                    // An unlisted code is dropped silently, and nothing is stored.
                    if (allowedActivityCodes != null && allowedActivityCodes.FirstOrDefault(c => c._GUID == activityCode._GUID) != null) {
                        new Thread(() => {
                            // The stored id is what the next In/Out employee scan reads as
                            // selectedActivityCode.
                            AppSharedProperties.Common.ScannerHelpers.Set.SelectedActivityCodeId(activityCode.GUID);
                            OnActivityCodeFound(tag, activityCode, playSound);
                        }).Start();
                    }
                }
            }
        }

#endregion
#region DataFinder

        /// <summary>
        /// Each lookup maps the tag's format to a Find call; a null or unhandled format yields
        /// null.
        /// </summary>
        internal static class DataFinder {
            /// <summary>
            /// NewZealandCovidPassport tags are looked up by GUID, the same as Guid tags.
            /// </summary>
            internal static Employee TryFindEmployee (DataTag tag) {
                switch (tag.format) {
                case null:
                    break;
                case DataTag.formats.Qrl:
                    return Employee.Find.ByQrl(tag.id);
                case DataTag.formats.Guid:
                    return Employee.Find.ByGUID(tag.id);
                case DataTag.formats.NewZealandCovidPassport:
                    return Employee.Find.ByGUID(tag.id);
                default:
                    break;
                }
                return null;
            }

            /// <summary>
            /// Cache rows must have _RecordStatus 0 to match; a miss falls back to the database,
            /// and the final status check then applies to both sources.
            /// </summary>
            internal static Employee TryFindEmployee (List<Employee> cachedDataSource, DataTag tag) {
                Employee employee = null;
                if (cachedDataSource != null && cachedDataSource.Count >= 0) {
                    switch (tag.format) {
                    case null:
                        break;
                    case DataTag.formats.Qrl:
                        employee = cachedDataSource.Find(row => row._Qrl == tag.id && row._RecordStatus == 0);
                        break;
                    case DataTag.formats.Guid:
                        employee = cachedDataSource.Find(row => row._GUID == tag.id && row._RecordStatus == 0);
                        break;
                    case DataTag.formats.NewZealandCovidPassport:
                        employee = cachedDataSource.Find(row => row._GUID == tag.id && row._RecordStatus == 0);
                        break;
                    default:
                        break;
                    }
                }

                //Find record when cachedDataSource is invalid
                if (employee == null) {
                    employee = TryFindEmployee(tag);
                }

                if (employee != null && employee._RecordStatus == (short)DatabaseHelper.Records.Status.available) {
                    return employee;
                }
                return null;
            }

            /// <summary>
            /// A Qrl tag matches a job context by either its start or its stop QR code.
            /// </summary>
            internal static JobContext TryFindJobContext (DataTag tag) {
                switch (tag.format) {
                case null:
                    break;
                case DataTag.formats.Qrl:
                    return JobContext.Find.ByStartOrStopQrl(tag.id);
                case DataTag.formats.Guid:
                    return JobContext.Find.ByGUID(tag.id);
                default:
                    break;
                }
                return null;
            }

            /// <summary>
            /// A non-empty cache is searched alone, with no database fallback on a miss.
            /// </summary>
            internal static JobContext TryFindJobContext(List<JobContext> cachedDataSource, DataTag tag) {
                if (cachedDataSource == null || cachedDataSource.Count == 0) {
                    return TryFindJobContext(tag);
                }

                switch (tag.format) {
                    case null:
                        break;
                    case DataTag.formats.Qrl:
                        return cachedDataSource.Find(row => row._StartQrl == tag.id || row._StopQrl == tag.id);
                    case DataTag.formats.Guid:
                        return cachedDataSource.Find(row => row._GUID == tag.id);
                    default:
                        break;
                }
                return null;
            }

            internal static HashTag TryFindHashTag (DataTag tag) {
                switch (tag.format) {
                case null:
                    break;
                case DataTag.formats.Qrl:
                    return HashTag.Find.ByQrl(tag.id);
                case DataTag.formats.Guid:
                    return HashTag.Find.ByGUID(tag.id);
                default:
                    break;
                }
                return null;
            }

            /// <summary>
            /// Only Guid tags can name an activity code; a Qrl tag returns null.
            /// </summary>
            internal static ActivityCode TryFindActivityCode (DataTag tag) {
                switch (tag.format) {
                case null:
                    break;
                case DataTag.formats.Guid:
                    return ActivityCode.Find.ByGUID(tag.id);
                default:
                    break;
                }
                return null;
            }

            /// <summary>
            /// As with job contexts, a non-empty cache is authoritative, and a miss there returns
            /// null.
            /// </summary>
            internal static HashTag TryFindHashTag(List<HashTag> cachedDataSource, DataTag tag) {
                if (cachedDataSource == null || cachedDataSource.Count == 0) {
                    return TryFindHashTag(tag);
                }

                switch (tag.format) {
                    case null:
                        break;
                    case DataTag.formats.Qrl:
                        return cachedDataSource.Find(row => row._Qrl == tag.id);
                    case DataTag.formats.Guid:
                        return cachedDataSource.Find(row => row._GUID == tag.id);
                    default:
                        break;
                }
                return null;
            }
        }
#endregion
    }
}
