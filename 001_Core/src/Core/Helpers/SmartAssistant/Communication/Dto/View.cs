/*
 * Names one view by Guid and display name; lists of these answer the hub's views request.
 */
using System;
using Newtonsoft.Json;

namespace Core.Helpers.SmartAssistant.Communication.Dto
{
    public class View
    {
        [JsonProperty(PropertyName = nameof(Id))]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = nameof(Name))]
        public string Name { get; set; }
    }
}
