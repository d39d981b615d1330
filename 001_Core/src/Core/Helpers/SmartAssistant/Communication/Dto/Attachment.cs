/*
 * Describes one message attachment as a kind plus a payload. Content is typed object, so on
 * reading JSON Json.NET keeps it as a raw JSON value for the consumer to interpret by ContentType.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Core.Helpers.SmartAssistant.Communication.Dto
{
    public class Attachment
    {
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(PropertyName = nameof(ContentType))]
        public AttachmentType ContentType { get; set; }

        [JsonProperty(PropertyName = nameof(Content))]
        public object Content { get; set; }
    }
}
