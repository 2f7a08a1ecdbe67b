using System.Diagnostics.CodeAnalysis;
using NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Config
{
    /// <summary>
    /// Represents a custom property.
    /// </summary>
    public class DFCustomProperty
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public DFCustomProperty()
        {
            // NotApplicable means no type has been chosen yet.
            Name = string.Empty;
            DataType = DFPropertyDataType.NotApplicable;
        }

        /// <summary>
        /// Gets or sets the custom property name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the custom property data type.
        /// </summary>
        public DFPropertyDataType DataType { get; set; }
    }
}
