using System.Net.Http;
using System.Threading.Tasks;
using Core.Helpers.ConnectionParameters;

namespace Core.Helpers.SharedLogic
{
    /// <summary>
    /// The shared HttpClient as code inside Core.Helpers names it: there SharedLogic.SharedHttpClient
    /// binds to this namespace. The calls go to the one instance, global SharedLogic.SharedHttpClient.
    /// </summary>
    public static class SharedHttpClient
    {
        public static Task<HttpResponseMessage> GetAsync(string requestUrl, ServerConnectionParams connectionParams)
        {
            return global::SharedLogic.SharedHttpClient.GetAsync(requestUrl, connectionParams);
        }

        public static void SetAuthorizationHeader(ServerConnectionParams connectionParams)
        {
            global::SharedLogic.SharedHttpClient.SetAuthorizationHeader(connectionParams);
        }
    }
}
