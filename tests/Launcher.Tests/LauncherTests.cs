/*
 * Tests launcher-sd from start to finish against a local HTTP server, and also the Launcher form's
 * error path. The first test builds server and launcher folders with MakeInputs, serves them with
 * server.py on a free port and runs launcher-sd.exe under Mono. It expects LobbySD.exe to be
 * extracted, apps-sd.cfg to be raised to 1.0.1 and the lobby's start file to be written. The
 * second test runs the form in an empty folder on an STA thread and reads the message box it
 * shows.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using launcher_without_kiosk;
using Xunit;

public class LauncherTests
{
    static readonly string Bin = Path.GetDirectoryName(typeof(LauncherTests).Assembly.Location);

    static string NewDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "launcher-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    [Fact]
    public void DownloadsExtractsUpdatesVersionAndStartsLobby()
    {
        var root = NewDir();
        var server = Path.Combine(root, "server");
        var app = Path.Combine(root, "app");
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // The OS picks a free port, which is released so the Python server can bind it.
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        // Make points the package, app-version answer and settings at this port, and writes
        // apps-sd.cfg at 1.0.0 so the launcher sees 1.0.1 as newer.
        MakeInputs.Make("http://127.0.0.1:" + port, server, app);
        // The launcher and the files it runs with are copied beside its inputs.
        foreach (var file in new[] { "launcher-sd.exe", "launcher-sd.exe.config", "extractor.exe", "Newtonsoft.Json.dll" })
            File.Copy(Path.Combine(Bin, file), Path.Combine(app, file));

        var python = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(Bin, "server.py")}\" {port} \"{server}\"") { UseShellExecute = false });
        try
        {
            // Up to 50 tries 100 ms apart, about 5 seconds, wait for the server to accept
            // connections before the launcher starts.
            for (int i = 0; i < 50; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) break; }
                catch (SocketException) { Thread.Sleep(100); }
            }

            var start = new ProcessStartInfo("mono", "launcher-sd.exe") { WorkingDirectory = app, UseShellExecute = false };
            // HOME is set to the temporary root, apart from the real home folder.
            start.EnvironmentVariables["HOME"] = root;
            using (var launcher = Process.Start(start))
                Assert.True(launcher.WaitForExit(60000), "the launcher did not end");

            Assert.True(File.Exists(Path.Combine(app, "LobbySD.exe")));
            Assert.Contains("\"desktop-lobby-sd\":\"1.0.1\"", File.ReadAllText(Path.Combine(app, "apps-sd.cfg")));
            var started = Path.Combine(app, "lobby-started.txt");
            // The lobby can write its file after the launcher has exited, so the test polls for up
            // to 10 seconds.
            for (int i = 0; i < 100 && !File.Exists(started); i++) Thread.Sleep(100);
            Assert.True(File.Exists(started), "the lobby was not started");
        }
        finally
        {
            // Stops the server and removes the whole tree even when an assertion fails.
            python.Kill();
            python.WaitForExit();
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public void MissingAppsFileOrSettingsEndsWithMessage()
    {
        var old = Environment.CurrentDirectory;
        var dir = NewDir();
        // The Launcher is created in an empty current folder, so neither apps-sd.cfg nor
        // settings.dll is present.
        Environment.CurrentDirectory = dir;
        string[] shown = null;
        Exception crash = null;
        // WinForms runs here on its own STA thread with a message loop; exceptions are saved and
        // checked on the test thread.
        var ui = new Thread(() =>
        {
            try
            {
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    // Every 100 ms, any open form other than the Launcher is taken as the message
                    // box; its private string fields are kept as the shown text, and closing it
                    // lets Application.Run end.
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(f => !(f is Launcher)).ToArray())
                    {
                        shown = box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Select(f => f.GetValue(box)).OfType<string>().ToArray();
                        box.Close();
                    }
                };
                timer.Start();
                Application.Run(new Launcher());
                timer.Stop();
            }
            catch (Exception ex) { crash = ex; }
        });
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        // Waits up to 30 seconds, and restores the current folder before any assertion can fail.
        var ended = ui.Join(30000);
        Environment.CurrentDirectory = old;
        Directory.Delete(dir);

        Assert.True(ended, "the launcher did not end");
        Assert.Null(crash);
        // The message must be among the captured strings.
        Assert.Contains("Failed to load application data", shown);
    }
}
