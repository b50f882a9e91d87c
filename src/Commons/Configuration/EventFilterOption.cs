namespace IXVEVO.TouchpointAnalyticsClient.Commons.Configuration
{
    /// <summary>
    /// One channel to read, as the settings file gives it.
    /// </summary>
    public class EventFilterOption
    {
        /// <summary>
        /// The event log channel, for example Microsoft-Windows-Diagnostics-Performance/Operational
        /// </summary>
        public string ChannelName { get; set; }

        /// <summary>
        /// The XPath filter of the channel's events
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// How many days back the first run starts
        /// </summary>
        public int LookbackDays { get; set; }
    }
}
