/*
 * Keeps the push token in memory. TryGetPushToken reports false until a non-empty token is set,
 * and again after null or empty is set.
 */
namespace Core.Helpers.PushNotification
{
    public class PushTokenProcessor : IPushTokenProcessor
    {
        public void SetPushToken(string token)
        {
            _token = token;
        }
        public bool TryGetPushToken(out string deviceToken)
        {
            deviceToken = _token;
            return !string.IsNullOrEmpty(deviceToken);
        }

        private string _token = string.Empty;
    }
}
