namespace IXVEVO.TouchpointAnalyticsClient.Commons
{
    /// <summary>
    /// Event IDs written to the Windows event log by the providers.
    /// </summary>
    public enum WindowsEventCodes
    {
        WindowsPerformance_Failed = 4700,
        WindowsPerformance_CollectNewDataClasses = 4701,
        WindowsPerformance_GettingDataFromQuery = 4702,
        WindowsPerformance_ReadingEventLog = 4703,
        WindowsPerformance_UnauthorizedOperation = 4704
    }
}
