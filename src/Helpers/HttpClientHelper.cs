/*
 * Downloads one URL to one file, streaming the body in 8 KB reads and raising progress events.
 * StartDownload asks only for the headers first, so the body is not buffered whole. A non-success
 * status throws before the file is opened. The body is then copied into the destination, which
 * FileMode.Create creates or truncates. ProgressChanged fires every 100 reads and once more at the
 * end of the stream; ProgressCompleted fires once after the file is closed.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace VellaTra.Helpers
{
    public class HttpClientHelper : IDisposable
    {
        private readonly string _downloadUrl;
        private readonly string _destinationFilePath;
        private HttpClient _httpClient;

        public delegate void ProgressChangedHandler(long totalFileSize, long totalBytesDownloaded, double progressPercentage);
        public delegate void ProgressCompletedHandler(long totalFileSize, long totalBytesDownloaded);

        public event ProgressChangedHandler ProgressChanged;
        public event ProgressCompletedHandler ProgressCompleted;

        public HttpClientHelper(string downloadUrl, string destinationFilePath)
        {
            _downloadUrl = downloadUrl;
            _destinationFilePath = destinationFilePath;
            // Each instance owns its HttpClient, which Dispose releases.
            _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        }

        public async Task StartDownload()
        {
            using (var response = await _httpClient.GetAsync(_downloadUrl, HttpCompletionOption.ResponseHeadersRead))
                await DownloadFileFromHttpResponseMessage(response);
        }

        private async Task DownloadFileFromHttpResponseMessage(HttpResponseMessage response)
        {
            response.EnsureSuccessStatusCode();
            // With no Content-Length header, totalBytes stays 0 and every progress event reports 0
            // percent.
            long totalBytes = 0;
            if(response.Content.Headers.ContentLength.HasValue)
                totalBytes = response.Content.Headers.ContentLength.Value;

            using (var contentStream = await response.Content.ReadAsStreamAsync())
               await ProcessContentStream(totalBytes, contentStream);
        }

        private async Task ProcessContentStream(long totalDownloadSize, Stream contentStream)
        {
            var totalBytesRead = 0L;
            var readCount = 0L;
            var buffer = new byte[8192];
            var isMoreToRead = true;

            using (var fileStream = new FileStream(_destinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
            {
                do
                {
                    var bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length);
                    if (bytesRead == 0)
                    {
                        isMoreToRead = false;
                        // The end of the stream always reports progress once, so handlers see the
                        // final byte count even when the read count is not a multiple of 100.
                        TriggerProgressChanged(totalDownloadSize, totalBytesRead);
                        continue;
                    }

                    await fileStream.WriteAsync(buffer, 0, bytesRead);

                    totalBytesRead += bytesRead;
                    readCount += 1;

                    // Every 100 reads, at most 100 × 8192 = 819200 bytes have arrived since the
                    // last event.
                    if (readCount % 100 == 0)
                        TriggerProgressChanged(totalDownloadSize, totalBytesRead);
                }
                while (isMoreToRead);
            }
            TriggerProgressCompleted(totalDownloadSize, totalBytesRead);
        }

        private void TriggerProgressChanged(long totalDownloadSize, long totalBytesRead)
        {
            if (ProgressChanged == null)
                return;

            double progressPercentage = 0;
            if (totalDownloadSize > 0)
                progressPercentage = Math.Round((double)totalBytesRead / totalDownloadSize * 100, 2);

            ProgressChanged(totalDownloadSize, totalBytesRead, progressPercentage);
        }
        private void TriggerProgressCompleted(long totalDownloadSize, long totalBytesRead)
        {
            if (ProgressCompleted == null)
                return;

           

            ProgressCompleted(totalDownloadSize, totalBytesRead);
        }

        public void Dispose()
        {
            _httpClient?.Dispose();
        }
    }
}
