using System;
using System.Collections.Generic;
using System.Reflection;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using IXVEVO.TouchpointAnalyticsClient.Providers.WindowsPerformanceProvider;
using log4net.Config;
using Newtonsoft.Json;

namespace Example
{
    /// <summary>
    /// Does the service's part: runs one collection of the provider and prints what it collected.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            BasicConfigurator.Configure(log4net.LogManager.GetRepository(Assembly.GetEntryAssembly()));
            var provider = new WindowsPerformanceProvider();
            var stateFile = new ProviderStateFile(args.Length > 0 ? args[0] : "WindowsPerformance.state");
            provider.CollectNewDataClasses(stateFile, new PrintingCollector());
            Console.WriteLine("DataClassCollected: " + provider.DataClassCollected);
        }

        /// <summary>
        /// Prints one line a record, and drops a record equal to one it already has when asked to.
        /// </summary>
        private class PrintingCollector : IDataClassCollector
        {
            private readonly HashSet<DataClass> _records = new HashSet<DataClass>();

            public void Collect(Provider provider, DataClass dataClass, bool checkDuplicates)
            {
                if (!_records.Add(dataClass) && checkDuplicates)
                {
                    return;
                }
                Console.WriteLine(string.Join(" ",
                    dataClass.GetType().GetCustomAttribute<DataClassKeyAttribute>().Key,
                    dataClass.ClassVersion,
                    dataClass.DateTime.ToString("o"),
                    JsonConvert.SerializeObject(dataClass)));
            }
        }
    }
}
