using System;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// A plug-in that the service loads and asks, on a schedule, for new records.
    /// </summary>
    public abstract class Provider
    {
        /// <summary>
        /// The provider's name, also its key in the settings file
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// The type of the records it collects
        /// </summary>
        public abstract Type DataClassType { get; }

        /// <summary>
        /// The event ID of its failures
        /// </summary>
        public abstract WindowsEventCodes DefaultErrorCode { get; }

        /// <summary>
        /// How many records it has handed to the collector
        /// </summary>
        public int DataClassCollected { get; set; }

        /// <summary>
        /// Collects the records that are new since the state file's state
        /// </summary>
        public abstract void CollectNewDataClasses(ProviderStateFile stateFile, IDataClassCollector dataClassCollector);

        /// <summary>
        /// Saves the provider's state for the next run
        /// </summary>
        protected void SaveInProviderState(ProviderStateFile stateFile, string state)
        {
            stateFile.WriteFile(state);
        }
    }
}
