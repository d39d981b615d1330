/*
 * Wraps System.Net.WebClient so that at most one string download runs at a time, and re-raises
 * each result as the Core completion event. DownloadStringAsync takes the single-slot semaphore
 * before it starts, and the completion handler frees it. A second call therefore waits until the
 * first one finishes, fails or is cancelled.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Core.Helpers.Network;
using Manager;

namespace Brirarel.Network
{
    public class AndroidWebClient : IWebClient
    {
        private readonly WebClient _webClient;
        private readonly System.Threading.SemaphoreSlim _semaphoreSlim = new System.Threading.SemaphoreSlim(1, 1);

        public AndroidWebClient()
        {
            _webClient = new WebClient();
            _webClient.DownloadStringCompleted += OnDownloadStringCompleted;
        }

        public event EventHandler<Core.Helpers.Network.DownloadStringCompletedEventArgs> DownloadStringCompleted;

        public void Cancel()
        {
            _webClient.CancelAsync();
        }

        public async Task DownloadStringAsync(string url)
        {
            var uri = new Uri(url);
            // Waiting here before starting the download keeps the WebClient from being handed a
            // second concurrent operation, which it rejects while busy.
            await _semaphoreSlim.WaitAsync();
            _webClient.DownloadStringAsync(uri);
        }

        private void OnDownloadStringCompleted(object sender, System.Net.DownloadStringCompletedEventArgs args)
        {
            _semaphoreSlim.Release();
            // Cancelled and failed downloads both reach subscribers with an empty result. On
            // cancel, Error may be null.
            var result = string.Empty;
            if (args.Cancelled || args.Error != null)
            {
                AndroidApplicationManager.Log.LogError(args.Error, "GGG60D22-211D-4AA0-861F-FFFFF42E6B0F",
                    $"ClientDownloadStringCompleted: Cancelled={args.Cancelled}; Error={args.Error}");
            }
            else
            {
                result = args.Result;
            }

            var newArgs = new Core.Helpers.Network.DownloadStringCompletedEventArgs(args.Cancelled, result);
            DownloadStringCompleted?.Invoke(this, newArgs);
        }
    }
}
