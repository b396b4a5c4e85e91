/*
 * Tests Downloader against a local HttpListener that answers every request with the same 50000
 * random bytes. The tests cover a full download with progress events, skipping a file that already
 * has that size, removing the file on cancel, and clearing IsBusy after a failed request. Each
 * test instance gets its own server port and temp folder, and Dispose releases both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Belrevel.Lobby.Downloader;
using Xunit;

public class DownloaderTests : IDisposable
{
    readonly byte[] body = new byte[50000];
    readonly HttpListener listener = new HttpListener();
    readonly string url;
    readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    public DownloaderTests()
    {
        // The fixed seed 2 gives the same body on every run, so downloaded bytes can be compared
        // with it.
        new Random(2).NextBytes(body);
        // Port 0 lets the OS pick a free port, which is read and released so HttpListener can bind
        // it.
        var tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        var port = ((IPEndPoint)tcp.LocalEndpoint).Port;
        tcp.Stop();
        url = "http://127.0.0.1:" + port + "/";
        listener.Prefixes.Add(url);
        listener.Start();
        listener.BeginGetContext(Serve, null);
    }

    void Serve(IAsyncResult result)
    {
        try
        {
            var context = listener.EndGetContext(result);
            // The next BeginGetContext is queued before answering so later requests are also
            // served; the catch swallows failures such as those after the listener is closed.
            listener.BeginGetContext(Serve, null);
            // The declared length is the total the test expects in the last event's TotalByte.
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
        catch (Exception) { }
    }

    public void Dispose()
    {
        listener.Close();
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
    }

    [Fact]
    public void DownloadsWithProgress()
    {
        var events = new List<ProgressChangedEventArgs>();
        var downloader = new Downloader();
        downloader.ReportDownloadProgress += (o, e) => events.Add(e);
        downloader.DownloadFileFromUrl(url + "game.zip", dir, "game.zip");

        Assert.Equal(body, File.ReadAllBytes(Path.Combine(dir, "game.zip")));
        Assert.True(events.Count > 1);
        Assert.True(events[events.Count - 1].IsDownloadCompleted);
        Assert.Equal(body.Length, events[events.Count - 1].TotalByte);
        Assert.False(downloader.IsBusy);
    }

    [Fact]
    public void SkipsFileOfSameSize()
    {
        Directory.CreateDirectory(dir);
        var path = Path.Combine(dir, "game.zip");
        // The existing file has the server's size but all-zero content, so finding it unchanged
        // shows the download was skipped on size alone.
        File.WriteAllBytes(path, new byte[body.Length]);
        ProgressChangedEventArgs last = null;
        var downloader = new Downloader();
        downloader.ReportDownloadProgress += (o, e) => last = e;
        downloader.DownloadFileFromUrl(url + "game.zip", dir, "game.zip");

        Assert.True(last.IsAlreadyDownloaded);
        Assert.Equal(new byte[body.Length], File.ReadAllBytes(path));
    }

    [Fact]
    public void CancelDeletesFile()
    {
        var downloader = new Downloader();
        // Cancel is set from the first progress event, stopping the download partway, and no
        // partial file may remain.
        downloader.ReportDownloadProgress += (o, e) => downloader.Cancel = true;
        downloader.DownloadFileFromUrl(url + "game.zip", dir, "game.zip");

        Assert.False(File.Exists(Path.Combine(dir, "game.zip")));
    }

    [Fact]
    public void FailedDownloadIsNoLongerBusy()
    {
        var downloader = new Downloader();
        // Closing the listener first makes the request fail, so the check is that IsBusy is
        // cleared even when DownloadFileFromUrl throws.
        listener.Close();
        Assert.ThrowsAny<WebException>(() => downloader.DownloadFileFromUrl(url + "game.zip", dir, "game.zip"));
        Assert.False(downloader.IsBusy);
    }
}
