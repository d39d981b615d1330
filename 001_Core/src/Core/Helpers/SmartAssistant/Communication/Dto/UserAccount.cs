/*
 * Identifies the sending user and device: user id, push token, platform string and the user's
 * offset from UTC.
 */
using System;
using Newtonsoft.Json;

namespace Core.Helpers.SmartAssistant.Communication.Dto
{
    public class UserAccount
    {
        [JsonProperty(PropertyName = nameof(UserId))]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = nameof(DevicePushToken))]
        public string DevicePushToken { get; set; }

        [JsonProperty(PropertyName = nameof(Platform))]
        public string Platform { get; set; }

        /// <summary>
        /// Json.NET writes a TimeSpan as a string, for example two hours ahead as 02:00:00 and five
        /// behind as -05:00:00.
        /// </summary>
        [JsonProperty(PropertyName = nameof(UserTimeZoneOffset))]
        public TimeSpan UserTimeZoneOffset { get; set; }
    }
}
