/*
 * Wraps one WebClient per download in a job. GetDataAsync and GetFileAsync create the job, hook
 * its completion event, start the transfer, and return the job so the caller can stop it. On
 * completion, Finish disposes the client and maps the event to Cancel, Fail or Success. onDone
 * then receives the bytes, given only on success, or the target path.
 */
using System;
using System.ComponentModel;
using System.Net;

namespace WWMPCLauncher
{
    /// <summary>
    /// Downloads through WebClient's async calls, so the callbacks come back on the caller's context.
    /// </summary>
    public class WebDownLoader
    {
        public static WebDownLoader Instance { get; } = new WebDownLoader();

        public class DownloadJob
        {
            internal readonly WebClient Client = new WebClient();

            internal DownloadJob(Action<long, long> onProgress)
            {
                if (onProgress != null)
                {
                    // WebClient reports TotalBytesToReceive as -1 when the server sends no length.
                    Client.DownloadProgressChanged += (sender, e) => { onProgress(e.BytesReceived, e.TotalBytesToReceive); };
                }
            }

            internal DownloadResult Finish(AsyncCompletedEventArgs e)
            {
                Client.Dispose();

                // Cancellation is checked first, so a stopped download reports Cancel whatever
                // Error holds.
                if (e.Cancelled)
                {
                    return DownloadResult.Cancel;
                }

                if (e.Error != null)
                {
                    Console.WriteLine(e.Error);
                    return DownloadResult.Fail;
                }

                return DownloadResult.Success;
            }

            public void StopDownload()
            {
                Client.CancelAsync();
            }
        }

        public DownloadJob GetDataAsync(string url, Action<DownloadResult, byte[]> onDone, Action<long, long> onProgress = null)
        {
            var job = new DownloadJob(onProgress);
            job.Client.DownloadDataCompleted += (sender, e) =>
            {
                var result = job.Finish(e);
                // e.Result is read only on success, because reading it after an error or a
                // cancellation throws.
                onDone(result, result == DownloadResult.Success ? e.Result : null);
            };
            job.Client.DownloadDataAsync(new Uri(url));
            return job;
        }

        public DownloadJob GetFileAsync(string url, string path, Action<DownloadResult, string> onDone, Action<long, long> onProgress)
        {
            var job = new DownloadJob(onProgress);
            // The path is passed back for every outcome, so on Fail or Cancel the file there may
            // not hold a finished download.
            job.Client.DownloadFileCompleted += (sender, e) => { onDone(job.Finish(e), path); };
            job.Client.DownloadFileAsync(new Uri(url), path);
            return job;
        }
    }
}
