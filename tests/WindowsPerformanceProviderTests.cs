/*
 * Drives whole provider runs against a per-test event store and state file. Each test writes
 * channel files in wevtutil's XML shape, runs the provider through Run, then checks the collected
 * records, the warnings and errors appended to Application.xml, and state.txt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using Xunit;

// The tests set EVENTLOG_DIR, so none may run beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVEVO.TouchpointAnalyticsClient.Providers.WindowsPerformanceProvider.Tests
{
    /// <summary>
    /// Runs the provider as the service does, on the shipped settings and an event store of the test's own.
    /// </summary>
    public class WindowsPerformanceProviderTests : IDisposable
    {
        private const string CHANNEL = "Microsoft-Windows-Diagnostics-Performance/Operational";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets an empty folder of its
        /// own.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// Matches EventLogStore.PathOf, which writes each '/' in the channel name as %4.
        /// </summary>
        private string ChannelFile => Path.Combine(_folder, "Microsoft-Windows-Diagnostics-Performance%4Operational.xml");
        private string StatePath => Path.Combine(_folder, "state.txt");
        /// <summary>
        /// Throws FileNotFoundException when nothing has been logged yet.
        /// </summary>
        private string Application => File.ReadAllText(Path.Combine(_folder, "Application.xml"));

        public WindowsPerformanceProviderTests()
        {
            // EventLogStore.Folder reads the variable on every access, so both reads and writes go
            // to this test's folder.
            Environment.SetEnvironmentVariable("EVENTLOG_DIR", _folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void Collect_TurnsTheFilteredEventsOfTheWindowIntoRecords()
        {
            // Set five minutes before the recorded time, so the assertion below shows the record's
            // time comes from IncidentTimeUtc, not from TimeCreated.
            DateTime incident = DateTime.UtcNow.AddDays(-2).AddMinutes(-5);
            // Only the first event is expected back; the second differs in age (8 days) and the
            // third in ID (400).
            File.WriteAllText(ChannelFile,
                Event(100, DateTime.UtcNow.AddDays(-2), "<Data Name='TotalTime'>42000</Data><Data Name='Name'>boot</Data>", incident.ToString("o"))
                + Event(100, DateTime.UtcNow.AddDays(-8))
                + Event(400, DateTime.UtcNow.AddDays(-1)));

            var collector = new ListCollector();
            var provider = Run(collector);

            WindowsPerformanceDataClass record = Assert.Single(collector.Records);
            Assert.Equal(100, record.WinEventID);
            Assert.Equal(2, record.Level);
            Assert.Equal(42000, record.TotalTime);
            Assert.Equal("boot", record.Name);
            // The incident time is written in UTC, and the record is expected to hold it in local
            // time.
            Assert.Equal(incident.ToLocalTime(), record.DateTime);
            Assert.Equal(1, provider.DataClassCollected);
        }

        [Fact]
        public void Remember_TheNextRunStartsAtTheSavedEndTime()
        {
            File.WriteAllText(ChannelFile, Event(100, DateTime.UtcNow.AddDays(-1)));
            DateTime before = DateTime.Now;
            var provider = Run(new ListCollector());

            // The state is the channel name and the run's end time, joined by '#'.
            string[] state = File.ReadAllText(StatePath).Split('#');
            Assert.Equal(CHANNEL, state[0]);
            Assert.InRange(DateTime.Parse(state[1]), before, DateTime.Now);

            // The pauses put the new event's time after the saved end time and before the second
            // run starts.
            Thread.Sleep(20);
            File.AppendAllText(ChannelFile, Event(101, DateTime.UtcNow));
            Thread.Sleep(20);
            var collector = new ListCollector();
            // Reuses the provider, as the service does between scheduled runs.
            Run(collector, provider);
            // Event 100 lies before the saved end time, so only event 101 is expected.
            Assert.Equal(101, Assert.Single(collector.Records).WinEventID);
            // WriteFile replaces the state, so it is not appended.
            Assert.Single(File.ReadAllLines(StatePath));
        }

        [Fact]
        public void MissingChannel_WarnsWith4703AndStillSavesTheState()
        {
            // No channel file is written, so EventLogReader throws EventLogNotFoundException.
            var collector = new ListCollector();
            Run(collector);

            Assert.Empty(collector.Records);
            // Level 3 is how EventLog.WriteEntry stores a Warning.
            Assert.Contains("<EventID>4703</EventID><Level>3</Level>", Application);
            Assert.StartsWith(CHANNEL + "#", File.ReadAllText(StatePath));
        }

        [Fact]
        public void EventWithoutIncidentTime_IsSkippedWith4702AndTheOthersCollected()
        {
            // An empty incident string is kept as is, because ?? only replaces null.
            File.WriteAllText(ChannelFile, Event(100, DateTime.UtcNow.AddDays(-1), incident: "") + Event(101, DateTime.UtcNow.AddDays(-1)));
            var collector = new ListCollector();
            Run(collector);

            Assert.Equal(101, Assert.Single(collector.Records).WinEventID);
            Assert.Contains("<EventID>4702</EventID><Level>3</Level>", Application);
        }

        [Theory]
        [InlineData("<Event>")]
        [InlineData("<Event><System><TimeCreated SystemTime='never'/></System></Event><Event><System><TimeCreated SystemTime='never'/></System></Event>")]
        public void UnreadableChannel_ReportsErrorWith4701AndSavesNoState(string channel)
        {
            // "<Event>" makes XElement.Parse throw in the reader's constructor. The second input
            // parses, but Ticks fails on 'never' when the first ReadEvent evaluates Matches.
            File.WriteAllText(ChannelFile, channel);
            Run(new ListCollector());

            // Level 2 is how an Error is stored.
            Assert.Contains("<EventID>4701</EventID><Level>2</Level>", Application);
            Assert.False(File.Exists(StatePath));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SavedEndTimeInTheFutureOrUnreadable_FallsBackToTheLookbackWindow(bool future)
        {
            File.WriteAllText(ChannelFile, Event(100, DateTime.UtcNow.AddDays(-3)));
            // A saved end time one day ahead, or one that cannot be parsed.
            File.WriteAllText(StatePath, CHANNEL + "#" + (future ? DateTime.Now.AddDays(1).ToString("o") : "not a date"));
            var collector = new ListCollector();
            Run(collector);

            // The three-day-old event is expected to come back through the lookback window.
            Assert.Single(collector.Records);
        }

        [Fact]
        public void ReadList_ReturnsNullForAKeyTheSettingsDoNotHold()
        {
            // This passes even when the settings file is absent, since ReadList returns null then
            // as well.
            Assert.Null(TaConfigurationFile.Instance.ReadList<EventFilterOption>("providers.Missing.filters"));
        }

        /// <summary>
        /// One scheduled run, of a new provider unless the service's loaded one is given.
        /// </summary>
        private WindowsPerformanceProvider Run(ListCollector collector, WindowsPerformanceProvider provider = null)
        {
            provider = provider ?? new WindowsPerformanceProvider();
            provider.CollectNewDataClasses(new ProviderStateFile(StatePath), collector);
            return provider;
        }

        /// <summary>
        /// One record as wevtutil prints it; the incident time is the recorded time unless given.
        /// </summary>
        private static string Event(int id, DateTime recorded, string data = "", string incident = null)
        {
            // The events namespace is kept, as wevtutil prints it. Each record ends with a
            // newline, and the reader wraps the whole file in <Events>, so concatenated records
            // parse as siblings.
            return "<Event xmlns='http://schemas.microsoft.com/win/2004/08/events/event'><System><EventID>" + id
                + "</EventID><Level>2</Level><TimeCreated SystemTime='" + recorded.ToString("o") + "'/><Channel>" + CHANNEL
                + "</Channel></System><EventData><Data Name='IncidentTimeUtc'>" + (incident ?? recorded.ToString("o"))
                + "</Data>" + data + "</EventData></Event>\n";
        }

        /// <summary>
        /// Keeps every record it receives and ignores checkDuplicates, so a duplicate would show up
        /// in the counts.
        /// </summary>
        private class ListCollector : IDataClassCollector
        {
            public List<WindowsPerformanceDataClass> Records { get; } = new List<WindowsPerformanceDataClass>();

            public void Collect(Provider provider, DataClass dataClass, bool checkDuplicates)
            {
                // The cast throws InvalidCastException if the provider hands over any other record
                // type.
                Records.Add((WindowsPerformanceDataClass)dataClass);
            }
        }
    }
}
