/*
 * Starts history.exe under Mono with a theme argument and session and game codes on standard
 * input, then checks the address its browser navigates to. The base address comes from an
 * encrypted settings.dll inside a temporary data folder passed as XDG_DATA_HOME, and the test
 * reads the address from Mono's method trace.
 */
using System;
using System.Diagnostics;
using System.IO;
using extractor;
using Xunit;

public class HistoryTests
{
    [Fact]
    public void ViewerNavigatesToHistoryOfSessionAndGame()
    {
        // Mono's WebBrowser has no engine here, so the address is read from Mono's trace of
        // Uri.ToString, which the browser calls when it navigates.
        var data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        var appPath = Path.Combine(data, "2667AAED-366A-4CBF-AB44-5BD825A03901");
        Directory.CreateDirectory(appPath);
        // The expected address starts with this encrypted base URL.
        File.WriteAllText(Path.Combine(appPath, "settings.dll"), EncryptionUtilities.Encrypt("http://127.0.0.1:9") + "\n");

        var psi = new ProcessStartInfo("mono", "--trace=M:System.Uri:ToString \"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "history.exe") + "\" blue")
        {
            UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
        };
        psi.EnvironmentVariables["XDG_DATA_HOME"] = data;
        // MONO_IOMAP=all makes Mono ignore differences in case and path separators in file paths.
        psi.EnvironmentVariables["MONO_IOMAP"] = "all";
        string address = null;
        using (var p = Process.Start(psi))
        {
            p.StandardInput.WriteLine("SESSION1");
            p.StandardInput.WriteLine("GAME7");
            p.StandardInput.Close();
            // After 60 seconds the process is killed, so ReadLine returns null and the loop stops.
            var timeout = new System.Threading.Timer(_ => { try { p.Kill(); } catch (Exception) { } }, null, 60000, -1);
            string line;
            while (address == null && (line = p.StandardOutput.ReadLine()) != null)
            {
                var at = line.IndexOf("http://127.0.0.1:9/");
                // Only LEAVE lines, where Uri.ToString returns, are used; the trailing bracket of
                // the trace is trimmed.
                if (line.Contains("LEAVE") && at >= 0) address = line.Substring(at).TrimEnd(']');
            }
            timeout.Dispose();
            if (!p.HasExited) p.Kill();
        }
        Directory.Delete(data, true);

        // The address ends in "_=" and a value that is not checked, so only the prefix is
        // compared.
        Assert.StartsWith("http://127.0.0.1:9/external/history?desktop=true&sessionOCode=SESSION1&code=GAME7&theme=blue&_=", address);
    }
}
