using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces
{
    /// <summary>
    /// Receives the records a provider collects. The service hands it in.
    /// </summary>
    public interface IDataClassCollector
    {
        /// <summary>
        /// Takes one record of the provider.
        /// </summary>
        /// <param name="checkDuplicates">Drop the record when an equal one was already taken</param>
        void Collect(Provider provider, DataClass dataClass, bool checkDuplicates);
    }
}
