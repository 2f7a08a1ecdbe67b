using System;
using NationalInstruments.TDM.Processing.Utils.Utils;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Config
{
    /// <summary>
    /// Class representing backup schedule
    /// </summary>
    public class DFBackupSchedule
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DFBackupSchedule()
        {
            this.Enabled = false;
            // The default interval is 8 weeks. Zero must never reach ComputeNextScheduledTime,
            // because it divides by the interval.
            this.WeeksRecurringInterval = 8;
            
            // Steps back to the most recent Saturday, which is today if today is Saturday. There
            // are at most six steps.
            var startTime = DateTime.Now;
            while (startTime.DayOfWeek != DayOfWeek.Saturday)
            {
                startTime = startTime.AddDays(-1);
            }

            // Sets the time to 10:00. The new DateTime has Kind Unspecified, and
            // ComputeNextScheduledTime treats that as UTC when it converts to local time.
            this.StartTime = new DateTime(startTime.Year, startTime.Month, startTime.Day, 10, 0, 0);
            this.BackupPath = string.Empty;
        }

        /// <summary>
        /// Backup enabled
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Backup start time
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Recurring interval (in weeks)
        /// </summary>
        public int WeeksRecurringInterval { get; set; }

        /// <summary>
        /// Backup path
        /// </summary>
        public string BackupPath { get; set; }

        /// <summary>
        /// Gets start time as usi time seconds
        /// </summary>
        /// <returns>Start time</returns>
        public long GetUsiTimeSecondsFromStartTime()
        {
            // The conversion is done by TimeConverter, and its epoch and DateTimeKind handling
            // apply.
            return TimeConverter.GetUsiTimeSecondsFromDateTime(this.StartTime);
        }

        /// <summary>
        /// Sets start time from usi time
        /// </summary>
        /// <param name="seconds">USI time</param>
        public void SetStartTimeFromUsiTime(long seconds)
        {
            // Replaces StartTime completely, including its Kind.
            this.StartTime = TimeConverter.GetDateTimeFromUsiTimeSeconds(seconds);
        }
    }
}
