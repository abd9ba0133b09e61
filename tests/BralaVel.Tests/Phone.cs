/*
 * Provides two disposable fixtures for the tests. TestServer loads the sample data, optionally
 * rewritten by a text function, and serves it on a free local port. Phone runs Device.exe under
 * mono as a separate process with its own HOME folder, feeds it commands on standard input and
 * returns everything it printed. Before each run the device's config file is rewritten to point at
 * the test server's URL, or at a fixed loopback address when no server is given. Static helpers
 * cut that output up by command echo, read the device's SQLite file directly and render QR badges
 * as PNG files.
 */
extern alias server;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using SQLite;

namespace BralaVel.Tests
{
    /// <summary>The web service stand-in on a port of the test's own, with the sample data or a variant of it.</summary>
    public sealed class TestServer : IDisposable
    {
        /// <summary>
        /// The sample file is looked up next to the test assembly, so it has to be copied to the
        /// build output.
        /// </summary>
        public static readonly string SampleData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-data.xml");
        server::Server.SoapServer soap;
        readonly server::Server.ServerData data;
        readonly server::Server.Service service;
        readonly int port;
        public string Url => soap.Url;

        public TestServer(Func<string, string> change = null, int port = 0)
        {
            // The loader reads from a path, so the changed text goes through a temporary file,
            // which is deleted once loaded.
            var file = Path.GetTempFileName();
            File.WriteAllText(file, (change ?? (s => s))(File.ReadAllText(SampleData)));
            data = server::Server.ServerData.Load(file);
            File.Delete(file);
            // Port 0 means choose one. A listener bound to port 0 receives a free port from the
            // system; that number is noted and the listener stopped before the SOAP host binds it.
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            this.port = port;
            // The service is kept apart from the SOAP host so that Offline can rebuild the host on
            // the same port around the same service and data.
            soap = new server::Server.SoapServer(service = new server::Server.Service(data), port);
        }

        /// <summary>The server unreachable while the action runs, then back with what it held.</summary>
        public void Offline(Action action)
        {
            // Disposing the host closes the port for as long as the action runs. The finally block
            // restarts the host even when the action throws.
            soap.Dispose();
            try { action(); }
            finally { soap = new server::Server.SoapServer(service, port); }
        }

        public int Employees => data.Employees.Count;
        public int Jobcards => data.Jobcards.Count;
        public int Jobinstances => data.Jobinstances.Count;
        /// <summary>
        /// First throws when no employee has that first name. When several employees share it, the
        /// first one in the data is used.
        /// </summary>
        public Guid Employee(string firstName) => data.Employees.First(e => e.FName == firstName).Id;

        /// <summary>The clock entries the server holds: id, person, action.</summary>
        public List<(Guid Id, Guid Person, string Action)> ClockEntries
        {
            // The entries are copied into a new list under a lock on the data object. Each action
            // becomes its enum name, such as "ClockedOut", which the tests compare as text.
            get { lock (data) return data.Clockentries.Select(c => (c.Id, c.PersonId, c.Action.ToString())).ToList(); }
        }

        public void Dispose() => soap.Dispose();
    }

    /// <summary>Runs stubs/Device as a phone would be used: a data folder of its own, commands typed in.</summary>
    public sealed class Phone : IDisposable
    {
        /// <summary>
        /// Run splits these strings at each semicolon into one command per line. SignIn ends on a
        /// three-second wait, and ToScanner adds two OK taps, each followed by a one-second wait.
        /// </summary>
        public const string SignIn = "type username warden@example.com;type password drill-2026;tap ButtonLogin;permission grant;wait 3";
        public const string ToScanner = SignIn + ";tap btnOkay;wait 1;tap btnOkay;wait 1";
        readonly TestServer server;

        public Phone(TestServer server = null) { this.server = server; }

        /// <summary>
        /// A new folder name for each phone keeps every test's device data apart. The folder is
        /// created by the device or by Badge, not here.
        /// </summary>
        public string Home { get; } = Path.Combine(Path.GetTempPath(), "firedrill-" + Guid.NewGuid().ToString("N"));

        public string Run(string commands, string options = "")
        {
            // The config file beside the executable is written again on every run. A phone with no
            // server gets the fixed loopback address.
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Device.exe");
            File.WriteAllText(exe + ".config", "<configuration><appSettings><add key=\"BralaVel_secure_bralavel_com_v2_BRALAVELAuthenticatedWebServiceVersion1\" value=\""
                + (server?.Url ?? "http://127.0.0.1:9/") + "\" /></appSettings></configuration>");
            // Extra options such as "--no-nfc" follow the executable path on the command line.
            var psi = new ProcessStartInfo("mono", $"\"{exe}\" {options}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // HOME points the device at this phone's folder, where it keeps mtc.db. Each Run of
            // the same Phone therefore starts from the data that the previous Run left.
            psi.EnvironmentVariables["HOME"] = Home;
            using (var p = Process.Start(psi))
            {
                // Standard output is read in the background before any input is written, so the
                // child cannot stall on a full output pipe while commands are still going in.
                var output = p.StandardOutput.ReadToEndAsync();
                // Each semicolon becomes a newline and a final quit ends the session. Closing the
                // input tells the device that no more commands follow.
                p.StandardInput.Write(commands.Replace(";", "\n") + "\nquit\n");
                p.StandardInput.Close();
                // The process gets 400 seconds. After that it is killed, and the exception carries
                // whatever it had printed.
                if (!p.WaitForExit(400000)) { p.Kill(); throw new TimeoutException(output.Result); }
                return output.Result;
            }
        }

        /// <summary>What the device printed for the first command that starts with these words, up to the next command.</summary>
        public static string After(string output, string command)
        {
            // The device echoes each command after "> ". The match is a prefix match, so
            // After(output, "camera") finds the first camera command of any kind.
            int start = output.IndexOf("> " + command, StringComparison.Ordinal);
            // The slice ends just before the next line that begins with "> ". For "> tap a\nX\n>
            // tap b", After(output, "tap a") returns "> tap a\nX".
            int end = output.IndexOf("\n> ", start + 1, StringComparison.Ordinal);
            return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
        }

        /// <summary>The screen after the last command.</summary>
        public static string Last(string output) => output.Substring(output.LastIndexOf("\n> ", StringComparison.Ordinal) + 1);

        public T Scalar<T>(string sql, params object[] args)
        {
            // Each call opens a new connection to the phone's database file, so it sees what the
            // last Run wrote. Tests also pass DELETE statements through here and ignore the
            // result.
            using (var db = new SQLiteConnection(Path.Combine(Home, "mtc.db")))
                return db.ExecuteScalar<T>(sql, args);
        }

        /// <summary>
        /// Reads one shared-property row by key. The tests expect null when no row exists for the
        /// key.
        /// </summary>
        public string Property(string key) => Scalar<string>("SELECT _Value FROM SharedProperty WHERE _Key = ?", key);

        /// <summary>A picture of a badge's QR code, for the phone's camera.</summary>
        public string Badge(string text)
        {
            Directory.CreateDirectory(Home);
            var file = Path.Combine(Home, Guid.NewGuid().ToString("N") + ".png");
            // Encodes the text as a 300 by 300 QR code in raw 32-bit pixels.
            var pixels = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 300, Height = 300 } }.Write(text);
            using (var bmp = new System.Drawing.Bitmap(pixels.Width, pixels.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb))
            {
                var bits = bmp.LockBits(new System.Drawing.Rectangle(0, 0, pixels.Width, pixels.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, bmp.PixelFormat);
                // The pixel array is copied straight into the locked bitmap memory. Both hold 32
                // bits per pixel, so each row is exactly width times four bytes.
                System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, bits.Scan0, pixels.Pixels.Length);
                bmp.UnlockBits(bits);
                bmp.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            }
            return file;
        }

        public void Dispose()
        {
            // Only IOException is swallowed while deleting the folder; any other exception still
            // reaches the test.
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }
    }
}
