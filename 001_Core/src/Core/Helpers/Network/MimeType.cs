/*
 * Content formats a request can ask for; NotSpecified is the default in IHttpClient.
 */
namespace Core.Helpers.Network {
  public enum MimeType {
    Json,
    Xml,
    NotSpecified
  }
}
