// Stand-in for the Windows event log's reading side (System.Diagnostics.Eventing.Reader), for
// non-Windows builds: a channel is an XML file in the store folder (see README.md).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;

namespace System.Diagnostics.Eventing.Reader
{
    /// <summary>
    /// How the path of a query is read. Only channel names are supported.
    /// </summary>
    public enum PathType
    {
        LogName = 1
    }

    /// <summary>
    /// Thrown when the channel of a query has no file in the store.
    /// </summary>
    public class EventLogNotFoundException : Exception
    {
        public EventLogNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A channel and the XPath filter its events must match.
    /// </summary>
    public class EventLogQuery
    {
        public EventLogQuery(string path, PathType pathType, string query)
        {
            Path = path;
            Query = query;
        }

        internal string Path { get; }

        internal string Query { get; }
    }

    /// <summary>
    /// One event, kept as the XML it was stored as.
    /// </summary>
    public class EventRecord
    {
        private readonly string _xml;

        internal EventRecord(string xml)
        {
            _xml = xml;
        }

        public string ToXml()
        {
            return _xml;
        }
    }

    /// <summary>
    /// Reads, in file order, the events of a channel that match the query's filter.
    /// </summary>
    public class EventLogReader
    {
        private static readonly Regex QUOTED_TIME = new Regex(@"'(\d{4}-\d\d-\d\dT[^']*)'");
        private readonly IEnumerator<EventRecord> _records;

        public EventLogReader(EventLogQuery eventQuery)
        {
            string path = EventLogStore.PathOf(eventQuery.Path);
            if (!File.Exists(path))
            {
                throw new EventLogNotFoundException("The specified channel could not be found: " + eventQuery.Path);
            }
            // XPath 1.0 can't compare times: the filter's quoted times become ticks, as SystemTime does below.
            string filter = QUOTED_TIME.Replace(eventQuery.Query, m => Ticks(m.Groups[1].Value));
            _records = XElement.Parse("<Events>" + File.ReadAllText(path) + "</Events>").Elements()
                .Where(record => Matches(record, filter))
                .Select(record => new EventRecord(record.ToString(SaveOptions.DisableFormatting)))
                .GetEnumerator();
        }

        /// <summary>
        /// The next matching event, or null when there is none.
        /// </summary>
        public EventRecord ReadEvent()
        {
            return _records.MoveNext() ? _records.Current : null;
        }

        private static bool Matches(XElement record, string filter)
        {
            // The filter is evaluated on a copy whose names carry no namespace.
            var copy = new XElement(record);
            foreach (XElement element in copy.DescendantsAndSelf())
            {
                element.Name = element.Name.LocalName;
            }
            foreach (XAttribute time in copy.Descendants("TimeCreated").Attributes("SystemTime"))
            {
                time.Value = Ticks(time.Value);
            }
            return new XDocument(copy).CreateNavigator().SelectSingleNode(filter) != null;
        }

        private static string Ticks(string time)
        {
            return DateTime.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal).Ticks.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The store folder: EVENTLOG_DIR, or eventlog under the current directory.
    /// </summary>
    internal static class EventLogStore
    {
        internal const string EventNamespace = "http://schemas.microsoft.com/win/2004/08/events/event";

        internal static string Folder
        {
            get
            {
                return Environment.GetEnvironmentVariable("EVENTLOG_DIR") ?? System.IO.Path.Combine(Directory.GetCurrentDirectory(), "eventlog");
            }
        }

        /// <summary>
        /// A channel's file: its name with each '/' written %4, and .xml.
        /// </summary>
        internal static string PathOf(string channel)
        {
            return System.IO.Path.Combine(Folder, channel.Replace("/", "%4") + ".xml");
        }
    }
}
