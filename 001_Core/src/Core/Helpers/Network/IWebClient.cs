/*
 * Starts a string download that can be cancelled, and reports completion through
 * DownloadStringCompleted.
 */
using System;
using System.Threading.Tasks;

namespace Core.Helpers.Network {
  public interface IWebClient {
    event EventHandler<DownloadStringCompletedEventArgs> DownloadStringCompleted;
    void Cancel();
    Task DownloadStringAsync(string url);
  }
}
