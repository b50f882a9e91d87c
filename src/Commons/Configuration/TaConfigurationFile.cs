using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Configuration
{
    /// <summary>
    /// The settings file, TaConfiguration.json beside the service's binaries.
    /// </summary>
    public class TaConfigurationFile
    {
        private const string FILE_NAME = "TaConfiguration.json";

        public static TaConfigurationFile Instance { get; } = new TaConfigurationFile();

        /// <summary>
        /// Reads the file anew and returns the list found under the dotted key.
        /// </summary>
        /// <param name="key">A path into the JSON, for example providers.WindowsPerformance.filters</param>
        /// <returns>The list, or null when the file is missing or not JSON, or the key is absent</returns>
        public List<T> ReadList<T>(string key)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FILE_NAME);
            if (!File.Exists(path))
            {
                return null;
            }
            try
            {
                return JObject.Parse(File.ReadAllText(path)).SelectToken(key)?.ToObject<List<T>>();
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
