using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Core.Helpers.Logging;
using Newtonsoft.Json;

namespace Core.Common.UserScenarios
{
    /// <summary>
    /// Reads a channel's scenarios from the configuration: each &lt;UserScenarios&gt; element holds
    /// a JSON array of {"Id": "guid", "Name": "text"} objects.
    /// </summary>
    public class UserScenarioProcessor
    {
        /// <summary>
        /// An element whose text is not such an array is logged and skipped, and entries without
        /// an id are left out; the channel keeps the rest.
        /// </summary>
        public IEnumerable<UserScenario> GetUserScenariosFromJson(IEnumerable<XElement> userScenariosElements, ILogger logger)
        {
            var userScenarios = new List<UserScenario>();

            foreach (var element in userScenariosElements)
            {
                if (string.IsNullOrWhiteSpace(element.Value))
                {
                    continue;
                }

                try
                {
                    var parsed = JsonConvert.DeserializeObject<List<UserScenario>>(element.Value);
                    userScenarios.AddRange((parsed ?? new List<UserScenario>()).Where(scenario => scenario != null && scenario.Id != Guid.Empty));
                }
                catch (JsonException e)
                {
                    logger.LogError(e, "4b8d2f6a-93c1-4e07-a5d2-7c1f0e9b3a48", $"Couldn't read user scenarios: {element.Value}");
                }
            }

            return userScenarios;
        }
    }
}
