/*
 * Keeps the local store and the remote service in step. SyncAll runs an upload (SyncUp) and then a
 * download (SyncDown); both hold one shared static lock, check the database schema first, and
 * raise before and after events on separate threads. SyncDown asks Get.GetLatestData for one
 * combined batch, filtered per data type by that type's last-sync date. Each list goes to its
 * processing callback, and any type the server marks incomplete is then paged with the per-type
 * Get methods. SyncUp refreshes server limits at most hourly and pushes pending records through
 * the Insert methods in batches. The shared IsUpdating flag drives Status, and a rolling attempt
 * list in Get limits repeated downloads.
 */
using AppSharedProperties = com.bralavel.mobile.shared.AppSharedProperties;
using DataClasses = com.bralavel.mobile.shared.DataClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using com.bralavel.mobile.shared;
using BralaVel.secure.bralavel.com.v2;

namespace com.mobile.api
{
    /// <summary>
    /// Holds no instance state: the sync lock, the download attempt history in Get and the four
    /// events are all static, so every caller in the process shares them.
    /// </summary>
    internal class ServerSync
    {
        #region Sync Methods

        /// <summary>
        /// Both sync calls
        /// </summary>
        public static void SyncAll(bool includeDeletedItems, bool includeArchivedItems, bool iteratePagedResults, bool spawnNewThreading, TimeSpan connectionTimeout)
        {
            // Without a logged-in account nothing is scheduled. The upload is started before the
            // download inside one unit of work handed to DoWork. SyncUp gets logAllErrors false,
            // so its WebException and SocketException failures are dropped rather than reported.
            if (AccountSettings.IsLoggedIn())
                ExecutionHelpers.DoWork(spawnNewThreading,
                () =>
                {
                    SyncUp(spawnNewThreading, false, connectionTimeout);
                    // Both calls lock the same object. Monitor locks are re-entrant per thread,
                    // and here the two run one after the other, so SyncDown waits only if another
                    // thread holds the lock.
                    SyncDown(includeDeletedItems, includeArchivedItems, iteratePagedResults, spawnNewThreading, connectionTimeout);
                });
        }

        /// <summary>
        /// Shared by SyncUp and SyncDown, so two syncs started on different threads enter their
        /// locked sections one at a time. Work they hand to other threads through DoWork runs
        /// outside the lock.
        /// </summary>
        static object syncLock = new object();
        /// <summary>
        /// The lock object is made with the class, so every sync locks the same one.
        /// </summary>
        static object _syncLock
        {
            // Recreates the object if the field was set to null, so lock() is never given null,
            // which would throw.
            get
            {
                if (syncLock == null)
                    syncLock = new object();
                return syncLock;
            }
            // Swapping the object does not release a thread holding the old one. A sync started
            // after the swap locks the new object and does not wait for the earlier sync.
            set { syncLock = value; }
        }

        
        /// <summary>
        /// Pull from Server
        /// </summary>
        public static void SyncDown(bool allowDeleted, bool allowArchived, bool iteratePagedResults, bool spawnNewThreading, TimeSpan connectionTimeout)
        {
            // Everything below runs while the lock is held, including the download body if
            // SyncInit calls back on this thread.
            lock (_syncLock)
            {
                // Listeners are notified on a separate thread, so their handlers may still be
                // running while the download proceeds.
                BeforeSyncFromRemoteServer(null);
                // The download body runs only after the schema check reports success. If the check
                // reports an exception, the completion event is raised anyway with null arguments.
                SyncInit
                (
                    () =>
                    {
                        try
                        {
                            long serverTicks = AccountSettings.localDateTimeOffsetFromServerUtc.Ticks;
                            Guid authenticationKey = ApplicationPreferences.AuthenticationKey;

                            // Set before the key check, so with an empty key the flag is switched
                            // on and straight back off in finally, and nothing is requested.
                            AppSharedProperties.Sync.SyncProperties.Set.IsUpdating(true);
                            
                            if (authenticationKey != Guid.Empty)
                            {
                                // The user is always requested from a fixed early date, so its
                                // full record comes back each time. Every other type uses its own
                                // stored last-sync marker. AfterSyncedFromRemoteServer doubles as
                                // onSyncDown, so listeners hear once for the first batch and again
                                // after each later page fetched.
                                Get.GetLatestData(authenticationKey, connectionTimeout, allowDeleted, allowArchived, iteratePagedResults,
                                    new DateTime(1753, 1, 1),
                                    DataClasses.ClockEntry.GetLastSyncDown(),
                                    DataClasses.Employee.GetLastSync(),
                                    DataClasses.ActivityCode.GetLastSync(),
                                    DataClasses.HashTag.GetLastSync(),
                                    DataClasses.JobContext.GetLastSyncDown(),
                                    DataClasses.JobInstance.GetLastSyncDown(),
                                    SQLiteDataController.User.UpdateLocal,
                                    DataClasses.ClockEntry.ProcessApiGetResponse,
                                    DataClasses.Employee.ProcessApiGetResponse,
                                    DataClasses.ActivityCode.ProcessApiGetResponse,
                                    DataClasses.HashTag.ProcessApiGetResponse,
                                    DataClasses.JobContext.ProcessApiGetResponse,
                                    DataClasses.JobInstance.ProcessApiGetResponse,
                                    AfterSyncedFromRemoteServer,
                                    onError,
                                    spawnNewThreading);
                            }
                        }
                        catch (System.Net.WebException)
                        { }
                        catch (System.Net.Sockets.SocketException)
                        { }
                        catch (Exception ex)
                        {
                            // WebException and SocketException end the download silently. Any
                            // other exception is sent to the error log.
                            ErrorLogging.SendError(ex);
                        }
                        finally
                        {
                            // Clears the flag even after a failure. With spawnNewThreading set,
                            // paging chains started inside GetLatestData may still be running
                            // after this point.
                            AppSharedProperties.Sync.SyncProperties.Set.IsUpdating(false);
                        }
                    },
                    (ex) => { AfterSyncedFromRemoteServer(null); }
                );
            }
        }

        /// <summary>
        /// Error callback for downloads. It returns without logging for null, for two known message
        /// fragments, for WebException and SocketException, and for an InvalidOperationException
        /// whose inner message reports the network subsystem down. Every other exception goes to
        /// ErrorLogging.
        /// </summary>
        static void onError(Exception ex)
        {
            if (ex == null)
                return;

            if (ex.Message.Contains("Authentication failed. No such registered client.") ||
                ex.Message.Contains("Unexpected end of file has occurred. The following elements are not closed:"))
                return;

            if (ex is System.Net.WebException ||
                ex is System.Net.Sockets.SocketException)
                return;

            // The null-conditional gives null when there is no inner exception, and ?? false turns
            // that into a non-match. Such an InvalidOperationException is therefore logged.
            if (ex is InvalidOperationException && (ex.InnerException?.Message.Contains("Network subsystem is down") ?? false))
                return;

            // If these happen, log it on the server
            ErrorLogging.SendError(ex);
        }

        /// <summary>
        /// Push to Server
        /// Always iterates paged results for the upload.
        /// </summary>
        internal static void SyncUp(bool spawnNewThreading, bool logAllErrors, TimeSpan connectionTimeout)
        {
            // Same lock as SyncDown, so an upload and a download started from different threads do
            // not overlap their locked sections.
            lock (_syncLock)
            {
                // Raised through DoWork(true), so listeners do not hold up the upload.
                BeforeSyncToRemoteServer(null);
                SyncInit
                (
                    () =>
                    {
                        try
                        {
                            // The clock offset recorded by the last GetLatestData, as ticks. It is
                            // passed unchanged to every per-type upload below.
                            long serverTicks = AccountSettings.localDateTimeOffsetFromServerUtc.Ticks;
                            Guid authenticationKey = ApplicationPreferences.AuthenticationKey;

                            // Unlike SyncDown, IsUpdating is raised only once a key exists, though
                            // finally still clears it either way.
                            if (authenticationKey != Guid.Empty)
                            {
                                AppSharedProperties.Sync.SyncProperties.Set.IsUpdating(true);

                                // Limits are refreshed only when last fetched more than 60 minutes
                                // ago. For example, after a query at 09:00 UTC, a sync at 09:30
                                // reuses the stored limits and one at 10:01 fetches them again.
                                if (ApplicationPreferences.Api.LastQueried("ApiDefaultValues") < DateTime.UtcNow.AddMinutes(-60))
                                {
                                    ApiDefaults values = Get.ApiDefaultValues(authenticationKey, connectionTimeout);

                                    // A null reply leaves both the stored limits and the
                                    // last-queried time unchanged, so the next SyncUp tries again.
                                    if (values != null)
                                    {
                                        ApplicationPreferences.Api.MaxInsertLengthPerDataType = values.MaxInsertLengthPerType;
                                        ApplicationPreferences.Api.MaxResultLengthPerType = values.MaxResultLengthPerType;
                                        ApplicationPreferences.Api.MaxInsertsPer24HrsPerDevice = values.MaxInsertsPer24HrsPerDeviceClientId;
                                        ApplicationPreferences.Api.MaxResultsPer24HrsPerDeviceClientId = values.MaxResultsPer24HrsPerDeviceClientId;
                                        // The timestamp is written only after all four limits are
                                        // stored, so a partial refresh is never marked as done.
                                        ApplicationPreferences.Api.SetLastQueried("ApiDefaultValues", DateTime.UtcNow);
                                    }
                                }

                                // The batch ceiling for each upload call. Every type below shares
                                // the same insert limit.
                                int maxItemsPerInsert = ApplicationPreferences.Api.MaxInsertLengthPerDataType;

                                // The upload order is fixed: hashtag entries, job cards, job
                                // instances, clock entries, then errors. Each upload receives the
                                // matching Insert method as its sender, the authentication key,
                                // the batch ceiling and the threading flag. Insert.JobInstances
                                // drops instances whose Jobcard is null before sending.
                                DataClasses.HashTagEntry.SyncHashtagEntriesUp(serverTicks, Insert.HashtagHits, authenticationKey, maxItemsPerInsert, spawnNewThreading, connectionTimeout);
                                DataClasses.JobContext.SyncJobCardsUp(serverTicks, Insert.JobCards, authenticationKey, maxItemsPerInsert, spawnNewThreading, connectionTimeout);
                                DataClasses.JobInstance.SyncJobInstancesUp(serverTicks, Insert.JobInstances, authenticationKey, maxItemsPerInsert, spawnNewThreading, connectionTimeout);
                                DataClasses.ClockEntry.SyncClockEntriesUp(serverTicks, Insert.ClockEntries, authenticationKey, maxItemsPerInsert, spawnNewThreading, connectionTimeout);
                                DataClasses.Error.SyncUp(serverTicks, Insert.Errors, authenticationKey, maxItemsPerInsert, spawnNewThreading, connectionTimeout);
                            }
                        }
                        catch (System.Net.WebException wex)
                        {
                            // Network errors are reported only when the caller asks for all
                            // errors. SyncAll passes false, so they stay silent there.
                            if (logAllErrors)
                                ErrorLogging.SendError(wex);
                        }
                        catch (System.Net.Sockets.SocketException wex)
                        {
                            if (logAllErrors)
                                ErrorLogging.SendError(wex);
                        }
                        catch (Exception ex)
                        {
                            // Any other exception is always reported, whatever logAllErrors says.
                            ErrorLogging.SendError(ex);
                        }
                        finally
                        {
                            AppSharedProperties.Sync.SyncProperties.Set.IsUpdating(false);
                        }
                    },
                    (ex) => { if (logAllErrors) ErrorLogging.SendError(ex); }
                );
                // Raised after SyncInit returns, whether the upload succeeded, threw, or never ran
                // because the schema check failed.
                AfterSyncedToRemoteServer(null);
            }
        }
        /// <summary>
        /// Sets every per-type download marker to one date, so the next SyncDown asks for each of
        /// those types changed since that date. For example, passing a date a week back
        /// re-downloads a week of changes. The user record is not affected, because SyncDown always
        /// requests it from a fixed early date.
        /// </summary>
        internal static void ResetSyncEpoch(DateTime toDateTime)
        {
            DateTime utc = toDateTime;
            DataClasses.ClockEntry.SetLastSyncDown(utc);
            DataClasses.Employee.SetLastSync(utc);
            DataClasses.ActivityCode.SetLastSync(utc);
            DataClasses.HashTag.SetLastSync(utc);
            DataClasses.JobContext.SetLastSyncDown(utc);
            DataClasses.JobInstance.SetLastSyncDown(utc);
        }

        /// <summary>
        /// Shows Syncing while the shared IsUpdating flag is set, and otherwise the last-sync text.
        /// </summary>
        internal static string Status
        {
            get
            {
                if (AppSharedProperties.Sync.SyncProperties.Get.IsUpdating())
                    return "Syncing";
                return LastUpdatedString;
            }
        }
        internal static string LastUpdatedString
        {
            get
            {
                // A last successful sync after the fixed threshold date counts as recorded. One at
                // or before it, such as DateTime's default value, falls through to the key check.
                if (ApplicationPreferences.LastSuccessfullSync > new DateTime(2000, 01, 01))
                    return "Full sync " + ApplicationPreferences.LastSuccessfullSync.alignWithLocalUtc().ToAgeString() + " ago";
                // A recorded sync takes precedence even when the key is empty. Only with no
                // recorded sync does an empty key give Not connected.
                if (ApplicationPreferences.AuthenticationKey == Guid.Empty)
                    return "Not connected";
                return "Not synced";
            }
        }

        #endregion

        #region Global Variables

        /// <summary>
        /// Parsed anew from the fixed string on each read. Every service client in this class is
        /// created with it, and both authentication-key requests also send it as text.
        /// </summary>
        internal static Guid _ApiKey { get { return new Guid("00000000-0000-0000-0000-000000000000"); } }

        #endregion

        #region Api Get Methods

        /// <summary>
        /// Download calls. Each item-list method comes in two forms: a single request returning a
        /// wrapped response, and a paging form. The paging form checks the response, hands it to a
        /// callback, and, when the server marks the set incomplete, schedules itself again from the
        /// newest modified date in that page.
        /// </summary>
        internal static class Get
        {
            #region GetX Methods

            /// <summary>
            /// Start times of recent GetLatestData calls. The guard there reads this list to cap
            /// downloads within a rolling window. Because it is static, every caller shares it.
            /// </summary>
            static List<DateTime> SyncDownAttempts = new List<DateTime>();
            /// <summary>
            /// The window length. The guard reads its Minutes component, which is 15 for this
            /// value.
            /// </summary>
            static TimeSpan SyncDownAttemptsResetPeriod = new TimeSpan(0, 15, 0);
            /// <summary>
            /// A call proceeds while no more than this many recorded attempts fall inside the
            /// window. So up to 16 calls pass within 15 minutes before later ones return early.
            /// </summary>
            static int SyncDownMaxIterationsUntilReset = 15;

            /// <summary>
            /// Makes a web service call to retrieve a device by authentication key that is passed in.
            /// </summary>
            internal static DevicePublicInfo Device(Guid authenticationKey, TimeSpan connectionTimeout)
            {
                // Returns what DoWorkOnTheNetwork yields for the lambda. A null client from
                // WebServiceHelper.New gives null through the ?. operator.
                return ExecutionHelpers.DoWorkOnTheNetwork<DevicePublicInfo>(() =>
                {
                    using (BRALAVELAuthenticatedWebServiceVersion1 apiService = WebServiceHelper.New(ServerSync._ApiKey, authenticationKey, connectionTimeout, false, new DateTime(2000, 01, 01)))
                    {
                        try
                        {
                            return apiService?.GetDevice();
                        }
                        catch (Exception ex)
                        {
                            // An exception about an empty authentication key returns null without
                            // logging. Any other exception is logged, and null is returned as
                            // well.
                            if (ex.Message.Contains("Authentication failed. Authentication key cannot be [Guid.Empty]."))
                                return null;
                            ErrorLogging.SendError(ex);
                        }
                        return null;
                    }
                });
            }

            /// <summary>
            /// Makes a web service call to retrieve an authentication key from the server for a client.
            /// </summary>
            internal static Guid ClientAuthenticationKey(Guid apiKey, string email, string password)
            {
                // Builds the client directly rather than through WebServiceHelper, because the
                // caller has no authentication key yet. The header carries apiKey with Guid.Empty
                // in the key slot, and the email and password travel in the connection context.
                return ExecutionHelpers.DoWorkOnTheNetwork<Guid>(() =>
                {
                    using (BRALAVELAuthenticatedWebServiceVersion1 apiService = new BRALAVELAuthenticatedWebServiceVersion1())
                    {
                        apiService.AuthenticationHeaderValue = AuthenticationHeaderHelper.NewDefault(apiKey, Guid.Empty);
                        ClientConnectionContext context = ClientConnectionContextHelper.NewDefault(email, password);
                        return apiService.GetClientAuthenticationKey(_ApiKey.ToString(), context); // _ApiKey is for authorizing this message.
                    }
                });
            }


            /// <summary>
            /// Makes a web service call to retrieve an authentication key from the server for a device.
            /// </summary>
            internal static Guid ClientAuthenticationKey(Guid apiKey, Guid deviceId, string serverConnectionRequestKey, string deviceOS, string deviceMaker, string deviceModel, string deviceLabel)
            {
                // This device form identifies the client as a TimeTablet by device id, device
                // details and connection request key, instead of by email and password. The header
                // is built the same way as in the credential form.
                return ExecutionHelpers.DoWorkOnTheNetwork<Guid>(() =>
                {
                    using (BRALAVELAuthenticatedWebServiceVersion1 apiService = new BRALAVELAuthenticatedWebServiceVersion1())
                    {
                        apiService.AuthenticationHeaderValue = AuthenticationHeaderHelper.NewDefault(apiKey, Guid.Empty);
                        ClientConnectionContext context = new ClientConnectionContext();
                        context.ClientType = ClientContextTypes.TimeTablet;
                        context.ClientId = deviceId;
                        context.ClientDeviceOS = deviceOS;
                        context.ClientDeviceMaker = deviceMaker;
                        context.ClientDeviceModel = deviceModel;
                        context.ClientDeviceLabel = deviceLabel;
                        context.ClientDeviceConnectionRequestKey = serverConnectionRequestKey;
                        return apiService.GetClientAuthenticationKey(_ApiKey.ToString(), context); // _ApiKey is for authorizing this message.
                    }
                });
            }


            /// <summary>
            /// Makes a web service call to retrieve a user by authentication key that is passed in.
            /// </summary>
            internal static UserPublicInfo User(Guid authenticationKey, TimeSpan connectionTimeout)
            {
                return ExecutionHelpers.DoWorkOnTheNetwork<UserPublicInfo>(() =>
                {
                    // Uses a fixed early since-date, so the whole user record is returned rather
                    // than only recent changes.
                    using (BRALAVELAuthenticatedWebServiceVersion1 apiService = WebServiceHelper.New(ServerSync._ApiKey, authenticationKey, connectionTimeout, false, new DateTime(1753, 1, 1)))
                    {
                        return apiService?.GetUser();
                    }
                });
            }

            /// <summary>
            /// Makes a web service call to retrieve the activity codes for an authenticated user.
            /// </summary>
            internal static ActivityCodesResponse GetActivities(Guid authenticationKey, bool allowDeleted, DateTime modifiedSinceUtc, TimeSpan connectionTimeout)
            {
                return ExecutionHelpers.DoWorkOnTheNetwork<ActivityCodesResponse>(() =>
                {
                    using (BRALAVELAuthenticatedWebServiceVersion1 apiService = WebServiceHelper.New(ServerSync._ApiKey, authenticationKey, connectionTimeout, allowDeleted, modifiedSinceUtc))
                    {
                        // If New returns null, both the list and the header are null. The paging
                        // form below then reports a null header.
                        return new ActivityCodesResponse(apiService?.GetActivities()?.ToList(), apiService?.ResponseHeaderValue);
                    }
                });
            }

            /// <summary>
            /// Fetches one page of activity codes changed since modifiedSinceUtc and passes it,
            /// with onErrorCallback, to processResponseCallback. A null response or header is
            /// reported and ends the chain without onSyncDown. A DidSucceed of false is reported,
            /// but the page is still processed.
            /// </summary>
            public static void GetActivities(Guid authenticationKey, bool allowDeleted, DateTime modifiedSinceUtc, TimeSpan connectionTimeout,
                bool iteratePagedResults, Action<ActivityCodesResponse, Action<Exception>> processResponseCallback,
                Action<EventArgs> onSyncDown, Action<Exception> onErrorCallback, bool spawnNewThreading)
            {
                try
                {
                    ActivityCodesResponse response = GetActivities(authenticationKey, allowDeleted, modifiedSinceUtc, connectionTimeout);

                    if (response == null)
                    {
                        onErrorCallback?.Invoke(new ArgumentNullException("Parameter null response"));
                        return;
                    }

                    if (response.header == null)
                    {
                        onErrorCallback?.Invoke(new ArgumentNullException("Parameter null response.responseHeader"));
                        return;
                    }

                    if (!response.header.DidSucceed)
                        onErrorCallback?.Invoke(new Exception("API Method GetActivities responded with DidSucceed = False. Status message: " + response.header.ResponseMessage.ToString()));

                    processResponseCallback.Invoke(response, onErrorCallback);

                    // When the page is incomplete and paging is on, the next call starts from this
                    // page's MostRecentResultModifiedUtc. For example, a page whose newest item
                    // changed at 10:05 makes the next request ask for items changed since 10:05.
                    // Every argument except the date is passed on unchanged.
                    if (response?.header?.IsCompleteResultSet == false && iteratePagedResults)
                    {
                        ExecutionHelpers.DoWork(spawnNewThreading,
                            () =>
                            {
                                GetActivities(authenticationKey, allowDeleted, response.header.MostRecentResultModifiedUtc,
                                                connectionTimeout, iteratePagedResults, processResponseCallback, onSyncDown, onErrorCallback, spawnNewThreading);
                            }
                        );
                    }

                    // Raised once per page, after the next page has been handed to DoWork.
                    onSyncDown?.Invoke(null);
                }
                catch (System.Net.WebException)
                { }
                catch (System.Net.Sockets.SocketException)
                { }
                catch (System.Exception e)
                {
                    // Non-network exceptions, including any thrown by the processing callback, go
                    // to onErrorCallback. Network exceptions end the chain silently.
                    onErrorCallback?.Invoke(e);
                }
            }

            /// <summary>
            /// Makes a web service call to retrieve a clock entries for an authenticated user.
            /// </summary>
            internal static ClockEntriesResponse GetLatestClockEntries(Guid authenticationKey, bool allowDeleted, DateTime sinceUtc, TimeSpan connectionTimeout)
            {
                // Wraps the list and header of the most recent clock entries modified since
                // sinceUtc. A null client yields a response with a null header.
                return ExecutionHelpers.DoWorkOnTheNetwork<ClockEntriesResponse>(() =>
                {
                    using (BRALAVELAuthenticatedWebServiceVersion1 apiService = WebServiceHelper.New(ServerSync._ApiKey, authenticationKey, connectionTimeout, allowDeleted, sinceUtc))
                    {
                        return new ClockEntriesResponse(apiService?.GetMostRecentClockentries()?.ToList(), apiService?.ResponseHeaderValue);
                    }
                });
            }

            /// <summary>
            /// The same paging chain as GetActivities, but for clock entries, with a null
            /// processResponseCallback skipped. It differs in where onSyncDown is raised.
            /// </summary>
            public static void GetLatestClockEntries(Guid authenticationKey, bool allowDeleted, DateTime modifiedSinceUtc, TimeSpan connectionTimeout, 
                bool iteratePagedResults, Action<ClockEntriesResponse, Action<Exception>> processResponseCallback, 
                Action<EventArgs> onSyncDown, Action<Exception> onErrorCallback, bool spawnNewThreading)
            {
                try
                {
                    ClockEntriesResponse response = GetLatestClockEntries(authenticationKey, allowDeleted, modifiedSinceUtc, connectionTimeout);

                    if (response == null)
                    {
                        onErrorCallback?.Invoke(new ArgumentNullException("Parameter null response"));
                        return;
                    }
                        
                    if (response.header == null)
                    {
                        onErrorCallback?.Invoke((new ArgumentNullException("Parameter null response.responseHeader")));
                        return;
                    }

                    if (!response.header.DidSucceed)
                        onErrorCallback?.Invoke(new Exception("API Method GetLatestClockEntries responded with DidSucceed = False. Status message: " + response.header.ResponseMessage.ToString()));

                    processResponseCallback?.Invoke(response, onErrorCallback);

                    if (response?.header?.IsCompleteResultSet == false && iteratePagedResults)
                    {
                        ExecutionHelpers.DoWork(spawnNewThreading,
                        () =>
                        {
                            GetLatestClockEntries(authenticationKey, allowDeleted, response.header.MostRecentResultModifiedUtc,
                                connectionTimeout, iteratePagedResults, processResponseCallback, onSyncDown, onErrorCallback, spawnNewThreading);
                        });
                    }
                }
                catch (System.Net.WebException)
                { }
                catch (System.Net.Sockets.SocketException)
                { }
                catch (System.Exception e)
                {
                    onErrorCallback?.Invoke(e);
                }

                // This sits after the try, so it also fires when an exception was caught and
                // swallowed. The early returns for a null response or header still skip it.
                onSyncDown?.Invoke(null);
            }

            /// <summary>
            /// Makes a web service call to retrieve a employees for an authenticated user.
            /// </summary>
            internal static EmployeesResponse GetEmployees(Guid authenticationKey, bool allowDeleted, DateTime modifiedSinceUtc, TimeSpan connectionTimeout)
            {
                // Passes allowDeleted and modifiedSinceUtc to WebServiceHelper.New, the only place
                // these filters are given for the request.
                return ExecutionHelpers.DoWorkOnTheNetwork<EmployeesResponse>(() =>
                {
                    using (BRALAVELAuthenticatedWebServiceVersion1 apiService = WebServiceHelper.New(ServerSync._ApiKey, authenticationKey, connectionTimeout, allowDeleted, modifiedSinceUtc))
                    {
                        return new EmployeesResponse(apiService?.GetEmployees()?.ToList(), apiService?.ResponseHeaderValue);
                    }
                });
            }

            /// <summary>
            /// The employee paging chain. It follows the GetActivities checks and order, with
            /// onSyncDown after each page and the next page starting from that page's newest
            /// modified date.
            /// </summary>
            public static void GetEmployees(Guid authenticationKey, bool allowDeleted, DateTime modifiedSinceUtc, TimeSpan connectionTimeout, 
                bool iteratePagedResults, Action<EmployeesResponse, Action<Exception>> processResponseCallback, Action<EventArgs> onSyncDown, 
                Action<Exception> onErrorCallback, bool spawnNewThreading)
            {
                try
                {
                    EmployeesResponse response = GetEmployees(authenticationKey, allowDeleted, modifiedSinceUtc, connectionTimeout);

                    if (response == null)
                    {
                        onErrorCallback?.Invoke(new ArgumentNullException("Parameter null response"));
                        return;
                    }

                    if (response.header == null)
                    {
                        onErrorCallback?.Invoke(new ArgumentNullException("Parameter null response.responseHeader"));
                        return;
                    }

                    if (!response.header.DidSucceed)
                        onErrorCallback?.Invoke(new Exception("API Method GetEmployees responded with DidSucceed = False. Status message: " + response.header.ResponseMessage.ToString()));

                    processResponseCallback.Invoke(response, onErrorCallback);

                    if (response?.header?.IsCompleteResultSet == false && iteratePagedResults)
                    {
                        ExecutionHelpers.DoWork(spawnNewThreading,
                        () =>
                        {
                            GetEmployees(authenticationKey, allowDeleted, response.header.MostRecentResultModifiedUtc,
                                connectionTimeout, iteratePagedResults, processResponseCallback, onSyncDown, onErrorCallback, spawnNewThreading);
                        });
                    }

                    onSyncDown?.Invoke(null);
                }
                catch (System.Net.WebException)
                { }
                catch (System.Net.Sockets.SocketException)
                { }
                catch (System.Exception e)
                {
                    onErrorCallback?.Invoke(e);
                }
            }

            /// <summary>
            /// Makes a web service call to retrieve a hashtags for an authenticated user.
            /// </summary>
            internal static HashTagsResponse GetHashTags(Guid authenticationKey, bool allowDeleted, DateTime modifiedSinceUtc, TimeSpan connectionTimeout)
            {
                // Wraps the hashtag list and header. As with the other fetches, a null client
                // yields a response with a null header, which the paging form reports.
                return ExecutionHelpers.DoWorkOnTheNetwork<HashTagsResponse>(() =>
                {
                    using (BRALAVELAuthenticatedWebServiceVersion1 apiService = WebServiceHelper.New(ServerSync._ApiKey, authenticationKey, connectionTimeout, allowDeleted, modifiedSinceUtc))
                    {
                        return new HashTagsResponse(apiService?.GetHashtags()?.ToList(), apiService?.ResponseHeaderValue);
                    }
                });
            }

            /// <summary>
            /// The hashtag paging chain, following the GetActivities pattern: report a null
            /// response or header, process the page even when DidSucceed is false, and continue
            /// from the newest modified date.
            /// </summary>
            public static void GetHashTags(Guid authenticationKey, bool allowDeleted, DateTime modifiedSinceUtc, TimeSpan connectionTimeout, 
                bool iteratePagedResults, Action<HashTagsResponse, Action<Exception>> processResponseCallback, Action<EventArgs> onSyncDown, 
                Action<Exception> onErrorCallback, bool spawnNewThreading)
            {
                try
                {
                    HashTagsResponse response = GetHashTags(authenticationKey, allowDeleted, modifiedSinceUtc, connectionTimeout);

                    if (response == null)
                    {
                        onErrorCallback?.Invoke(new ArgumentNullException("Parameter null response"));
                        return;
                    }

                    if (response.header == null)
                    {
                        onErrorCallback?.Invoke(new ArgumentNullException("Parameter null response.responseHeader"));
                        return;
                    }

                    if (!response.header.DidSucceed)
                        onErrorCallback?.Invoke(new Exception("API Method GetHashTags responded with DidSucceed = False. Status message: " + response.header.ResponseMessage.ToString()));

                    processResponseCallback.Invoke(response, onErrorCallback);

                    if (response?.header?.IsCompleteResultSet == false && iteratePagedResults)
                    {
                        ExecutionHelpers.DoWork(spawnNewThreading,
                        () =>
                        {
                            GetHashTags(authenticationKey, allowDeleted, response.header.MostRecentResultModifiedUtc,
                                connectionTimeout, iteratePagedResults, processResponseCallback, onSyncDown, onErrorCallback, spawnNewThreading);
                        });
                    }

                    onSyncDown?.Invoke(null);
                }
                catch (System.Net.WebException)
                { }
                catch (System.Net.Sockets.SocketException)
                { }
                catch (Exception e)
                {
                    onErrorCallback(e);
                }
            }

            /// <summary>
            /// Makes a web service call to retrieve a jobcards for an authenticated user.
            /// </summary>
            internal static JobCardsResponse GetJobCards(Guid authenticationKey, bool allowDeleted, DateTime modifiedSinceUtc, TimeSpan connectionTimeout)
            {
                // Wraps the job card list and header, with the since-date and deleted flag given
                // to the client factory.
                return ExecutionHelpers.DoWorkOnTheNetwork<JobCardsResponse>(() =>
                {
                    using (BRALAVELAuthenticatedWebServiceVersion1 apiService = WebServiceHelper.New(ServerSync._ApiKey, authenticationKey, connectionTimeout, allowDeleted, modifiedSinceUtc))
                    {
                        return new JobCardsResponse(apiService?.GetJobcards()?.ToList(), apiService?.ResponseHeaderValue);
                    }
                });
            }

            /// <summary>
            /// The job card paging chain, following the GetActivities pattern. Network exceptions
            /// end it silently, and other exceptions go to onErrorCallback.
            /// </summary>
            public static void GetJobCards(Guid authenticationKey, bool allowDeleted, DateTime modifiedSinceUtc, TimeSpan connectionTimeout, 
                bool iteratePagedResults, Action<JobCardsResponse, Action<Exception>> processResponseCallback, Action<EventArgs> onSyncDown, 
                Action<Exception> onErrorCallback, bool spawnNewThreading)
            {
                try
                {
                    JobCardsResponse response = GetJobCards(authenticationKey, allowDeleted, modifiedSinceUtc, connectionTimeout);

                    if (response == null)
                    {
                        onErrorCallback?.Invoke(new ArgumentNullException("Parameter null response"));
                        return;
                    }

                    if (response.header == null)
                    {
                        onErrorCallback?.Invoke(new ArgumentNullException("Parameter null response.responseHeader"));
                        return;
                    }

                    if (!response.header.DidSucceed)
                        onErrorCallback?.Invoke(new Exception("API Method GetJobCards responded with DidSucceed = False. Status message: " + response.header.ResponseMessage.ToString()));

                    processResponseCallback.Invoke(response, onErrorCallback);

                    if (response?.header?.IsCompleteResultSet == false && iteratePagedResults)
                    {
                        ExecutionHelpers.DoWork(spawnNewThreading,
                        () =>
                        {
                            GetJobCards(authenticationKey, allowDeleted, response.header.MostRecentResultModifiedUtc,
                                connectionTimeout, iteratePagedResults, processResponseCallback, onSyncDown, onErrorCallback, spawnNewThreading);
                        });
                    }

                    onSyncDown?.Invoke(null);
                }
                catch (System.Net.WebException)
                { }
                catch (System.Net.Sockets.SocketException)
                { }
                catch (Exception e)
                {
                    onErrorCallback(e);
                }
            }

            /// <summary>
            /// Makes a web service call to retrieve a jobinstances for an authenticated user.
            /// </summary>
            internal static JobInstancesResponse GetJobInstances(Guid authenticationKey, bool allowDeleted, DateTime modifiedSinceUtc, TimeSpan connectionTimeout)
            {
                // Wraps the job instance list and header. The archived flag is not passed on this
                // single-type request, only in GetLatestData's combined filter.
                return ExecutionHelpers.DoWorkOnTheNetwork<JobInstancesResponse>(() =>
                {
                    using (BRALAVELAuthenticatedWebServiceVersion1 apiService = WebServiceHelper.New(ServerSync._ApiKey, authenticationKey, connectionTimeout, allowDeleted, modifiedSinceUtc))
                    {
                        return new JobInstancesResponse(apiService?.GetJobinstances()?.ToList(), apiService?.ResponseHeaderValue);
                    }
                });
            }

            /// <summary>
            /// The job instance paging chain, following the GetActivities pattern. A null
            /// processResponseCallback is skipped here.
            /// </summary>
            public static void GetJobInstances(Guid authenticationKey, bool allowDeleted, DateTime modifiedSinceUtc, TimeSpan connectionTimeout, 
                bool iteratePagedResults, Action<JobInstancesResponse, Action<Exception>> processResponseCallback, Action<EventArgs> onSyncDown, 
                Action<Exception> onErrorCallback, bool spawnNewThreading)
            {
                try
                {
                    JobInstancesResponse response = GetJobInstances(authenticationKey, allowDeleted, modifiedSinceUtc, connectionTimeout);

                    if (response == null)
                    {
                        onErrorCallback?.Invoke(new ArgumentNullException("Parameter null response"));
                        return;
                    }

                    if (response.header == null)
                    {
                        onErrorCallback?.Invoke(new ArgumentNullException("Parameter null response.responseHeader"));
                        return;
                    }

                    if (!response.header.DidSucceed)
                        onErrorCallback?.Invoke(new Exception("API Method GetJobInstances responded with DidSucceed = False. Status message: " + response.header.ResponseMessage.ToString()));

                    processResponseCallback?.Invoke(response, onErrorCallback);

                    if (response?.header?.IsCompleteResultSet == false && iteratePagedResults)
                    {
                        ExecutionHelpers.DoWork(spawnNewThreading,
                        () =>
                        {
                            GetJobInstances(authenticationKey, allowDeleted, response.header.MostRecentResultModifiedUtc,
                                connectionTimeout, iteratePagedResults, processResponseCallback, onSyncDown, onErrorCallback, spawnNewThreading);
                        });
                    }

                    onSyncDown?.Invoke(null);
                }
                catch (System.Net.WebException)
                { }
                catch (System.Net.Sockets.SocketException)
                { }
                catch (System.Exception e)
                {
                    onErrorCallback?.Invoke(e);
                }
            }

            /// <summary>
            /// Makes a web service call to retrieve a last updated sync times for all the api calls for an authenticated user.
            /// </summary>
            internal static BralaVel.secure.bralavel.com.v2.ApiDefaults ApiDefaultValues(Guid authenticationKey, TimeSpan connectionTimeout)
            {
                // Fetches the server limits that SyncUp stores. The client is created without
                // since-date or deleted arguments.
                return ExecutionHelpers.DoWorkOnTheNetwork<BralaVel.secure.bralavel.com.v2.ApiDefaults>(() =>
                {
                    using (BRALAVELAuthenticatedWebServiceVersion1 apiService = WebServiceHelper.New(ServerSync._ApiKey, authenticationKey, connectionTimeout))
                    {
                        return apiService?.GetApiDefaults();
                    }
                });
            }

            /// <summary>
            /// Makes a web service call to retrieve a latest user entities unsing the filters that are passed it.
            /// </summary>
            internal static PublicInfoGroup LatestData(Guid authenticationKey, List<PublicInfoFilter> filters, TimeSpan connectionTimeout)
            {
                // Null filters are logged and give null without any network call.
                if (filters == null)
                {
                    ErrorLogging.SendError(new Exception("Parameter [filters] was null in Get.LatestData."));
                    return null;
                }

                return ExecutionHelpers.DoWorkOnTheNetwork<PublicInfoGroup>(() =>
                {
                    using (BRALAVELAuthenticatedWebServiceVersion1 apiService = WebServiceHelper.New(ServerSync._ApiKey, authenticationKey, connectionTimeout, true, new DateTime(2000, 01, 01)))
                    {
                        // A null client gives null, which GetLatestData treats as nothing to do.
                        if (apiService == null)
                            return null;
                        return apiService?.GetLatestData(filters.ToArray());
                    }
                });
            }

            /// <summary>
            /// The load screen's download: the user, and each kind whose callback is given, since the
            /// dates passed (clock entries since their last download), on the calling thread.
            /// The time-sheet ranges (clocks, leave, breaks) have no filter in this download.
            /// </summary>
            public static void GetLatestData(Guid authenticationKey, TimeSpan timeout, bool clocks, bool leave, bool employees,
                DateTime clocksStartDateTimeUtc, DateTime clocksFinishDateTimeUtc, DateTime employeesSinceUtc,
                DateTime leaveStartDateTimeUtc, DateTime leaveFinishDateTimeUtc, DateTime jobcardsSinceUtc, DateTime jobinstancesSinceUtc,
                Action<UserPublicInfo, Action<Exception>> syncCrmAuthentication,
                Action<ClockEntriesResponse, Action<Exception>> syncClocks,
                Action<EmployeesResponse, Action<Exception>> syncEmployees,
                Action<object, Action<Exception>> syncBreaks, Action<object, Action<Exception>> syncLeave,
                Action<JobCardsResponse, Action<Exception>> syncJobcards,
                Action<JobInstancesResponse, Action<Exception>> syncJobinstances,
                Action<EventArgs> completionSyncDelegate, object bgwOrigin, bool reportProgress)
            {
                // Maps onto the full overload: deleted and archived items are excluded, paging is
                // on, errors go to onError, and spawnNewThreading is false. The user is requested
                // from a fixed early date and clock entries from their last download marker. The
                // activity and hashtag callbacks are null, so no filters are sent for them. The
                // employee callback is passed only when employees is true.
                GetLatestData(authenticationKey, timeout, false, false, true, new DateTime(1753, 1, 1), DataClasses.ClockEntry.GetLastSyncDown(),
                    employeesSinceUtc, DateTime.MaxValue, DateTime.MaxValue, jobcardsSinceUtc, jobinstancesSinceUtc,
                    syncCrmAuthentication, syncClocks, employees ? syncEmployees : null, null, null, syncJobcards, syncJobinstances,
                    completionSyncDelegate, onError, false);
            }

            /// <summary>
            /// Sends one combined request, with a filter for each type whose callback is given and
            /// always one for the user. It records the clock offset and feeds each list to its
            /// callback. Then, for each type the server marked incomplete, it starts a paging chain
            /// from that type's stored marker.
            /// </summary>
            public static void GetLatestData(Guid authenticationKey, TimeSpan connectionTimeout, bool allowDeleted, bool allowArchived,
                bool iteratePagedResults, DateTime userModifiedSinceUtc, DateTime clockentriesModifiedSinceUtc, DateTime employeesModifiedSinceUtc,
                DateTime activitycodesModifiedSinceUtc, DateTime hashtagsModifiedSinceUtc, DateTime jobcardsModifiedSinceUtc,
                DateTime jobinstancesModifiedSinceUtc,
                Action<UserPublicInfo, Action<Exception>> processUserResponseCallback,
                Action<ClockEntriesResponse, Action<Exception>> processClockEntriesResponseCallback,
                Action<EmployeesResponse, Action<Exception>> processEmployeesResponseCallback,
                Action<ActivityCodesResponse, Action<Exception>> processActivityCodesResponseCallback,
                Action<HashTagsResponse, Action<Exception>> processHashTagsResponseCallback,
                Action<JobCardsResponse, Action<Exception>> processJobCardsResponseCallback,
                Action<JobInstancesResponse, Action<Exception>> processJobInstancesResponseCallback,
                Action<EventArgs> onSyncDown, Action<Exception> onErrorCallback, bool spawnNewThreading)
            {
                PublicInfoGroup latestData = null;
                try
                {
                    /*
                     * Need to prevent runway 
                     *  SyncAll
                     *   SyncUp (fails)
                     *   Sync Down (webservice error)
                     *   SyncUp (webservice error)
                     *   etc... (infinite loop)
                     *   
                     * Most likely from a failing webservice which won't update its modified date, therefore updates then reset and frist again.
                     * */
                    if (SyncDownAttempts.Where(x => x > DateTime.UtcNow.AddMinutes(-SyncDownAttemptsResetPeriod.Minutes)).Count() > SyncDownMaxIterationsUntilReset)
                        return;
                    // The guard just above counts attempts in the last 15 minutes and returns when
                    // more than 15 are found. For example, after 15 recent attempts a 16th still
                    // passes and is recorded, and a 17th returns. That early return still runs
                    // finally, which clears IsUpdating.
                    SyncDownAttempts.Add(DateTime.UtcNow);
                    // Trims timestamps older than the window, so the list holds only attempts made
                    // within it.
                    SyncDownAttempts.RemoveAll(x => x < DateTime.UtcNow.AddMinutes(-SyncDownAttemptsResetPeriod.Minutes));

                    List<PublicInfoFilter> filters = new List<PublicInfoFilter>();

                    // The user filter is always present. The others are added only when their
                    // callback is non-null, so passing null for a type removes it from the
                    // request. Only job instances carry allowArchived.
                    filters.Add(new PublicInfoFilter { AllowDeleted = allowDeleted, RequestType = PublicInfoTypes.USER, SinceUtc = userModifiedSinceUtc });
                    if (processEmployeesResponseCallback != null)       filters.Add(new PublicInfoFilter { AllowDeleted = allowDeleted, RequestType = PublicInfoTypes.EMPLOYEE, SinceUtc = employeesModifiedSinceUtc });
                    if (processHashTagsResponseCallback != null)        filters.Add(new PublicInfoFilter { AllowDeleted = allowDeleted, RequestType = PublicInfoTypes.HASHTAG, SinceUtc = hashtagsModifiedSinceUtc });
                    if (processActivityCodesResponseCallback != null)   filters.Add(new PublicInfoFilter { AllowDeleted = allowDeleted, RequestType = PublicInfoTypes.ACTIVITY, SinceUtc = activitycodesModifiedSinceUtc });
                    if (processJobCardsResponseCallback != null)        filters.Add(new PublicInfoFilter { AllowDeleted = allowDeleted, RequestType = PublicInfoTypes.JOBCARD, SinceUtc = jobcardsModifiedSinceUtc });
                    if (processJobInstancesResponseCallback != null)    filters.Add(new PublicInfoFilter { AllowDeleted = allowDeleted, AllowArchived = allowArchived, RequestType = PublicInfoTypes.JOBINSTANCE, SinceUtc = jobinstancesModifiedSinceUtc });
                    if (processClockEntriesResponseCallback != null)    filters.Add(new PublicInfoFilter { AllowDeleted = allowDeleted, RequestType = PublicInfoTypes.CLOCKENTRY, SinceUtc = clockentriesModifiedSinceUtc });
               
                    // A null result, from a null client, null filters or a null reply, ends the
                    // download with no callbacks and no onSyncDown.
                    latestData = Get.LatestData(authenticationKey, filters, connectionTimeout);
                    if (latestData == null) return;
                    
                    // No fancy caclulations here.  We just need to know the local epoch relitave to the server epoch
                    DateTime localtime = DateTime.UtcNow;
                    // The offset is server time minus local time. For example, a server time of
                    // 10:00:05 against a local time of 10:00:00 stores plus 5 seconds. Without a
                    // user header, servertime is simply read just after localtime, giving an
                    // offset near zero.
                    DateTime servertime = DateTime.UtcNow;
                    if (latestData?.UserResponseHeader != null)
                        servertime = latestData.UserResponseHeader.ServerUtc;

                    AccountSettings.localDateTimeOffsetFromServerUtc = new TimeSpan(servertime.Ticks - localtime.Ticks);

                    // Suppose the stored account cannot yet see all active persons, the server now
                    // says it can, and job instances are requested. Then their header is marked
                    // incomplete with an old date, so the paging step below fetches job instances
                    // again. The job instance callback also receives this altered header.
                    if (!AccountSettings.CanSeeAllActivePersons)
                    {
                        if (latestData?.User.AppPrefs.CanSeeAllActivePersons == true && processJobInstancesResponseCallback != null)
                        {
                            latestData.JobinstancesResponseHeader.IsCompleteResultSet = false;
                            latestData.JobinstancesResponseHeader.MostRecentResultModifiedUtc = new DateTime(2000, 01, 01);
                        }
                    }

                    // Callbacks run on this thread in this order: employees, clock entries,
                    // activity codes, hashtags, job cards, job instances, then the user. A null
                    // list in the result throws on ToList and goes to the general catch, skipping
                    // the remaining callbacks and all paging.
                    processEmployeesResponseCallback?.Invoke(new EmployeesResponse(latestData.Employees.ToList(), latestData.EmployeesResponseHeader), onErrorCallback);
                    processClockEntriesResponseCallback?.Invoke(new ClockEntriesResponse(latestData.Clockentries.ToList(), latestData.ClockentriesesponseHeader), onErrorCallback);
                    processActivityCodesResponseCallback?.Invoke(new ActivityCodesResponse(latestData.Activities.ToList(), latestData.ActivitiesResponseHeader), onErrorCallback);
                    processHashTagsResponseCallback?.Invoke(new HashTagsResponse(latestData.Hashtags.ToList(), latestData.HashtagsResponseHeader), onErrorCallback);
                    processJobCardsResponseCallback?.Invoke(new JobCardsResponse(latestData.Jobcards.ToList(), latestData.JobcardsResponseHeader), onErrorCallback);
                    processJobInstancesResponseCallback?.Invoke(new JobInstancesResponse(latestData.Jobinstances.ToList(), latestData.JobinstancesResponseHeader), onErrorCallback);

                    if (processUserResponseCallback != null)
                        processUserResponseCallback.Invoke(latestData.User, onErrorCallback);

                    // Signals the first batch before any paging is scheduled.
                    onSyncDown?.Invoke(null);

                    // Now start the iterations.  They will short circuit if a first-time load fetches all the data members.
                    // Notice the logic gating the IsCompleteResultSet needs to come from the server results.
                    ExecutionHelpers.DoWork(spawnNewThreading, () =>
                    {
                        // Paging starts from the type's stored marker, read when this block runs,
                        // not from the header's date. Each type gets its own DoWork block and its
                        // own chain, and types whose header says complete do nothing.
                        if (latestData?.ClockentriesesponseHeader?.IsCompleteResultSet == false && iteratePagedResults)
                            Get.GetLatestClockEntries( authenticationKey, allowDeleted, DataClasses.ClockEntry.GetLastSyncDown(),
                                connectionTimeout, iteratePagedResults, processClockEntriesResponseCallback, onSyncDown, onErrorCallback, spawnNewThreading);
                    });
                    ExecutionHelpers.DoWork(spawnNewThreading, () =>
                    {
                        if (latestData?.EmployeesResponseHeader?.IsCompleteResultSet == false && iteratePagedResults)
                            Get.GetEmployees(authenticationKey, allowDeleted, DataClasses.Employee.GetLastSync(),
                                connectionTimeout, iteratePagedResults, processEmployeesResponseCallback, onSyncDown, onErrorCallback, spawnNewThreading);
                    });
                    ExecutionHelpers.DoWork(spawnNewThreading, () =>
                    {
                        if (latestData?.JobinstancesResponseHeader?.IsCompleteResultSet == false && iteratePagedResults)
                            Get.GetJobInstances(authenticationKey, allowDeleted, DataClasses.JobInstance.GetLastSyncDown(),
                                connectionTimeout, iteratePagedResults, processJobInstancesResponseCallback, onSyncDown, onErrorCallback, spawnNewThreading);
                    });
                    ExecutionHelpers.DoWork(spawnNewThreading, () =>
                    {
                        if (latestData?.JobcardsResponseHeader?.IsCompleteResultSet == false && iteratePagedResults)
                            Get.GetJobCards(authenticationKey, allowDeleted, DataClasses.JobContext.GetLastSyncDown(),
                                connectionTimeout, iteratePagedResults, processJobCardsResponseCallback, onSyncDown, onErrorCallback, spawnNewThreading);
                    });
                    ExecutionHelpers.DoWork(spawnNewThreading, () =>
                    {
                        if (latestData?.HashtagsResponseHeader?.IsCompleteResultSet == false && iteratePagedResults)
                            Get.GetHashTags(authenticationKey, allowDeleted, DataClasses.HashTag.GetLastSync(),
                                connectionTimeout, iteratePagedResults, processHashTagsResponseCallback, onSyncDown, onErrorCallback, spawnNewThreading);
                    });
                    ExecutionHelpers.DoWork(spawnNewThreading, () =>
                    {
                        if (latestData?.ActivitiesResponseHeader?.IsCompleteResultSet == false && iteratePagedResults)
                            Get.GetActivities(authenticationKey, allowDeleted, DataClasses.ActivityCode.GetLastSync(),
                                connectionTimeout, iteratePagedResults, processActivityCodesResponseCallback, onSyncDown, onErrorCallback, spawnNewThreading);
                    });
                    
                }
                catch (System.Net.WebException)
                { }
                catch (System.Net.Sockets.SocketException)
                { }
                catch (System.Exception e)
                {
                    // Two message texts, for a disconnected socket and a downed network, are also
                    // dropped. All other exceptions go to onErrorCallback.
                    if (e.Message != "The socket is not connected" && e.Message != "Network subsystem is down")
                        onErrorCallback?.Invoke(e);
                }
                finally
                {
                    // Clears IsUpdating on every exit, including the attempt-limit return and a
                    // null result, even while paging chains started here may still be running.
                    AppSharedProperties.Sync.SyncProperties.Set.IsUpdating(false);
                }
            }

            #endregion
        }

        #endregion

        #region API Insert Methods

        /// <summary>
        /// Upload calls. Each list method creates one client with updateIfAlreadyExists, sends the
        /// whole array in one call, and returns the DidSucceed of the server's insert response
        /// header. A null client gives false.
        /// </summary>
        internal class Insert
        {
            /// <summary>
            /// An empty key returns false before any network work.
            /// </summary>
            internal static bool DeviceBroadcastMessage(Guid authenticationKey, DataClasses.DeviceAction item, bool updateIfAlreadyExists, TimeSpan connectionTimeout)
            {
                if (authenticationKey == Guid.Empty)
                    return false;

                return ExecutionHelpers.DoWorkOnTheNetwork<bool>(() =>
                {
                    using (BRALAVELAuthenticatedWebServiceVersion1 apiService = WebServiceHelper.New(ServerSync._ApiKey, authenticationKey, connectionTimeout, updateIfAlreadyExists))
                    {
                        if (apiService == null)
                            return false;

                        List<DeviceBroadcastMessagePublicInfo> items = new List<DeviceBroadcastMessagePublicInfo>();
                        // The list always holds one converted item. If the conversion returns
                        // null, that entry is removed, leaving an empty array to send.
                        items.Add(item.ToPublicInfo());

                        if (items != null && items.Count > 0)
                        {
                            items.RemoveAll(x => x == null);

                            apiService.BroadcastDeviceMessages(items.ToArray());

                            // The result comes from the server's insert header, not from the local
                            // list.
                            return apiService.ResponseHeaderForInsertsValue.DidSucceed;
                        }

                        return true;
                    }
                });
            }

            /// <summary>
            /// Converts the single entry and sends it through HashtagHits. Network exceptions give
            /// false silently, and other exceptions are logged and give false.
            /// </summary>
            internal static bool HashtagHit(Guid authenticationKey, DataClasses.HashTagEntry item, bool updateIfAlreadyExists, TimeSpan connectionTimeout)
            {
                try
                {
                    List<DataClasses.HashTagEntry> items = new List<DataClasses.HashTagEntry>();
                    items.Add(item);

                    return HashtagHits(authenticationKey, items.Select(x => x.ToPublicInfo()).ToList(), updateIfAlreadyExists, connectionTimeout);
                }
                catch (System.Net.WebException)
                { }
                catch (System.Net.Sockets.SocketException)
                { }
                catch (Exception e)
                {
                    ErrorLogging.SendError(e);
                }
                return false;
            }

            /// <summary>
            /// Sends the whole list as one array. SyncUp hands this method to SyncHashtagEntriesUp
            /// as its sender.
            /// </summary>
            internal static bool HashtagHits(Guid authenticationKey, List<HashtagHitPublicInfo> items, bool updateIfAlreadyExists, TimeSpan connectionTimeout)
            {
                return ExecutionHelpers.DoWorkOnTheNetwork<bool>(() =>
                {
                    using (BRALAVELAuthenticatedWebServiceVersion1 apiService = WebServiceHelper.New(ServerSync._ApiKey, authenticationKey, connectionTimeout, updateIfAlreadyExists))
                    {
                        if (apiService == null)
                            return false;

                        apiService.InsertHashtagHits(items.ToArray());
                        return apiService.ResponseHeaderForInsertsValue.DidSucceed;
                    }
                });
            }

            /// <summary>
            /// The batch form that SyncUp hands to SyncJobCardsUp. JobCard below sends a
            /// one-element array through the same service call.
            /// </summary>
            internal static bool JobCards(Guid authenticationKey, List<JobcardPublicInfo> items, bool updateIfAlreadyExists, TimeSpan connectionTimeout)
            {
                return ExecutionHelpers.DoWorkOnTheNetwork<bool>(() =>
                {
                    using (BRALAVELAuthenticatedWebServiceVersion1 apiService = WebServiceHelper.New(ServerSync._ApiKey, authenticationKey, connectionTimeout, updateIfAlreadyExists))
                    {
                        if (apiService == null)
                            return false;

                        apiService.InsertJobcards(items.ToArray());
                        return apiService.ResponseHeaderForInsertsValue.DidSucceed;
                    }
                });
            }

            internal static bool JobCard(Guid authenticationKey, JobcardPublicInfo item, bool updateIfAlreadyExists, TimeSpan connectionTimeout)
            {
                return ExecutionHelpers.DoWorkOnTheNetwork<bool>(() =>
                {
                    using (BRALAVELAuthenticatedWebServiceVersion1 apiService = WebServiceHelper.New(ServerSync._ApiKey, authenticationKey, connectionTimeout, updateIfAlreadyExists))
                    {
                        if (apiService == null)
                            return false;

                        apiService.InsertJobcards(new List<JobcardPublicInfo>() { item }.ToArray());
                        return apiService.ResponseHeaderForInsertsValue.DidSucceed;
                    }
                });
            }

            /// <summary>
            /// Makes a web service call to insert many jobinstances.
            /// </summary>
            /// <param name="connectionTimeout">
            /// The amount of time the caller would be willing to wait synchronously for the api call to return before timing-out.
            /// </param>
            internal static bool JobInstances(Guid authenticationKey, List<JobinstancePublicInfo> items, bool updateIfAlreadyExists, TimeSpan connectionTimeout)
            {
                // Instances with a null Jobcard are dropped before sending. If all are dropped, an
                // empty array is sent and the server's DidSucceed is still returned.
                return ExecutionHelpers.DoWorkOnTheNetwork<bool>(() =>
                {
                    using (BRALAVELAuthenticatedWebServiceVersion1 apiService = WebServiceHelper.New(ServerSync._ApiKey, authenticationKey, connectionTimeout, updateIfAlreadyExists))
                    {
                        if (apiService == null)
                            return false;

                        apiService.InsertJobinstances(items.Where(x => x.Jobcard != null).ToArray());
                        return apiService.ResponseHeaderForInsertsValue.DidSucceed;
                    }
                });
            }

            /// <summary>
            /// Sends one instance as given, without the Jobcard filter of the batch form.
            /// </summary>
            internal static bool JobInstance(Guid authenticationKey, JobinstancePublicInfo item, bool updateIfAlreadyExists, TimeSpan connectionTimeout)
            {
                return ExecutionHelpers.DoWorkOnTheNetwork<bool>(() =>
                {
                    using (BRALAVELAuthenticatedWebServiceVersion1 apiService = WebServiceHelper.New(ServerSync._ApiKey, authenticationKey, connectionTimeout, updateIfAlreadyExists))
                    {
                        if (apiService == null)
                            return false;

                        apiService.InsertJobinstances(new List<JobinstancePublicInfo>() { item }.ToArray());
                        return apiService.ResponseHeaderForInsertsValue.DidSucceed;
                    }
                });
            }

            /// <summary>
            /// Makes a web service call to insert many clock entries.
            /// </summary>
            /// <param name="connectionTimeout">
            /// The amount of time the caller would be willing to wait synchronously for the api call to return before timing-out.
            /// </param>
            internal static bool ClockEntry(Guid authenticationKey, DataClasses.ClockEntry item, bool updateIfAlreadyExists, TimeSpan connectionTimeout)
            {
                // Converts and sends one entry through ClockEntries, then updates the local row
                // only when the server reports success.
                try
                {
                    List<DataClasses.ClockEntry> items = new List<DataClasses.ClockEntry>();
                    items.Add(item);

                    var sent = ClockEntries(authenticationKey, items.Select(x => x.ToPublicInfo()).ToList(), updateIfAlreadyExists, connectionTimeout);

                    if (sent)
                    {
                        // An entry still waiting for a better location keeps its unsynced state
                        // even though it was sent, while its modified time is still updated.
                        if (!item.IsWaitingForBetterLocation())
                            item._IsSynced = "True";

                        // Stores the current UTC ticks and then writes the row back through the
                        // shared database connection.
                        item._ModifiedUtc = DateTime.UtcNow.Ticks;
                        DatabaseHelper.connection.Update(item);
                    }

                    return sent;
                }
                catch (System.Net.WebException)
                { }
                catch (System.Net.Sockets.SocketException)
                { }
                catch (Exception ex)
                {
                    ErrorLogging.SendError(ex);
                }
                return false;
            }

            /// <summary>
            /// The batch sender that SyncUp hands to SyncClockEntriesUp. The list is sent as one
            /// array in one call.
            /// </summary>
            internal static bool ClockEntries(Guid authenticationKey, List<ClockentryPublicInfo> items, bool updateIfAlreadyExists, TimeSpan connectionTimeout)
            {
                return ExecutionHelpers.DoWorkOnTheNetwork<bool>(() =>
                {
                    using (BRALAVELAuthenticatedWebServiceVersion1 apiService = WebServiceHelper.New(ServerSync._ApiKey, authenticationKey, connectionTimeout, updateIfAlreadyExists))
                    {
                        if (apiService == null)
                            return false;

                        apiService.InsertClockEntries(items.ToArray());
                        return apiService.ResponseHeaderForInsertsValue.DidSucceed;
                    }
                });
            }

            /// <summary>
            /// Makes a web service call to insert many errors.
            /// </summary>
            /// <param name="connectionTimeout">
            /// The amount of time the caller would be willing to wait synchronously for the api call to return before timing-out.
            /// </param>
            internal static bool Errors(Guid authenticationKey, List<DataClasses.Error> items, TimeSpan connectionTimeout)
            {
                // With no key, the method reports success without sending or deleting anything.
                if (authenticationKey == Guid.Empty)
                    return true;

                // Loops over a copy of the list, and each error is sent in its own network call.
                foreach (DataClasses.Error err in items.ToList())
                {
                    // Errors with this exact message are neither sent nor deleted, so they stay in
                    // the local store.
                    if (err._Message == "The request timed out")
                        continue;

                    // A null stack trace is replaced with an empty string before sending.
                    if (err._StackTrace == null)
                        err._StackTrace = "";

                    ExecutionHelpers.DoWorkOnTheNetwork(() =>
                    {
                        using (BRALAVELAuthenticatedWebServiceVersion1 apiService = WebServiceHelper.New(ServerSync._ApiKey, authenticationKey, connectionTimeout, true))
                        {
                            // Each error is sent as coming from the mobile device, together with
                            // its tags and property tags.
                            ExceptionLocation exLocation = ExceptionLocation.MobileDevice;
                            Prop[] propTags = err.PropertyTags.ToArray();
                            apiService.LogError(err._StackTrace, err._Message, exLocation, err.Tags.ToArray(), propTags);
                            // Deletion follows LogError, so an error is removed only when that
                            // call returned without throwing.
                            err.Delete();
                        }
                    });
                }

                // Returns true however many sends succeeded.
                return true;
            }
        }

        #endregion

        #region Other Class Definitions

        /// <summary>
        /// Constructing the object performs the ping, and the instance keeps no state.
        /// </summary>
        internal class Ping
        {
            internal Ping(Guid authenticationKey, TimeSpan connectionTimeout)
            {
                ExecutionHelpers.DoWorkOnTheNetwork(() =>
                {
                    using (BRALAVELAuthenticatedWebServiceVersion1 apiService = WebServiceHelper.New(ServerSync._ApiKey, authenticationKey, connectionTimeout))
                    {
                        apiService.Ping();
                    }
                });
            }
        }

        #endregion

        #region Events

        public static event EventHandler OnSyncFromRemoteServer;
        /// <summary>
        /// Handlers get a null sender and run on a new thread, so the sync does not wait for them
        /// and they can overlap with it.
        /// </summary>
        protected static void BeforeSyncFromRemoteServer(EventArgs e)
        {
            new Thread(() =>
            {
                OnSyncFromRemoteServer?.Invoke(null, e);
            }).Start();
        }

        public static event EventHandler OnSyncToRemoteServer;
        protected static void BeforeSyncToRemoteServer(EventArgs e)
        {
            // Uses DoWork(true) rather than a raw Thread like the other three raisers, with a null
            // sender as well.
            ExecutionHelpers.DoWork(true, () =>
            {
                OnSyncToRemoteServer?.Invoke(null, e);
            });
        }

        public static event EventHandler OnSyncedToRemoteServer;
        /// <summary>
        /// Raised at the end of SyncUp on a new thread, after the upload body has returned or
        /// failed.
        /// </summary>
        protected static void AfterSyncedToRemoteServer(EventArgs e)
        {
            new Thread(() =>
            {
                OnSyncedToRemoteServer?.Invoke(null, e);
            }).Start();
        }

        public static event EventHandler OnSyncedFromRemoteServer;
        /// <summary>
        /// Raised on a new thread after each downloaded batch or page, and also when the download's
        /// schema check fails.
        /// </summary>
        protected static void AfterSyncedFromRemoteServer(EventArgs e)
        {
            new Thread(() =>
            {
                OnSyncedFromRemoteServer?.Invoke(null, e);
            }).Start();
        }
        #endregion

        /// <summary>
        /// Runs onSuccess once DatabaseHelper.ValidateSchema reports success. A null exception from
        /// the failure path is ignored, so in that case neither callback runs.
        /// </summary>
        private static void SyncInit(Action onSuccess, Action<Exception> onError)
        {
            DatabaseHelper.ValidateSchema
            (
                () => { onSuccess?.Invoke(); },
                (ex) => { if (ex != null) onError?.Invoke(ex); } 
            );
        }
    }
}
