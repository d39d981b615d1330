using System;

namespace Core.Common.UserScenarios
{
    /// <summary>
    /// A server-side action the user may start on a camera, as the configuration lists it for a
    /// channel.
    /// </summary>
    public class UserScenario
    {
        /// <summary>
        /// The server's id of the scenario, sent back to run it.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Shown to the user in the scenario list.
        /// </summary>
        public string Name { get; set; }
    }
}
