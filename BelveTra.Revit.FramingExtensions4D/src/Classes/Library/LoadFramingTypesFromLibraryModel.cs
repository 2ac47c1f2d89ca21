/*
 * Holds the options for loading framing types from libraries: a list of custom paths and a flag
 * for overwriting parameters. Persist writes the options to an XML file through ApplicationData,
 * and GetPersisted reads them back. If that file yields nothing, GetPersisted falls back to a
 * separate stored path list and sets overwriting to false.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Library
{
    using BelveTra.Utilities.AppDomainUtils;
    using System.Collections.Generic;

    public class LoadFramingTypesFromLibraryModel
    {
        public List<MultiSelectItemWithBrowseCommandModel> CustomPaths { get; set; }
        public bool OverwriteParameters { get; set; }

        public LoadFramingTypesFromLibraryModel()
        {

        }

        public LoadFramingTypesFromLibraryModel(List<MultiSelectItemWithBrowseCommandModel> customPaths, bool overwriteParameters)
        {
            this.CustomPaths = customPaths;
            this.OverwriteParameters = overwriteParameters;
        }

        public void Persist()
        {
            ApplicationData.SerializeXml(this, "LoadFramingTypesSettings.xml");
        }

        public static LoadFramingTypesFromLibraryModel GetPersisted()
        {
            var settings = ApplicationData.DeserializeXml(typeof(LoadFramingTypesFromLibraryModel), "LoadFramingTypesSettings.xml") as LoadFramingTypesFromLibraryModel;

            if (settings == null)
            {
                // This fallback list can itself be null when that file yields nothing, so
                // CustomPaths may be null.
                var paths = ApplicationData.DeserializeXml(typeof(List<MultiSelectItemWithBrowseCommandModel>), "CustomLibraryPaths.xml") as List<MultiSelectItemWithBrowseCommandModel>;

                settings = new LoadFramingTypesFromLibraryModel(paths, false);
            }

            return settings;
        }
    }
}
