/*
 * Runs the downloader against a local HttpListener on a free loopback port. The constructor picks
 * a port, starts the listener and a background serve loop, and Dispose closes the listener. Each
 * test passes a callback that completes a TaskCompletionSource and then awaits it. The tests cover
 * a full data download, a 404, a file download with progress, and stopping a download from its
 * progress report.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace WWMPCLauncher.Tests
{
    public class WebDownLoaderTests : IDisposable
    {
        /// <summary>
        /// Holds 100000 bytes cycling through 0 to 255, so any bytes out of order show up as a
        /// mismatch.
        /// </summary>
        private static readonly byte[] Content = Enumerable.Range(0, 100000).Select(x => (byte)x).ToArray();
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _url;

        public WebDownLoaderTests()
        {
            // Port 0 lets the system choose a free port. It is read, then released so HttpListener
            // can bind it.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            _url = $"http://localhost:{((IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();

            _listener.Prefixes.Add(_url);
            _listener.Start();
            // The constructor does not wait for the loop. The loop keeps accepting until the
            // listener stops.
            Task.Run(Serve);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        // Serves /file at once, /slow in small pieces, and 404 for anything else.
        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                // Closing the listener in Dispose makes this await throw, which ends the loop.
                var context = await _listener.GetContextAsync();
                // Each request gets its own task, so a slow response does not hold up the accept
                // loop.
                _ = Task.Run(() =>
                {
                    try
                    {
                        var path = context.Request.Url.AbsolutePath;
                        context.Response.StatusCode = path == "/file" || path == "/slow" ? 200 : 404;
                        // The length is sent up front, so the client's progress has a known total
                        // of 100000.
                        context.Response.ContentLength64 = context.Response.StatusCode == 200 ? Content.Length : 0;
                        // Writes 100 chunks of 1000 bytes. Because Content's length is a multiple
                        // of 1000, the last write stays in range.
                        for (var i = 0; context.Response.StatusCode == 200 && i < Content.Length; i += 1000)
                        {
                            context.Response.OutputStream.Write(Content, i, 1000);
                            // For /slow this adds about 100 × 50 ms, roughly 5 seconds, which
                            // leaves time to cancel mid-transfer.
                            Thread.Sleep(path == "/slow" ? 50 : 0);
                        }

                        context.Response.Close();
                    }
                    catch (Exception e)
                    {
                        // Failures such as writing after the client has disconnected are printed,
                        // and the loop keeps serving.
                        Console.WriteLine(e);
                    }
                });
            }
        }

        [Fact]
        public async Task ServedBytesArriveWithSuccess()
        {
            var done = new TaskCompletionSource<(DownloadResult, byte[])>();
            WebDownLoader.Instance.GetDataAsync(_url + "file", (result, bytes) => done.SetResult((result, bytes)));

            var (downloadResult, downloaded) = await done.Task;
            Assert.Equal(DownloadResult.Success, downloadResult);
            // Assert.Equal compares the arrays element by element.
            Assert.Equal(Content, downloaded);
        }

        [Fact]
        public async Task MissingFileGivesFail()
        {
            var done = new TaskCompletionSource<DownloadResult>();
            WebDownLoader.Instance.GetDataAsync(_url + "missing", (result, bytes) => done.SetResult(result));

            Assert.Equal(DownloadResult.Fail, await done.Task);
        }

        [Fact]
        public async Task FileDownloadWritesTheFileAndReportsProgressToItsLength()
        {
            var path = Path.GetTempFileName();
            long lastReceived = 0;
            var done = new TaskCompletionSource<DownloadResult>();
            WebDownLoader.Instance.GetFileAsync(_url + "file", path, (result, file) => done.SetResult(result), (received, total) => lastReceived = received);

            Assert.Equal(DownloadResult.Success, await done.Task);
            // The last progress report must equal the full 100000 bytes.
            Assert.Equal(Content.Length, lastReceived);
            Assert.Equal(Content, File.ReadAllBytes(path));
            File.Delete(path);
        }

        [Fact]
        public async Task StopDownloadGivesCancel()
        {
            WebDownLoader.DownloadJob job = null;
            var done = new TaskCompletionSource<DownloadResult>();
            // The progress lambda captures job, which can still be null if a report arrives before
            // the assignment, hence ?. The first report after the assignment stops the download.
            job = WebDownLoader.Instance.GetFileAsync(_url + "slow", Path.GetTempFileName(), (result, file) => done.SetResult(result), (received, total) => job?.StopDownload());

            Assert.Equal(DownloadResult.Cancel, await done.Task);
        }
    }
}
