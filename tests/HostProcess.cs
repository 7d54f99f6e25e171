// Test helper: runs the host (example/) as its own process, as a player starts it, so a test can
// see a whole start, a restart and a quit without touching the shared in-process host.
using System.Diagnostics;
using System.IO;

namespace LetItGrow.Tests
{
    public static class HostProcess
    {
        public static string Run(string configDir, string input, params string[] options)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.ArgumentList.Add("exec");
            start.ArgumentList.Add(typeof(Example.Host).Assembly.Location);
            start.ArgumentList.Add("--config");
            start.ArgumentList.Add(configDir);
            foreach (string option in options)
            {
                start.ArgumentList.Add(option);
            }
            using var process = Process.Start(start)!;
            process.StandardInput.Write(input);
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        public static string NewConfigDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "letitgrow-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
