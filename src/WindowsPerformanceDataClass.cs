/*
 * Holds one Windows performance event as a data record that is serialized to JSON, with each
 * payload property under a short numeric key from "1" to "22". ClassVersion always reports "2.0".
 * Equals compares the 22 payload fields, and GetHashCode mixes in only those same fields, so two
 * records that are equal also get the same hash code. DateTime takes no part in either method, so
 * two events that differ only in time count as equal.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using Newtonsoft.Json;
using System;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.WindowsPerformanceProvider
{
    [DataClassKey("7.47")]
    public class WindowsPerformanceDataClass : DataClass
    {
        public override string ClassVersion
        {
            get
            {
                return "2.0";
            }
        }

        /// <summary>
        /// This has no JsonProperty attribute, unlike the payload fields. It is left out of Equals
        /// and GetHashCode, so for example it cannot tell apart two equal readings taken at
        /// different times.
        /// </summary>
        public override DateTime DateTime { get; set; }
        /// <summary>
        /// The numeric keys are the serialized names. Renumbering or reusing one changes the JSON
        /// that readers of this class receive.
        /// </summary>
        [JsonProperty("1")]
        public int WinEventID { get; set; }
        [JsonProperty("2")]
        public int Level { get; set; }
        [JsonProperty("3")]
        public long TotalTime { get; set; }
        [JsonProperty("4")]
        public long MPBT { get; set; }
        [JsonProperty("5")]
        public long BPBT { get; set; }
        [JsonProperty("6")]
        public long BPIT { get; set; }
        [JsonProperty("7")]
        public string Degradation { get; set; }
        [JsonProperty("8")]
        public long DegTime { get; set; }
        [JsonProperty("9")]
        public string Name { get; set; }
        [JsonProperty("10")]
        public string FriendlyName { get; set; }
        [JsonProperty("11")]
        public string ProductName { get; set; }
        [JsonProperty("12")]
        public string Publisher { get; set; }
        [JsonProperty("13")]
        public string Version { get; set; }
        [JsonProperty("14")]
        public string DName { get; set; }
        [JsonProperty("15")]
        public string DFName { get; set; }
        [JsonProperty("16")]
        public string DVersion { get; set; }
        [JsonProperty("17")]
        public long DTotalTime { get; set; }
        [JsonProperty("18")]
        public long DDegTime { get; set; }
        [JsonProperty("19")]
        public string Reason { get; set; }
        [JsonProperty("20")]
        public string Diagnosis { get; set; }
        [JsonProperty("21")]
        public string Scenario { get; set; }
        [JsonProperty("22")]
        public string DPath { get; set; }

        /// <summary>
        /// This method checks if two WindowsPerformance data classes are equal.
        /// </summary>
        /// <param name="other">DataClass to test equality with</param>
        /// <returns>Boolean whether the data classes are equal</returns>
        protected bool Equals(WindowsPerformanceDataClass other)
        {
            // static string.Equals compares ordinally and handles nulls: two nulls are equal,
            // while null and "" are not. Every numeric field is compared by value, and the &&
            // chain stops at the first mismatch.
            return WinEventID == other.WinEventID
            && Level == other.Level
            && TotalTime == other.TotalTime
            && MPBT == other.MPBT
            && BPBT == other.BPBT
            && BPIT == other.BPIT
            && string.Equals(Degradation, other.Degradation)
            && DegTime == other.DegTime
            && string.Equals(Name, other.Name)
            && string.Equals(FriendlyName, other.FriendlyName)
            && string.Equals(ProductName, other.ProductName)
            && string.Equals(Publisher, other.Publisher)
            && string.Equals(Version, other.Version)
            && string.Equals(DName, other.DName)
            && string.Equals(DFName, other.DFName)
            && string.Equals(DVersion, other.DVersion)
            && DTotalTime == other.DTotalTime
            && DDegTime == other.DDegTime
            && string.Equals(Reason, other.Reason)
            && string.Equals(Diagnosis, other.Diagnosis)
            && string.Equals(Scenario, other.Scenario)
            && string.Equals(DPath, other.DPath);
        }

        public override bool Equals(object obj)
        {
            // Ruling out null first keeps obj.GetType below from throwing.
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type check, not "is", so an instance of a subclass never equals a base
            // instance, even when all the fields match. It also makes the cast on the next line
            // safe.
            if (obj.GetType() != GetType()) return false;
            return this.Equals((WindowsPerformanceDataClass)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the repeated multiplication by 397 wrap around on overflow instead of
            // throwing when the build checks arithmetic. For example, a large hashCode times 397
            // simply overflows into another int.
            unchecked
            {
                // Each step multiplies the running value by 397 and then XORs in the next field.
                // This makes the result depend on field order, so swapping the values of two
                // fields usually changes the hash. A null string adds 0.
                var hashCode = WinEventID.GetHashCode();
                hashCode = (hashCode * 397) ^ Level.GetHashCode();
                // Version is mixed in here and again further down. Both uses read the same value,
                // so the hash still depends only on fields that Equals compares.
                hashCode = (hashCode * 397) ^ (Version != null ? Version.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ TotalTime.GetHashCode();
                hashCode = (hashCode * 397) ^ MPBT.GetHashCode();
                hashCode = (hashCode * 397) ^ BPBT.GetHashCode();
                hashCode = (hashCode * 397) ^ BPIT.GetHashCode();
                hashCode = (hashCode * 397) ^ (Degradation != null ? Degradation.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ DegTime.GetHashCode();
                hashCode = (hashCode * 397) ^ (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (FriendlyName != null ? FriendlyName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ProductName != null ? ProductName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Publisher != null ? Publisher.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Version != null ? Version.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DName != null ? DName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DFName != null ? DFName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DVersion != null ? DVersion.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ DTotalTime.GetHashCode();
                hashCode = (hashCode * 397) ^ DDegTime.GetHashCode();
                hashCode = (hashCode * 397) ^ (Reason != null ? Reason.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Diagnosis != null ? Diagnosis.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Scenario != null ? Scenario.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DPath != null ? DPath.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
