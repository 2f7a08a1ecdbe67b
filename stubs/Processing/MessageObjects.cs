// Stand-in for the outside processing library: the message objects that src/ uses.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using NationalInstruments.TDM.Processing.Common.Configuration;

namespace NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects
{
    public enum TDMServerInstanceType
    {
        DataService,
        DataFiner_SearchEngine,
        DataFiner_DataProcessing,
        DataFiner_Federation
    }

    public enum DFAdaptorType
    {
        MySql,
        SqlServer
    }

    public enum DFPropertyDataType
    {
        NotApplicable
    }

    public enum DFHierarchyType
    {
        Default_YearModel,
        Default_YearAuthorModel,
        UserDefined
    }

    public enum DPPExportConflictStrategy
    {
        AutoVersion
    }

    public enum DFScheduledInterval
    {
        Hourly
    }

    public enum DFScheduledWeekday
    {
        Monday
    }

    /// <summary>
    /// Coarse state of a server. The instance status codes cast into it share these values.
    /// </summary>
    public enum ServerStatus
    {
        Started = 0x01,
        Paused = 0x02,
        Stopped = 0x04,
        Busy = 0x08
    }

    /// <summary>
    /// Detailed state of a server: the instance status codes are cast into it as they are.
    /// </summary>
    public enum DFDetailedStatus : uint
    {
    }

    public enum JobType
    {
        LoadDataJob,
        StatCalcJob,
        VandVJob,
        ExportJob,
        AnalysisJob
    }

    /// <summary>
    /// A Guid carried as its string.
    /// </summary>
    public class GuidString
    {
        private readonly string _value;

        public GuidString(Guid id)
        {
            _value = id.ToString();
        }

        public override string ToString()
        {
            return _value;
        }
    }

    /// <summary>
    /// Public view of one server instance.
    /// </summary>
    public class DFInstanceInfo
    {
        public GuidString EnvironmentId { get; set; }

        public TDMServerInstanceType InstanceType { get; set; }

        public DatabaseType DbType { get; set; }

        public string DatabaseName { get; set; }

        public string ConnectionString { get; set; }

        public bool IndexesFis { get; set; }
    }

    public enum ArgumentType
    {
        String,
        Double,
        Int,
        Bool
    }

    /// <summary>
    /// One typed job argument.
    /// </summary>
    public class Argument
    {
        public Argument(string value) : this(ArgumentType.String, value)
        {
        }

        public Argument(double value) : this(ArgumentType.Double, value)
        {
        }

        public Argument(int value) : this(ArgumentType.Int, value)
        {
        }

        /// <summary>
        /// Brings the value to the CLR type of its argument type, as JSON reads whole numbers as
        /// Int64.
        /// </summary>
        [JsonConstructor]
        internal Argument(ArgumentType type, object value)
        {
            Type = type;
            switch (type)
            {
                case ArgumentType.Double:
                    Value = Convert.ToDouble(value);
                    break;
                case ArgumentType.Int:
                    Value = Convert.ToInt32(value);
                    break;
                case ArgumentType.Bool:
                    Value = Convert.ToBoolean(value);
                    break;
                default:
                    Value = value == null ? null : Convert.ToString(value);
                    break;
            }
        }

        public ArgumentType Type { get; private set; }

        public object Value { get; private set; }
    }

    /// <summary>
    /// Named job arguments, in the order they were added.
    /// </summary>
    public class ArgumentCollection
    {
        public ArgumentCollection()
        {
            Items = new Dictionary<string, Argument>();
        }

        [JsonProperty]
        public Dictionary<string, Argument> Items { get; private set; }

        public void Add(string name, Argument value)
        {
            Items.Add(name, value);
        }

        public void Add(string name, string value)
        {
            Add(name, new Argument(value));
        }

        public void Add(string name, int value)
        {
            Add(name, new Argument(value));
        }

        public void Add(string name, bool value)
        {
            Add(name, new Argument(ArgumentType.Bool, value));
        }

        public string SerializeToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    /// <summary>
    /// A job of a processing chain.
    /// </summary>
    public class JobRef
    {
        public JobRef(Guid id)
        {
            Id = id;
            Arguments = new ArgumentCollection();
            DataLinks = new List<string>();
        }

        public Guid Id { get; private set; }

        public string Name { get; set; }

        public string AdaptorType { get; set; }

        public JobType Type { get; set; }

        public ArgumentCollection Arguments { get; set; }

        public string MainFile { get; set; }

        public List<string> DataLinks { get; set; }

        /// <summary>
        /// Sets the argument, replacing one of the same name.
        /// </summary>
        public void AddArgument(string name, Argument argument)
        {
            Arguments.Items[name] = argument;
        }
    }

    /// <summary>
    /// A batch of jobs with its own arguments.
    /// </summary>
    public class BatchRef
    {
        public BatchRef()
        {
            Arguments = new ArgumentCollection();
        }

        public ArgumentCollection Arguments { get; private set; }

        /// <summary>
        /// Sets the argument, replacing one of the same name.
        /// </summary>
        public void AddArgument(string name, Argument argument)
        {
            Arguments.Items[name] = argument;
        }
    }

    /// <summary>
    /// The values of one file that a processing chain runs on.
    /// </summary>
    public class ProcessingArguments
    {
        public string DataPlugin { get; set; }

        public long FileViewId { get; set; }

        public string Path { get; set; }

        public string ExportRootPath { get; set; }

        public string ExportRelativePath { get; set; }

        public string ExportFileName { get; set; }

        public int ExportConflictStrategy { get; set; }
    }
}

namespace NationalInstruments.TDM.Processing.MessageLibrary.TDM_IndexingServices
{
    public enum DataAreaType
    {
        UserDefined
    }
}
