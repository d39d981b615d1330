/*
 * Describes an action offered with a message: its kind, label text and image address, each
 * serialized under its own property name.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Core.Helpers.SmartAssistant.Communication.Dto
{
    public class CardAction
    {
        /// <summary>
        /// Written as the enum member's name, not its number, so both ends must agree on member
        /// names.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(PropertyName = nameof(Type))]
        public ActionType Type { get; set; }

        [JsonProperty(PropertyName = nameof(Text))]
        public string Text { get; set; }

        [JsonProperty(PropertyName = nameof(ThumbnailUrl))]
        public string ThumbnailUrl { get; set; }
    }
}
