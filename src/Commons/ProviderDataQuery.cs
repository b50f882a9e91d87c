using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Xml.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;

namespace IXVEVO.TouchpointAnalyticsClient.Commons
{
    /// <summary>
    /// Reads the events of one channel that match its filter, one at a time, and the values of the
    /// current event by name.
    /// </summary>
    public class ProviderDataQuery
    {
        private readonly EventLogReader _reader;
        private XElement _event;

        /// <summary>
        /// Opens the channel; throws EventLogNotFoundException when it doesn't exist.
        /// </summary>
        /// <param name="config">The channel and its XPath filter</param>
        public ProviderDataQuery(EventFilterOption config)
        {
            _reader = new EventLogReader(new EventLogQuery(config.ChannelName, PathType.LogName, config.Filter));
        }

        /// <summary>
        /// Reads the next event.
        /// </summary>
        /// <returns>False when there is none</returns>
        public bool LoadNext()
        {
            EventRecord record = _reader.ReadEvent();
            if (record == null)
            {
                return false;
            }
            _event = XElement.Parse(record.ToXml());
            return true;
        }

        /// <summary>
        /// Channel, DateTime (the recorded time), Level and WinEventID come from the System part of
        /// the event; any other name is the EventData/Data element with that Name attribute.
        /// </summary>
        /// <returns>The value, or null when the event doesn't hold it</returns>
        public string ReadString(string name)
        {
            XElement system = Child(_event, "System");
            switch (name)
            {
                case "Channel":
                    return Child(system, "Channel")?.Value;
                case "DateTime":
                    return Child(system, "TimeCreated")?.Attribute("SystemTime")?.Value;
                case "Level":
                    return Child(system, "Level")?.Value;
                case "WinEventID":
                    return Child(system, "EventID")?.Value;
                default:
                    return Child(_event, "EventData")?.Elements()
                        .FirstOrDefault(data => data.Name.LocalName == "Data" && (string)data.Attribute("Name") == name)?.Value;
            }
        }

        /// <summary>
        /// The value as a number; 0 when absent or empty.
        /// </summary>
        public long ReadLong(string name)
        {
            string value = ReadString(name);
            return string.IsNullOrEmpty(value) ? 0 : long.Parse(value);
        }

        /// <summary>
        /// The value as a number; 0 when absent or empty.
        /// </summary>
        public int ReadInt(string name)
        {
            string value = ReadString(name);
            return string.IsNullOrEmpty(value) ? 0 : int.Parse(value);
        }

        /// <summary>
        /// The first child element with that local name, whatever its namespace.
        /// </summary>
        private static XElement Child(XElement parent, string localName)
        {
            return parent?.Elements().FirstOrDefault(element => element.Name.LocalName == localName);
        }
    }
}
