using System.Diagnostics.CodeAnalysis;
using NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Config
{
    /// <summary>
    /// Represents DF Server Database.
    /// </summary>
    public class DFFederation
    {
        /// <summary>
        /// Represents a federation of DF Server database
        /// </summary>
        public class FederationItem
        {
            /// <summary>
            /// Gets or sets the GUID of the federation
            /// </summary>
            public string FederationId { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether this federation is the federation master.
            /// </summary>
            public bool FederationMaster { get; set; }

            /// <summary>
            /// Gets or sets the list which contains the GUIDs to the federated Test Data Management
            /// </summary>
            public System.Collections.Generic.List<string> Members { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether the federation item was available at the last federation test or not
            /// </summary>
            public bool LastCheckState { get; set; }

            /// <summary>
            /// Initializes a new instance of the FederationItem class
            /// </summary>
            [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Legacy code")]
            public FederationItem()
            {
                // Members starts as an empty list, never null. An empty FederationId means it has
                // not been set yet.
                FederationId = string.Empty;
                FederationMaster = false;
                Members = new System.Collections.Generic.List<string>();
                LastCheckState = false;
            }
        }
    }
}
