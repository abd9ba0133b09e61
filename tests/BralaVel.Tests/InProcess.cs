using System;
using System.IO;
using Android;

namespace BralaVel.Tests
{
    /// <summary>The app booted inside the test process, as the device boots it, for tests that call its code directly.</summary>
    static class InProcess
    {
        static readonly Lazy<InterceptCustomLocalized.GlobalApplication> app = new Lazy<InterceptCustomLocalized.GlobalApplication>(() =>
        {
            var home = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            Directory.CreateDirectory(home);
            Host.AppAssembly = typeof(BralaVel.Resource).Assembly;
            Host.PermissionFile = Path.Combine(home, "permissions");
            Host.StartUiThread();
            var a = new InterceptCustomLocalized.GlobalApplication(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
            a.OnCreate();
            return a;
        });

        public static InterceptCustomLocalized.GlobalApplication App => app.Value;

        /// <summary>Points the app's proxy at the server, as the device's App.config does for the device.</summary>
        public static void UseServer(TestServer server)
        {
            // Mono hands out a new settings collection on each read until its configuration has
            // settled, which the proxy's own first read brings about.
            new BralaVel.secure.bralavel.com.v2.BRALAVELAuthenticatedWebServiceVersion1().Dispose();
            var settings = System.Configuration.ConfigurationManager.AppSettings;
            typeof(System.Collections.Specialized.NameObjectCollectionBase).GetProperty("IsReadOnly", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(settings, false);
            settings.Set("BralaVel_secure_bralavel_com_v2_BRALAVELAuthenticatedWebServiceVersion1", server.Url);
        }

        /// <summary>
        /// Empties the tables a sync fills and the sync markers, so a test starts from a fresh
        /// install's data, and gives it a server of its own on the sample data.
        /// </summary>
        public static TestServer FreshData(Func<string, string> change = null)
        {
            var _ = App;
            foreach (var table in new[] { "Employee", "ClockEntry", "JobContext", "JobInstance", "SharedProperty" })
                com.bralavel.mobile.shared.DatabaseHelper.connection.Execute("DELETE FROM " + table);
            var server = new TestServer(change);
            UseServer(server);
            return server;
        }
    }
}
