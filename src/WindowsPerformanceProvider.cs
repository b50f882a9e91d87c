using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using System.Diagnostics;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.WindowsPerformanceProvider
{
    /// <summary>
    /// On each run, every configured channel is read from its last saved end time up to now. Each
    /// matching event becomes one WindowsPerformanceDataClass, and the end times are saved as
    /// channel#time lines.
    /// </summary>
    public class WindowsPerformanceProvider : Provider
    {
        /// <summary>
        /// Holds one channel#endTime line per channel processed in the current run. It is emptied
        /// when a run starts, AddToState adds to it and WriteStates saves it in one go.
        /// </summary>
        private readonly List<string> _newState = new List<string>();

        /// <summary>
        /// Separates the channel name from the end time in state lines. A channel name that
        /// contains '#' would be split at that character when read back.
        /// </summary>
        private const char STATE_FILE_SEPARATOR = '#';
        private static readonly ILog LOG = LogManager.GetLogger(typeof(WindowsPerformanceProvider));
        private const string LINE_FORMAT = "{0}{1}{2}";

        /// <summary>
        /// WindowsPerformance is the name of this provider
        /// </summary>
        public override string Name
        {
            get 
            {
                return "WindowsPerformance"; 
            }
        }

        /// <summary>
        /// WindowsPerformanceDataClass is the format for the WindowsPerformance data
        /// </summary>
        public override Type DataClassType
        {
            get 
            {
                return typeof(WindowsPerformanceDataClass);
            }
        }

        /// <summary>
        /// DefaultErrorCode for the WindowsPerformance provider is 4700
        /// </summary>
        public override WindowsEventCodes DefaultErrorCode
        {
            get { return WindowsEventCodes.WindowsPerformance_Failed; }
        }

        /// <summary>
        /// This method collects new data classes and inserts them with the data class collector object
        /// </summary>
        /// <param name="stateFile">State file with information about the last scan</param>
        /// <param name="dataClassCollector">Data class collector object</param>
        public override void CollectNewDataClasses(ProviderStateFile stateFile, IDataClassCollector dataClassCollector)
        {
            try
            {
                // A null list means the configuration could not be read. No channel is read and
                // the state file is left as it was.
                List<EventFilterOption> eventConfigs = ReadFilterConfiguration();

                if (eventConfigs != null)
                {
                    _newState.Clear();
                    foreach (EventFilterOption eventConfig in eventConfigs)
                    {
                        CollectChannelDataClasses(dataClassCollector, eventConfig, stateFile);
                    }

                    // State is written only after every channel is done. An exception escaping any
                    // channel goes to the catch below before this line, so no end time is saved
                    // and the next run reads the same windows again.
                    WriteStates(stateFile, _newState);
                }
                else
                {
                    LOG.Error("Channel Configuration file is not valid for '" + Name + "'");
                }
            }
            catch (Exception e)
            {
                var exceptionMessage = "Unable to collect Info for '" + Name + "'";

                LOG.Error(exceptionMessage, e);
                EventLogUtils.WriteEntryInEvents(
                    string.Format("{0}: {1}", exceptionMessage, e.ToString()),
                    EventLogEntryType.Error,
                    WindowsEventCodes.WindowsPerformance_CollectNewDataClasses);
            }
        }

        /// <summary>
        /// This method write new states
        /// </summary>
        /// <param name="stateFile">ProviderStateFile</param>
        /// <param name="states">List<string></param>
        protected void WriteStates(ProviderStateFile stateFile, List<string> states)
        {
            // Joins the lines with Environment.NewLine and no trailing separator, matching the
            // split in ReadLastDate. An empty list saves an empty string.
            this.SaveInProviderState(stateFile, states.Aggregate(string.Empty, (total, next) => total + (total != "" ? Environment.NewLine : "") + next));
        }

        /// <summary>
        /// This method reads the provider configuration
        /// </summary>
        /// <returns>List of eventConfig</returns>
        protected virtual List<EventFilterOption> ReadFilterConfiguration()
        {
            // The configuration key is "providers.WindowsPerformance.filters".
            return TaConfigurationFile.Instance.ReadList<EventFilterOption>("providers." + Name + ".filters");
        }

        /// <summary>
        /// This method collects a specific event type, need to add the last collected state
        /// </summary>
        /// <param name="collector">The collector use to send data</param>
        /// <param name="config">Information about one event type need to be collect information</param>
        /// <param name="stateFile">The state file with the last collected information</param>
        private void CollectChannelDataClasses(IDataClassCollector collector, EventFilterOption config, ProviderStateFile stateFile)
        {
            DateTime? lastStartDate = ReadLastDate(config.ChannelName, stateFile);
            DateTime endDate = DateTime.Now;
            if (!lastStartDate.HasValue)
            {
                // First run for this channel: start LookbackDays before now, so a value of 7 gives
                // a seven-day window.
                lastStartDate = endDate.AddDays(config.LookbackDays * -1);
            }
            // A saved time later than now is discarded in favour of the look-back window, for
            // example after the clock was set back.
            if (lastStartDate.Value > endDate)
            {
                lastStartDate = DateTime.Now.AddDays(config.LookbackDays * -1);
            }
            // Both bounds are converted to UTC in round-trip ("o") form for the XPath SystemTime
            // comparison. Both comparisons are strict, so the window excludes its own end points.
            string dateTimeFilter = " TimeCreated[@SystemTime > '" + lastStartDate.Value.ToUniversalTime().ToString("o") + "' and @SystemTime < '" + endDate.ToUniversalTime().ToString("o") + "']";
            var query = config.Filter;
            // Only filters holding this placeholder are limited to the window. Any other filter
            // matches the whole channel on each run, bounded only by the recorded-time check
            // below.
            if (query.Contains("replaceme-datetime-filter"))
            {
                query = query.Replace("replaceme-datetime-filter", dateTimeFilter);
            }
            // The filter is written back to config because GetDataQuery builds the query from
            // config, not from this local.
            config.Filter = query;
            LOG.DebugFormat("channelName: " + config.ChannelName + " filter: " + query);
            CollectFromWindowsEventFile( collector, config, lastStartDate.Value, endDate);
            // The end time is recorded even when the channel could not be found or read, because
            // those exceptions are caught inside. That window is therefore not retried.
            AddToState(config.ChannelName, endDate, _newState);
        }

        /// <summary>
        /// This method add new lines to the state file
        /// </summary>
        /// <param name="channelName"></param>
        /// <param name="endDate"></param>
        /// <param name="statesStore"></param>
        protected void AddToState(string channelName, DateTime endDate, List<string> statesStore)
        {
            var newLine = string.Format(LINE_FORMAT, channelName, STATE_FILE_SEPARATOR, endDate.ToString("o"));
            statesStore.Add(newLine);
        }

        /// <summary>
        /// Returns false only when LoadNext reports no more events. If LoadNext throws, the error
        /// is logged, bOperationStatus is set to false and true is returned, so the loop keeps
        /// going and skips that step. If it throws again right after, the reader is taken as
        /// broken and the exception goes to the caller, so the loop can't run forever.
        /// </summary>
        private bool GetObjectIsValid(ref ProviderDataQuery query, ref bool bOperationStatus)
        {
            try
            {
                bOperationStatus = query.LoadNext();
                if (!bOperationStatus)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                LOG.Info(ex.Message);
                if (!bOperationStatus)
                {
                    throw;
                }
                bOperationStatus = false;
            }

            return true;
        }

        /// <summary>
        /// This method gets information about a channel and collects their events between the start date and the end date
        /// </summary>
        /// <param name="collector">Collector with the information about the machine and channel</param>
        /// <param name="config">Information about one channel need to be collected</param>
        /// <param name="startDateTime">Specific date to start reading</param>
        /// <param name="endDateTime">Specific date to end reading</param>
        private void CollectFromWindowsEventFile(IDataClassCollector collector, EventFilterOption config, DateTime startDateTime, DateTime endDateTime)
        {
            bool bOperationStatus = true;

            try
            {
                ProviderDataQuery query = GetDataQuery(config);
                // False here means the last LoadNext threw. Nothing is read for that step, and the
                // flag stays false until a LoadNext succeeds.
                while (GetObjectIsValid(ref query, ref bOperationStatus))
                {
                    if (!bOperationStatus)
                    {
                        continue;
                    }
                    try
                    {
                        DateTime eventDate = GetLocalIncidentTime(query);
                        DateTime eventRecordedDate = GetEventRecordedTime(query);

                        string providerChannel = query.ReadString("Channel");
                        // Events recorded after endDate are left out here. The next run starts
                        // from this endDate, so they are picked up then. Channel names are
                        // compared case-sensitively.
                        if (eventRecordedDate <= endDateTime && providerChannel == config.ChannelName)
                        {
                            // The record's DateTime is the incident time, while the window check
                            // above uses the recorded time.
                            WindowsPerformanceDataClass dataClass = new WindowsPerformanceDataClass()
                            {
                                DateTime = eventDate,
                                BPBT = query.ReadLong("BPBT"),
                                BPIT = query.ReadLong("BPIT"),
                                DDegTime = query.ReadLong("DDegTime"),
                                Degradation = query.ReadString("Degradation"),
                                DegTime = query.ReadLong("DegTime"),
                                DFName = query.ReadString("DFName"),
                                Diagnosis = query.ReadString("Diagnosis"),
                                DName = query.ReadString("DName"),
                                DTotalTime = query.ReadLong("DTotalTime"),
                                DVersion = query.ReadString("DVersion"),
                                FriendlyName = query.ReadString("FriendlyName"),
                                Level = query.ReadInt("Level"),
                                MPBT = query.ReadLong("MPBT"),
                                Name = query.ReadString("Name"),
                                ProductName = query.ReadString("ProductName"),
                                Publisher = query.ReadString("Publisher"),
                                Reason = query.ReadString("Reason"),
                                Scenario = query.ReadString("Scenario"),
                                TotalTime = query.ReadLong("TotalTime"),
                                Version = query.ReadString("Version"),
                                WinEventID = query.ReadInt("WinEventID"),
                                DPath = query.ReadString("DPath")
                            };

                            collector.Collect(this, dataClass, true);
                            this.DataClassCollected++;
                       }
                    }
                    catch (Exception ex)
                    {
                        EventLogUtils.WriteEntryInEvents(
                            string.Format("Exception While getting data from Provider-DataQuery '{0}': {1}", config.ChannelName, ex.Message),
                            EventLogEntryType.Warning,
                            WindowsEventCodes.WindowsPerformance_GettingDataFromQuery);
                    }
                }
            }
            catch (EventLogNotFoundException e)
            {
                LOG.WarnFormat("Error while reading the event logs for channel '{0}': {1}", config.ChannelName, e);
                EventLogUtils.WriteEntryInEvents(
                        string.Format("Error while reading the event logs for channel '{0}': {1}", config.ChannelName, e.ToString()),
                        EventLogEntryType.Warning,
                        WindowsEventCodes.WindowsPerformance_ReadingEventLog);
            }
            catch (UnauthorizedAccessException e)
            {
                LOG.WarnFormat("Unauthorized operation when reading a log file for channel '{0}': {1}", config.ChannelName, e);
                EventLogUtils.WriteEntryInEvents(
                        string.Format("Unauthorized operation when reading a log file for channel '{0}': {1}", config.ChannelName, e.ToString()),
                        EventLogEntryType.Warning,
                        WindowsEventCodes.WindowsPerformance_UnauthorizedOperation);
            }
        }

        /// <summary>
        /// This method gets the localTime from the event
        /// </summary>
        /// <param name="query">Provider DataQuery</param>
        /// <returns>Local Incident Time </returns>
        private DateTime GetLocalIncidentTime(ProviderDataQuery query)
        {
            string value = string.Empty;
            try
            {
                value = query.ReadString("IncidentTimeUtc");
                if (!string.IsNullOrEmpty(value))
                {
                    // DateTime.Parse uses the current culture. A value with a UTC marker or offset
                    // comes back converted to local time.
                    return DateTime.Parse(value);
                }
                else
                {
                    throw new Exception("Unable to get 'IncidentTimeUtc' from Data-Query");
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the empty case above, is rethrown as a plain Exception
                // holding the raw value and message. The caller's per-event catch handles it.
                throw new Exception(
                    "Error while getting 'IncidentTimeLocal'."
                    + "\n" + string.Format("IncidentTimeUtc : '{0}'", value)
                    + "\n" + string.Format("Exception : {0}", ex.Message)
                );
            }
        }

        /// <summary>
        /// This method gets the EventRecordedTime from the event
        /// </summary>
        /// <param name="query">Provider DataQuery</param>
        /// <returns>Provider EventRecordedTime</returns>
        private DateTime GetEventRecordedTime(ProviderDataQuery query)
        {
            string value = string.Empty;
            try
            {
                value = query.ReadString("DateTime");
                if (!string.IsNullOrEmpty(value))
                {
                    return DateTime.Parse(value);
                }
                else
                {
                    throw new Exception("Unable to get 'IncidentTimeUtc' from Data-Query");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(
                    "Error while getting event recorded 'DateTime'."
                    + "\n" + string.Format("Recorded : '{0}'", value)
                    + "\n" + string.Format("Exception : {0}", ex.Message)
                );
            }
        }
        
        /// <summary>
        /// This method reads the last state file and return last data class date that has been collected for a specific channel
        /// </summary>
        /// <param name="channelName">The channel to search in the last collected state</param>
        /// <param name="stateFile">The last state file</param>
        /// <returns>Date time of the last data  class collected or null if not </returns>
        protected DateTime? ReadLastDate(string channelName, ProviderStateFile stateFile)
        {
            string shortDate = null;

            string states = stateFile.ReadFile();
            if (states != null)
            {
                // Lines are split on Environment.NewLine, as WriteStates joins them. The first
                // line whose trimmed name matches exactly is used.
                string[] allLines = states.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string line in allLines)
                {
                    String[] tokens = line.Split(STATE_FILE_SEPARATOR);
                    if (tokens[0].Trim().Equals(channelName))
                    {
                        shortDate = tokens[1];
                        break;
                    }
                }
            }

            if (shortDate == null)
            {
                return null;
            }

            try
            {
                // An unreadable date is treated like a missing one, so the channel falls back to
                // the look-back window.
                return DateTime.Parse(shortDate);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// This method gets the event DataQuery
        /// </summary>
        /// <param name="config">Configurations to the event DataQuery</param>
        /// <returns>ProviderDataQuery</returns>
        protected virtual ProviderDataQuery GetDataQuery(EventFilterOption config)
        {
            // Virtual so the query source can be replaced, as ReadFilterConfiguration can be.
            LOG.DebugFormat("Reading channel {0} filter {1}", config.ChannelName, config.Filter);
            return new ProviderDataQuery(config);
        }
    }
}
