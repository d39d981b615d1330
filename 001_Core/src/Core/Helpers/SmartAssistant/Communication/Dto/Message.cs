/*
 * Defines the chat message exchanged in both directions with the assistant hub: sending account,
 * time, text, attachments, suggested quick actions, a chosen action and locale. The proxy passes
 * these objects to and from the hub as they are.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Helpers.SmartAssistant.Communication.Dto
{
    public class Message
    {
        /// <summary>
        /// Excluded from JSON, so the author is known only locally and stays at the enum's default
        /// on messages received from the hub.
        /// </summary>
        [JsonIgnore]
        public MessageAuthor Author { get; set; }

        [JsonProperty(PropertyName = nameof(Timestamp))]
        public DateTime Timestamp { get; set; }

        [JsonProperty(PropertyName = nameof(User))]
        public UserAccount User { get; set; }

        [JsonProperty(PropertyName = nameof(Text))]
        public string Text { get; set; }

        [JsonProperty(PropertyName = nameof(Attachments))]
        public List<Attachment> Attachments { get; set; }

        [JsonProperty(PropertyName = nameof(QuickActions))]
        public List<CardAction> QuickActions { get; set; }

        [JsonProperty(PropertyName = nameof(Action))]
        public CardAction Action { get; set; }

        [JsonProperty(PropertyName = nameof(Locale))]
        public string Locale { get; set; }
    }
}
