using System;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// A record that a provider hands to the collector. Only the fields marked [JsonProperty] are
    /// serialized.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class DataClass
    {
        /// <summary>
        /// The version of the record's format
        /// </summary>
        public abstract string ClassVersion { get; }

        /// <summary>
        /// When the recorded thing happened
        /// </summary>
        public abstract DateTime DateTime { get; set; }
    }
}
