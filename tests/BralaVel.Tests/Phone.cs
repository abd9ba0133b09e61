using System;
using System.Diagnostics;
using System.IO;

namespace BralaVel.Tests
{
    /// <summary>Runs stubs/Device as a phone would be used: a data folder of its own, commands typed in.</summary>
    public sealed class Phone : IDisposable
    {
        public string Home { get; } = Path.Combine(Path.GetTempPath(), "firedrill-" + Guid.NewGuid().ToString("N"));

        public string Run(string commands, string options = "")
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Device.exe");
            var psi = new ProcessStartInfo("mono", $"\"{exe}\" {options}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            psi.EnvironmentVariables["HOME"] = Home;
            using (var p = Process.Start(psi))
            {
                p.StandardInput.Write(commands.Replace(";", "\n") + "\nquit\n");
                p.StandardInput.Close();
                var output = p.StandardOutput.ReadToEndAsync();
                if (!p.WaitForExit(180000)) { p.Kill(); throw new TimeoutException(output.Result); }
                return output.Result + p.StandardError.ReadToEnd();
            }
        }

        public void Dispose()
        {
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }
    }
}
