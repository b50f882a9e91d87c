/*
 * Checks the record's JSON shape and its equality, with no event store or settings file involved.
 * The JSON must hold only keys named by numbers, and equality and hashing must ignore the time
 * while still counting other fields such as DPath.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.WindowsPerformanceProvider.Tests
{
    /// <summary>
    /// The record as the service sends and compares it.
    /// </summary>
    public class WindowsPerformanceDataClassTests
    {
        [Fact]
        public void Json_HoldsExactlyTheKeysOneToTwentyTwo()
        {
            JObject json = JObject.Parse(JsonConvert.SerializeObject(new WindowsPerformanceDataClass { DateTime = DateTime.Now }));

            // Assert.Equal on two sequences compares them in order, so the keys must be exactly
            // "1" to "22", in that order, with no extra key.
            Assert.Equal(Enumerable.Range(1, 22).Select(key => key.ToString()), json.Properties().Select(property => property.Name));
        }

        [Fact]
        public void Records_DifferingOnlyInDateTime_AreEqualAndHashAlike()
        {
            var first = new WindowsPerformanceDataClass { DateTime = DateTime.Now, WinEventID = 100, Name = "boot" };
            var second = new WindowsPerformanceDataClass { DateTime = DateTime.Now.AddDays(-1), WinEventID = 100, Name = "boot" };

            // The two records differ only in DateTime, a day apart, yet must be equal and give the
            // same hash code.
            Assert.Equal(first, second);
            Assert.Equal(first.GetHashCode(), second.GetHashCode());
            // Changing DPath alone is enough to break equality.
            second.DPath = "C:\\boot";
            Assert.NotEqual(first, second);
        }
    }
}
