using System.Diagnostics;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// Writes the service's entries to the Windows event log.
    /// </summary>
    public static class EventLogUtils
    {
        private const string SOURCE = "TouchpointAnalyticsClient";

        /// <summary>
        /// Writes one entry under the service's source, with the code as its event ID.
        /// </summary>
        public static void WriteEntryInEvents(string message, EventLogEntryType type, WindowsEventCodes code)
        {
            EventLog.WriteEntry(SOURCE, message, type, (int)code);
        }
    }
}
