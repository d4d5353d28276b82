/*
 * Fetches a per-device JSON description and downloads files over HTTP for one VID/PID pair. The
 * constructor fixes the description address and switches to a staging address when a registry flag
 * asks for it. Start creates two WebClients, one for the description and one for files, plus a
 * timer that requests the description after 30 seconds and then every two hours. Stop disposes all
 * three. Requests only start an asynchronous download and return at once; the outcome arrives
 * later through the completion events. The entry points share a lock on the instance.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;

namespace NorlaLia.Core.Common
{
    /// <summary>
    /// Raised with the downloaded bytes on success, or with null bytes, the error message and an
    /// HTTP status on failure.
    /// </summary>
    public delegate void DownloadMetaDataCompleteEventHandler(object sender, byte[] data, string errorString, HttpStatusCode httpStatusCode);
    public delegate void DownloadFileProgressEventHandler(object sender, int progressPercentage);
    public delegate void DownloadFileCompleteEventHandler(object sender, string localDownloadFilePath, HttpStatusCode httpStatusCode);

    internal class DeviceMetaDataDownloader
    {
        public event DownloadMetaDataCompleteEventHandler DownloadMetaDataCompleteEvent;
        public event DownloadFileProgressEventHandler DownloadFileProgressEvent;
        public event DownloadFileCompleteEventHandler DownloadFileCompleteEvent;
        private Timer _metaDatadownloadTimer;
        private WebClientWithTimeOut _webClientMetaData;
        private WebClientWithTimeOut _webClientFile;
        private ushort _vid;
        private ushort _pid;
        private Uri _downloadAddress;
        private string _localDownloadFilePath;

        internal DeviceMetaDataDownloader(ushort vid, ushort pid)
        {
            _vid = vid;
            _pid = pid;
            // Both ids are written in decimal, so VID 1234 and PID 5 give the file name
            // "1234_5.json".
            _downloadAddress = new Uri("https://update-cdn.example/" + _vid + "_" + _pid + ".json");
            // Check test server override.
            try
            {
                // The 64-bit registry view is opened explicitly, so the same key is read whether
                // the process runs as 32-bit or 64-bit.
                RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                if (key != null)
                {
                    RegistryKey solratraKey = key.OpenSubKey("SOFTWARE\\Cyberel\\Cyberel CC Components for SOLRATRA");
                    if (solratraKey != null)
                    {
                        // A UseTestServer value above 0 selects the staging address, and a missing
                        // value counts as 0. A value that is not an integer throws; the catch
                        // below swallows it and keeps the default address.
                        if ((int)solratraKey.GetValue("UseTestServer", 0) > 0)
                        {
                            _downloadAddress = new Uri("https://update-staging.example/staging/" + _vid + "_" + _pid + ".json");
                        }
                        solratraKey.Close();
                    }
                    key.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Calling Start again creates nothing new; after Stop it builds fresh clients and a fresh
        /// timer.
        /// </summary>
        internal void Start()
        {
            lock(this)
            {
                if (_webClientMetaData == null)
                {
                    _webClientMetaData = new WebClientWithTimeOut();
                    _webClientMetaData.DownloadDataCompleted += onDownloadDataCompleted;
                }

                if (_webClientFile == null)
                {
                    _webClientFile = new WebClientWithTimeOut();
                    _webClientFile.DownloadProgressChanged += onDownloadProgressChanged;
                    _webClientFile.DownloadFileCompleted += onDownloadFileCompleted;
                }

                if (_metaDatadownloadTimer == null)
                {
                    // The first tick comes 30 seconds after Start, then one every 2 hours; the
                    // callback runs on a thread-pool thread.
                    _metaDatadownloadTimer = new Timer(onMetaDownloadTimerCallBack, null, TimeSpan.FromSeconds(30), TimeSpan.FromHours(2));
                }
            }
        }

        internal void Stop()
        {
            lock (this)
            {
                if (_metaDatadownloadTimer != null)
                {
                    _metaDatadownloadTimer.Dispose();
                    _metaDatadownloadTimer = null;
                }

                if (_webClientMetaData != null)
                {
                    _webClientMetaData.Dispose();
                    _webClientMetaData = null;
                }

                if (_webClientFile != null)
                {
                    _webClientFile.Dispose();
                    _webClientFile = null;
                }
            }
        }

        private void onMetaDownloadTimerCallBack(object stateInfo)
        {
            DownloadMetaData();
        }

        /// <summary>
        /// Returns true once the download has started, not when it finishes. If the client is null
        /// (before Start or after Stop), or the WebClient refuses a second concurrent request, the
        /// exception is swallowed and false is returned.
        /// </summary>
        internal bool DownloadMetaData()
        {
            lock (this)
            {
                try
                {
                    // The returned task is not awaited; results and errors arrive through
                    // onDownloadDataCompleted.
                    _webClientMetaData.DownloadDataTaskAsync(_downloadAddress);
                    return true;
                }
                catch (Exception)
                {
                }
            }

            return false;
        }

        internal bool DownloadFile(string fileDownloadAddress)
        {
            lock (this)
            {
                try
                {
                    // The file keeps the last segment of the URL. ".../fw/a.bin" is saved as
                    // "<temp>\a.bin", replacing any existing file of that name. Only one path is
                    // kept, so only one file download can be tracked at a time; it is kept once the
                    // client has taken the download, so a request the busy client refuses leaves it.
                    string localDownloadFilePath = System.IO.Path.GetTempPath() + System.IO.Path.GetFileName(fileDownloadAddress);
                    _webClientFile.DownloadFileTaskAsync(fileDownloadAddress, localDownloadFilePath);
                    _localDownloadFilePath = localDownloadFilePath;
                    return true;
                }
                catch (Exception)
                {
                }
            }

            return false;
        }

        /// <summary>
        /// Success passes the bytes with an empty error string and OK. A WebException that carries
        /// an HTTP response reports that response's status, for example 404. Any other error, such
        /// as a timeout with no response, is reported as BadRequest. A cancelled download without
        /// an error raises no event.
        /// </summary>
        private void onDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            if (!e.Cancelled && e.Error == null)
            {
                DownloadMetaDataCompleteEvent?.Invoke(this, e.Result, "", HttpStatusCode.OK);
            }
            else
            {
                if (e.Error != null)
                {
                    HttpWebResponse response = (e.Error as WebException)?.Response as HttpWebResponse;
                    if (response != null)
                    {
                        DownloadMetaDataCompleteEvent?.Invoke(this, null, e.Error.Message, response.StatusCode);
                    }
                    else
                    {
                        DownloadMetaDataCompleteEvent?.Invoke(this, null, e.Error.Message, HttpStatusCode.BadRequest);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same outcome mapping as onDownloadDataCompleted. On success it passes the path
        /// saved by DownloadFile; on failure the path is null.
        /// </summary>
        private void onDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (!e.Cancelled && e.Error == null)
            {
                DownloadFileCompleteEvent?.Invoke(this, _localDownloadFilePath, HttpStatusCode.OK);
            }
            else
            {
                if (e.Error != null)
                {
                    HttpWebResponse response = (e.Error as WebException)?.Response as HttpWebResponse;
                    if (response != null)
                    {
                        DownloadFileCompleteEvent?.Invoke(this, null, response.StatusCode);
                        return;
                    }

                    DownloadFileCompleteEvent?.Invoke(this, null, HttpStatusCode.BadRequest);
                }
            }
        }

        /// <summary>
        /// Forwards WebClient's percentage, 0 to 100, unchanged.
        /// </summary>
        private void onDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            DownloadFileProgressEvent?.Invoke(this, e.ProgressPercentage);
        }
    }
}
