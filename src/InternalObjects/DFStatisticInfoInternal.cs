using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using NationalInstruments.TDM.Processing.Utils;


namespace NationalInstruments.TDM.DataFinder.SharedObjects.InternalObjects
{
    /// <summary>
    /// Represents DF Server statistics.
    /// </summary>
    public class DFStatisticInfoInternal
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        [JsonConstructor]
        public DFStatisticInfoInternal()
        {
            // DateTime.MinValue stands for "never happened" or "not scheduled" in every time
            // field.
            CompletelyIndexedSearchAreasCount = 0;
            LastBackupFolder = string.Empty;
            LastBackupTime = DateTime.MinValue;
            LastCompleteIndexingTime = DateTime.MinValue;
            LastOptimizationTime = DateTime.MinValue;
            NextScheduledBackupTime = DateTime.MinValue;
            NextScheduledOptimizationTime = DateTime.MinValue;
            TotalSearchAreasCount = 0;
        }

        /// <summary>
        /// Completely indexed search areas count
        /// </summary>
        public int CompletelyIndexedSearchAreasCount { get; set; }
        
        /// <summary>
        /// Total search areas count
        /// </summary>
        public int TotalSearchAreasCount { get; set; }
        
        /// <summary>
        /// Last completely indexing time
        /// </summary>
        public DateTime LastCompleteIndexingTime { get; set; }
        
        /// <summary>
        /// Last automatic backup time
        /// </summary>
        public DateTime LastBackupTime { get; set; }
        
        /// <summary>
        /// Last automatic backup folder
        /// </summary>
        public string LastBackupFolder { get; set; }

        /// <summary>
        /// Next scheduled backup time
        /// </summary>
        public DateTime NextScheduledBackupTime { get; set; }

        /// <summary>
        /// Last index optimization time
        /// </summary>
        public DateTime LastOptimizationTime { get; set; }

        /// <summary>
        /// Next scheduled optimization time
        /// </summary>
        public DateTime NextScheduledOptimizationTime { get; set; }

        /// <summary>
        /// Returns the first occurrence at or after now of startTime plus whole multiples of the
        /// interval. lastTime is not used. A weeksRecurringInterval of 0 makes intervalSeconds 0
        /// and throws DivideByZeroException.
        /// </summary>
        private DateTime ComputeNextScheduledTime(DateTime startTime, DateTime lastTime, int weeksRecurringInterval)
        {
            DateTime timeNow = DateTime.Now;

            // Inputs that are not Local are converted, so the comparison with DateTime.Now uses
            // the same clock. An Unspecified value is treated as UTC by ConvertTime.
            if (startTime.Kind != DateTimeKind.Local)
            {
                startTime = TimeZoneInfo.ConvertTime(startTime, TimeZoneInfo.Local);
            }
            
            // A start time still in the future is returned unchanged, even if it lies more than
            // one interval ahead.
            if (startTime >= timeNow)
            {
                return startTime;
            }
            else
            {
                // Example: an interval of 8 weeks is 8 × 7 × 86400 = 4,838,400 seconds.
                long intervalSeconds = (long)new TimeSpan(weeksRecurringInterval * 7, 0, 0, 0).TotalSeconds;
                // Example: a start 10 weeks ago with an 8-week interval gives 1 elapsed interval,
                // then 2 after the increment, so the result is 16 weeks after the start, 6 weeks
                // from now.
                var diff = timeNow.Subtract(startTime);
                long diffTillNow = (long)diff.TotalSeconds;
                
                // scheduled time in the past
                long result = diffTillNow / intervalSeconds;
                
                // next time after now
                result++;

                // Because the division truncates, a start exactly N intervals ago still moves
                // forward by a full interval.
                return startTime.AddSeconds(result * intervalSeconds);
            }
        }

        /// <summary>
        /// Computes next scheduled optimization time based on settings
        /// </summary>
        /// <param name="startTime">Start time</param>
        /// <param name="weeksRecurringInterval">Recurring interval (in weeks)</param>
        public void ComputeNextScheduledOptimizationTime(DateTime startTime, int weeksRecurringInterval)
        {
            // The next time depends only on startTime, the interval and the current time. The last
            // optimization time has no effect on it.
            var nextTime = ComputeNextScheduledTime(startTime, this.LastOptimizationTime, weeksRecurringInterval);
            this.NextScheduledOptimizationTime = nextTime;
        }

        /// <summary>
        /// Computes next scheduled backup time based on settings
        /// </summary>
        /// <param name="startTime">Start time</param>
        /// <param name="weeksRecurringInterval">Recurring interval (in weeks)</param>
        /// <param name="lastBackupFolder">Last backup folder</param>
        public void ComputeNextScheduledBackupTime(DateTime startTime, int weeksRecurringInterval, string lastBackupFolder)
        {
            // The next time is computed from startTime and the current time. LastBackupTime is
            // passed but does not change the result.
            var nextTime = ComputeNextScheduledTime(startTime, this.LastBackupTime, weeksRecurringInterval);
            this.NextScheduledBackupTime = nextTime;
            // Records the folder given by the caller. It is stored together with the new next
            // time.
            this.LastBackupFolder = lastBackupFolder;
        }

        /// <summary>
        /// Returns a JSON format of this object.
        /// </summary>
        /// <returns>JSON formatted string.</returns>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Parameter.")]
        public string ToJson()
        {
            // Dates are written with the DateTimeKind set on them. ComputeNextScheduledTime
            // produces local times.
            return TdmJsonInternalConverter.SerializeObject(this);
        }

        /// <summary>
        /// Constructs and populates a DFStatisticInfoInternal from a JSON string.
        /// </summary>
        /// <param name="jsonString">The JSON string.</param>
        /// <returns>An object populated with the properties of the passed-in JSON string.</returns>
        public static DFStatisticInfoInternal NewFromJson(string jsonString)
        {
            return TdmJsonInternalConverter.DeserializeObject<DFStatisticInfoInternal>(jsonString);
        }
    }
}
