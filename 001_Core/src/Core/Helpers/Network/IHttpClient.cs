/*
 * HTTP getter for text or bytes that takes a login, a password and an Active Directory flag. Text
 * requests may name a MIME type, which defaults to NotSpecified. The client also reports whether
 * SSL was used and at which address.
 */
using System.Threading.Tasks;

namespace Core.Helpers.Network {
  public interface IHttpClient {
    Task<string> GetStringAsync(string url, string login, string password, bool isActiveDirectory, MimeType mimeType = MimeType.NotSpecified);
    Task<byte[]> GetDataAsync(string url, string login, string password, bool isActiveDirectory);

    bool WasConnectedWithSsl { get; }
    string SslAddress { get; }
  }
}
