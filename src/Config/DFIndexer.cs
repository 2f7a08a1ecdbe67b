/*
 * Indexing settings and the two schedule types. DFIndexer holds plain defaults such as four
 * parallel indexers and a 5000 ms per-file timeout. DFIndexOptimizationSchedule and
 * DFScheduledIndexer keep a local DateTime start time and convert it to and from seconds in USI
 * time through the shared TimeConverter, so stored seconds and StartTime describe the same
 * instant.
 */
using System;
using NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Config
{
    public class DFIndexer
    {
        public DFIndexer()
        {
            // Default degree of parallelism is 4; ConfigDPP raises FileTimeoutInMilliseconds
            // afterwards.
            ParallelIndexer = 4;
            FileTimeoutInMilliseconds = 5000;
            FileNotifications = false;
            IdleTimeInSeconds = 0;
            DeferredDeletionEnabled = false;
            DeferredIndexingEnabled = false;
            DeferredIndexingTimeInSeconds = 20;
        }

        public int ParallelIndexer { get; set; }

        public int FileTimeoutInMilliseconds { get; set; }

        public bool FileNotifications { get; set; }

        public int IdleTimeInSeconds { get; set; }

        public bool DeferredDeletionEnabled { get; set; }

        public bool DeferredIndexingEnabled { get; set; }

        public int DeferredIndexingTimeInSeconds { get; set; }
    }

    /// <summary>
    /// Enabled by default, repeating every 8 weeks from a Saturday start time.
    /// </summary>
    public class DFIndexOptimizationSchedule
    {
        public DFIndexOptimizationSchedule()
        {
            Enabled = true;
            WeeksRecurringInterval = 8;
            // Walks back from the current local date to the latest Saturday, today included, at
            // most six steps. On a Tuesday it steps Monday, Sunday, Saturday, and StartTime
            // becomes that Saturday at 09:00:00.
            var tmpDate = DateTime.Now;
            while(tmpDate.DayOfWeek != DayOfWeek.Saturday)
            {
                tmpDate = tmpDate.AddDays(-1);
            }
            StartTime = new DateTime(tmpDate.Year, tmpDate.Month, tmpDate.Day, 9, 0, 0);
        }
        public bool Enabled { get; set; }

        public DateTime StartTime { get; set; }

        public int WeeksRecurringInterval { get; set; }

        public long GetUsiTimeSecondsFromStartTime()
        {
            return NationalInstruments.TDM.Processing.Utils.Utils.TimeConverter.GetUsiTimeSecondsFromDateTime(StartTime);
        }

        /// <summary>
        /// Inverse of GetUsiTimeSecondsFromStartTime; passing its result back restores StartTime
        /// through the same converter.
        /// </summary>
        public void SetStartTimeFromUsiTime(long seconds)
        {
            StartTime = NationalInstruments.TDM.Processing.Utils.Utils.TimeConverter.GetDateTimeFromUsiTimeSeconds(seconds);
        }
    }

    public class DFScheduledIndexer
    {
        /// <summary>
        /// Defaults to an enabled hourly schedule on Monday whose StartTime is the moment of
        /// construction, so two default instances usually differ in StartTime.
        /// </summary>
        public DFScheduledIndexer()
        {
            Interval = DFScheduledInterval.Hourly;
            StartTime = DateTime.Now;
            Weekday = DFScheduledWeekday.Monday;
            Enabled = true;
        }

        public DFScheduledInterval Interval { get; set; }

        public DateTime StartTime { get; set; }

        public DFScheduledWeekday Weekday { get; set; }

        public bool Enabled { get; set; }

        public long GetUsiTimeSecondsFromStartTime()
        {
            return NationalInstruments.TDM.Processing.Utils.Utils.TimeConverter.GetUsiTimeSecondsFromDateTime(StartTime);
        }

        public void SetStartTimeFromUsiTime(long seconds)
        {
            StartTime = NationalInstruments.TDM.Processing.Utils.Utils.TimeConverter.GetDateTimeFromUsiTimeSeconds(seconds);
        }
    }
}
