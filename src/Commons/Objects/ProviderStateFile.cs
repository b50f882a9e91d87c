using System.IO;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// The file where a provider keeps its state between runs.
    /// </summary>
    public class ProviderStateFile
    {
        private readonly string _path;

        public ProviderStateFile(string path)
        {
            _path = path;
        }

        /// <summary>
        /// The saved state, or null when the file doesn't exist
        /// </summary>
        public string ReadFile()
        {
            return File.Exists(_path) ? File.ReadAllText(_path) : null;
        }

        /// <summary>
        /// Replaces the saved state
        /// </summary>
        public void WriteFile(string text)
        {
            File.WriteAllText(_path, text);
        }
    }
}
