/*
 * Hierarchy-server settings and the list of hierarchy models it can serve. The server starts with
 * ASAM and web access on, a naming service at localhost port 2809 and no models. Callers fill the
 * list with InitializeDefaultHierarchyModels or with user-defined models from the factory methods.
 * Exactly which model is active rests on the Enabled flags: SetHierarchyModelActive rewrites them
 * by type and GetActiveHierarchyModel returns the first enabled one. FEDFederationServer extends
 * these settings with a CORBA string.
 */
using System.Collections.Generic;
using System.IO;
using NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Config
{
    public class DFHierarchyServer
    {
        public DFHierarchyServer()
        {
            AsamEnabled = true;
            WebEnabled = true;
            NamingServiceServer = "localhost";
            NamingServicePort = 2809;
            ServerParameters = string.Empty;
            HierarchyModels = new List<HierarchyModel>();
        }

        public bool AsamEnabled { get; set; }

        public bool WebEnabled { get; set; }

        public string NamingServiceServer { get; set; }

        public int NamingServicePort { get; set; }

        public string ServerParameters { get; set; }

        public List<HierarchyModel> HierarchyModels { get; set; }

        /// <summary>
        /// One hierarchy model; a new instance is disabled, of Default_YearModel type, protected
        /// and has empty names.
        /// </summary>
        public class HierarchyModel
        {
            public HierarchyModel()
            {
                Enabled = false;
                Type = DFHierarchyType.Default_YearModel;
                Name = string.Empty;
                Filename = string.Empty;
                HierarchyFilename = string.Empty;
                Protected = true;
            }

            public bool Enabled { get; set; }

            public DFHierarchyType Type { get; set; }

            public string Name { get; set; }

            public string Filename { get; set; }

            public string HierarchyFilename { get; set; }

            public bool Protected { get; set; }

            /// <summary>
            /// The only factory that returns an enabled model; it stays protected and has an empty
            /// Name from the constructor.
            /// </summary>
            public static HierarchyModel GetDefaultYearModelHierarchy()
            {
                return new HierarchyModel
                {
                    Enabled = true,
                    Type = DFHierarchyType.Default_YearModel,
                    Filename = "defaultmodel.asamconfig"
                };
            }

            /// <summary>
            /// Returned disabled and protected, with an empty Name.
            /// </summary>
            public static HierarchyModel GetDefaultYearAuthorModelHierarchy()
            {
                return new HierarchyModel
                {
                    Type = DFHierarchyType.Default_YearAuthorModel,
                    Filename = "defaultauthormodel.asamconfig"
                };
            }

            /// <summary>
            /// Builds an enabled-false, unprotected model from the file's base name. For fileName
            /// "C:\models\plant.xml" and a blank displayName: Name "plant", Filename
            /// "plant.asamconfig", HierarchyFilename "plant.dfh". A non-blank displayName replaces
            /// only Name.
            /// </summary>
            public static HierarchyModel GetUserDefinedHierarchy(string fileName, string displayName)
            {
                return new HierarchyModel
                {
                    Type = DFHierarchyType.UserDefined,
                    Name = string.IsNullOrWhiteSpace(displayName) ? Path.GetFileNameWithoutExtension(fileName) : displayName,
                    Filename = $"{Path.GetFileNameWithoutExtension(fileName)}.{"asamconfig"}",
                    HierarchyFilename = $"{Path.GetFileNameWithoutExtension(fileName)}.{"dfh"}",
                    Protected = false
                };
            }

            /// <summary>
            /// Applies the same naming rules as GetUserDefinedHierarchy to this instance, leaving
            /// Enabled untouched; any model that is not UserDefined is left unchanged.
            /// </summary>
            public void UpdateUserDefinedHierarchy(string fileName, string displayName)
            {
                if (Type != DFHierarchyType.UserDefined)
                {
                    return;
                }

                Name = string.IsNullOrWhiteSpace(displayName) ? Path.GetFileNameWithoutExtension(fileName) : displayName;
                Filename = $"{Path.GetFileNameWithoutExtension(fileName)}.{"asamconfig"}";
                HierarchyFilename = $"{Path.GetFileNameWithoutExtension(fileName)}.{"dfh"}";
                Protected = false;
            }
        }

        /// <summary>
        /// Appends without clearing or checking for duplicates, so a second call adds a second
        /// pair; afterwards the year model is the first enabled entry.
        /// </summary>
        public void InitializeDefaultHierarchyModels()
        {
            HierarchyModels.Add(HierarchyModel.GetDefaultYearModelHierarchy());
            HierarchyModels.Add(HierarchyModel.GetDefaultYearAuthorModelHierarchy());
        }

        /// <summary>
        /// Returns the first enabled model. If none is enabled, a new default year model is
        /// returned that is not in the list, so changes to it are not kept.
        /// </summary>
        public HierarchyModel GetActiveHierarchyModel()
        {
            var model = HierarchyModels.Find(m => m.Enabled);
            return model ?? HierarchyModel.GetDefaultYearModelHierarchy();
        }

        /// <summary>
        /// Returns the first UserDefined model, or null when there is none.
        /// </summary>
        public HierarchyModel GetUserDefinedHierarchyModelIfExists()
        {
            return HierarchyModels.Find(m => m.Type == DFHierarchyType.UserDefined);
        }

        /// <summary>
        /// Enables every model of the given type and disables all others; with no match, all end up
        /// disabled and GetActiveHierarchyModel falls back to its detached default.
        /// </summary>
        public void SetHierarchyModelActive(DFHierarchyType type)
        {
            foreach (var vm in HierarchyModels)
            {
                vm.Enabled = vm.Type == type;
            }
        }
    }

    /// <summary>
    /// The base constructor runs first, so a federation server also starts with the
    /// hierarchy-server defaults and an empty model list.
    /// </summary>
    public class FEDFederationServer : DFHierarchyServer
    {
        public FEDFederationServer()
        {
            CorbaString = string.Empty;
        }

        public string CorbaString { get; set; }

    }
}
