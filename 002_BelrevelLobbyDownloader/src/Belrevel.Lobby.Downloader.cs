/*
 * Downloads a file over HTTP into a folder and raises a progress event after each 4096-byte buffer
 * is written. A first request only reads the response's Content-Length and compares it with the
 * length of any file already at the target path. When the two match, it reports the file as
 * already downloaded and returns without fetching anything. Otherwise a second request streams the
 * body into the file. Pause or Cancel, set while the loop runs, stops the copy, and Cancel also
 * deletes the file afterwards.
 */
using System;
using System.IO;
using System.Net;

namespace Belrevel.Lobby.Downloader
{
    public class Downloader : IDisposable
    {
        public event EventHandler<ProgressChangedEventArgs> ReportDownloadProgress;

        public bool Cancel { get; set; }
        public bool Pause { get; set; }
        public bool IsBusy { get; set; }

        public void DownloadFileFromUrl(string url, string saveFileLocation, string fileName)
        {
            // Trim runs before the emptiness check, so whitespace-only arguments are rejected too,
            // while a null argument fails at Trim with a NullReferenceException instead of this
            // message.
            if (string.IsNullOrEmpty(url.Trim()))
            {
                throw new Exception("invalid url");
            }
            if (string.IsNullOrEmpty(saveFileLocation.Trim()))
            {
                throw new Exception("invalid saveFileLocation");
            }
            if (string.IsNullOrEmpty(fileName.Trim()))
            {
                throw new Exception("invalid fileName");
            }

            try
            {
                // Resetting the flags here means a Cancel or Pause set before the call has no
                // effect on this run.
                IsBusy = true;
                Cancel = false;
                Pause = false;
                int bufferSize = 4096;
                long existLen = 0;
                long totalByteLength = 0;

                if (!Directory.Exists(saveFileLocation))
                {
                    Directory.CreateDirectory(saveFileLocation);
                }

                string fullFilePath = Path.Combine(saveFileLocation, fileName);

                // existLen stays 0 when no file exists and is used only for the match check below.
                if (File.Exists(fullFilePath))
                {
                    FileInfo fileInfo = new FileInfo(fullFilePath);
                    existLen = fileInfo.Length;
                }

                // These are process-wide ServicePointManager settings, so they apply to every
                // later request in the process, not just this one.
                ServicePointManager.DefaultConnectionLimit = 65000;
                ServicePointManager.Expect100Continue = false;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Proxy = null;
                request.ProtocolVersion = HttpVersion.Version10;

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // ContentLength is -1 when the server sends no length header, and a file
                    // length is never negative, so in that case the download always runs.
                    totalByteLength = response.ContentLength;
                }

                // For example, if the server reports 1,048,576 bytes and a 1,048,576-byte file
                // exists, the event fires once with IsAlreadyDownloaded true and nothing is
                // fetched, while a 500,000-byte file would be rewritten from the start.
                if (totalByteLength == existLen)
                {
                    ReportDownloadProgress?.Invoke(this, new ProgressChangedEventArgs
                    {
                        ByteReceived = existLen,
                        TotalByte = totalByteLength,
                        IsAlreadyDownloaded = true
                    });
                    IsBusy = false;
                    return;
                }

                HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(url);
                httpReq.ProtocolVersion = HttpVersion.Version10;

                using (HttpWebResponse httpResponse = (HttpWebResponse)httpReq.GetResponse())
                {
                    using (Stream stream = httpResponse.GetResponseStream())
                    {
                        int byteSize;
                        byte[] downBuffer = new byte[bufferSize];

                        // FileMode.Create truncates an existing partial file, so the download
                        // always restarts from byte zero.
                        using (FileStream fs = new FileStream(fullFilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                        {
                            while ((byteSize = stream.Read(downBuffer, 0, downBuffer.Length)) > 0)
                            {
                                // The flags are checked after a read but before the write, so the
                                // chunk just read is dropped when stopping.
                                if (Pause || Cancel)
                                {
                                    break;
                                }
                                fs.Write(downBuffer, 0, byteSize);
                                // After each write the file length equals the total bytes written
                                // in this run.
                                ReportDownloadProgress?.Invoke(this, new ProgressChangedEventArgs
                                {
                                    ByteReceived = fs.Length,
                                    TotalByte = totalByteLength
                                });
                            }
                        }
                    }
                }

                // A paused download leaves its partial file on disk, and only Cancel removes it.
                if (Cancel && File.Exists(fullFilePath))
                {
                    File.Delete(fullFilePath);
                }
            }
            catch (Exception ex)
            {
                // IsBusy is cleared before the exception propagates, so the busy state does not
                // stay set after a failure.
                IsBusy = false;
                throw ex;
            }
            IsBusy = false;
        }

        public void Dispose()
        {
            // Dropping the handlers and setting Cancel makes a running loop stop at its next read
            // without raising further events.
            ReportDownloadProgress = null;
            Cancel = true;
        }
    }

    public class ProgressChangedEventArgs : EventArgs
    {
        public long ByteReceived { get; set; }
        public long TotalByte { get; set; }
        public bool ResumeDownload { get; set; }
        /// <summary>
        /// In the already-downloaded report both counts are equal, so this is true there as well.
        /// </summary>
        public bool IsDownloadCompleted => ByteReceived == TotalByte;
        public bool IsAlreadyDownloaded { get; set; }
    }
}
