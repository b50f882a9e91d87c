using System;
using log4net.Core;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper
{
    /// <summary>
    /// Hands out log4net's loggers as ILog.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// The logger named after the type.
        /// </summary>
        public static ILog GetLogger(Type type)
        {
            return new Log(log4net.LogManager.GetLogger(type).Logger);
        }

        private class Log : LogImpl, ILog
        {
            public Log(ILogger logger) : base(logger)
            {
            }
        }
    }
}
