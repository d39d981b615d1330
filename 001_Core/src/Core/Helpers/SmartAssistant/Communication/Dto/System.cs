/*
 * Names one system by Guid and display name; lists of these answer the hub's systems request.
 */
using System;
using Newtonsoft.Json;

namespace Core.Helpers.SmartAssistant.Communication.Dto
{
    public class System
    {
        [JsonProperty(PropertyName = nameof(Id))]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = nameof(Name))]
        public string Name { get; set; }
    }
}
