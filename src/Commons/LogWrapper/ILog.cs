namespace IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper
{
    /// <summary>
    /// The service's logger: log4net's.
    /// </summary>
    public interface ILog : log4net.ILog
    {
    }
}
