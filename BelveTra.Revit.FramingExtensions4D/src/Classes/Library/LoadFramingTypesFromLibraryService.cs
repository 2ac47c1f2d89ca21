using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.ElementExtentions.FamilyLoaderOptions;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Library
{
    /// <summary>
    /// Loads the framing families of the library (the families folder of the component library
    /// and the user's own library folders) into the active document.
    /// </summary>
    public class LoadFramingTypesFromLibraryService
    {
        private const string FamiliesFolderName = "Families";

        private readonly UIApplication _uiApplication;
        private readonly Transaction _transaction;

        public LoadFramingTypesFromLibraryService(UIApplication uiApplication, Transaction transaction)
        {
            _uiApplication = uiApplication;
            _transaction = transaction;
        }

        /// <summary>
        /// Loads every family file of the library folders, keeping the parameters of families
        /// already in the document unless the saved settings ask to overwrite them. Succeeded
        /// when at least one family is now in the document.
        /// </summary>
        public Result LoadFamiliesFromLibrary()
        {
            var doc = _uiApplication.ActiveUIDocument.Document;
            var settings = LoadFramingTypesFromLibraryModel.GetPersisted();
            var model = GetLoadFamiliesViewModel(GetPathToFamiyLibraryDatabase(), settings.OverwriteParameters);
            var directories = model.Items.ItemsEditable.Concat(model.CustomItems.Items).Select(x => x.Item)
                .Where(x => !string.IsNullOrWhiteSpace(x) && Directory.Exists(x));

            bool anyLoaded = false;
            foreach (var file in directories.SelectMany(x => Directory.GetFiles(x, "*.rfa", SearchOption.TopDirectoryOnly)))
            {
                var resultCode = LoadFamilyResult.ParameterNotFoundNotLoaded;
                var family = settings.OverwriteParameters
                    ? FamilyLoaderUtilities.LoadFamilyOverwriteExisting(doc, file, false, ref resultCode, string.Empty, null)
                    : FamilyLoaderUtilities.LoadFamilyDoNotOverwriteParameters(doc, file, false, ref resultCode, string.Empty);
                anyLoaded |= family != null || resultCode == LoadFamilyResult.Loaded || resultCode == LoadFamilyResult.AlreadyExists;
            }

            return anyLoaded ? Result.Succeeded : Result.Failed;
        }

        /// <summary>
        /// The library's families folder as the given folder, and the user's saved folders as the
        /// added ones.
        /// </summary>
        public static MultiSelcectModel<string> GetLoadFamiliesViewModel(string libraryPath, bool overwriteParameters)
        {
            var model = new MultiSelcectModel<string> { OverwriteParameters = overwriteParameters };
            model.Items.ItemsEditable.Add(new MultiSelectItemWithBrowseCommandModel { Item = libraryPath, DisplayName = Path.GetFileName(libraryPath) });
            var customPaths = LoadFramingTypesFromLibraryModel.GetPersisted()?.CustomPaths;
            if (customPaths != null)
            {
                model.CustomItems.Items.AddRange(customPaths.Where(x => x != null));
            }
            return model;
        }

        public static string GetPathToFamiyLibraryDatabase()
        {
            return Path.Combine(ConfigAppDomain.GetComponentLibaryPathToMetricOrImperial(), FamiliesFolderName);
        }
    }
}
