// Stand-in for the Windows event log's writing side (System.Diagnostics.EventLog on Windows), for
// non-Windows builds: entries are appended to Application.xml in the store folder (see README.md).
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Xml.Linq;

namespace System.Diagnostics
{
    /// <summary>
    /// The type of an event log entry, with Windows' values.
    /// </summary>
    public enum EventLogEntryType
    {
        Error = 1,
        Warning = 2,
        Information = 4
    }

    /// <summary>
    /// Writes entries to the Application channel of the store.
    /// </summary>
    public class EventLog
    {
        /// <summary>
        /// Appends one Event record to Application.xml, as wevtutil would print it.
        /// </summary>
        public static void WriteEntry(string source, string message, EventLogEntryType type, int eventID)
        {
            XNamespace ns = EventLogStore.EventNamespace;
            int level = type == EventLogEntryType.Error ? 2 : type == EventLogEntryType.Warning ? 3 : 4;
            var record = new XElement(ns + "Event",
                new XElement(ns + "System",
                    new XElement(ns + "Provider", new XAttribute("Name", source)),
                    new XElement(ns + "EventID", eventID),
                    new XElement(ns + "Level", level),
                    new XElement(ns + "TimeCreated", new XAttribute("SystemTime", DateTime.UtcNow.ToString("o"))),
                    new XElement(ns + "Channel", "Application")),
                new XElement(ns + "EventData", new XElement(ns + "Data", message)));
            Directory.CreateDirectory(EventLogStore.Folder);
            File.AppendAllText(EventLogStore.PathOf("Application"), record.ToString(SaveOptions.DisableFormatting) + Environment.NewLine);
        }
    }
}
