/*
 * Loads missing framing families and types into a Revit document from library folders listed in
 * the load-families settings. The constructor reads the settings model and builds the ordered
 * folder list before handing it to Init, so the folders are known before any load. The overloads
 * that take a type-info object reduce it to a family name and call Load(string), which loads the
 * whole family. The overload that takes log items groups family and type names, shows progress,
 * and calls Load(string, string) for each pair, counting successes for a closing message. Loads
 * only reach a document when the two-argument constructor supplied one.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Library
{
    using System;
    using Autodesk.Revit.DB;
    using System.Collections.Generic;
    using System.Linq;
    using Framing.Symbols;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
    using BelveTra.Revit.Extentions.Utilities;
using Ac.Mui;
using static Ac.Mui.Localization;
using System.Windows.Forms;
using BelveTra.ElementExtentions;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;

    /// <summary>
    /// Loads missing framing families and types from the library folders stored in the
    /// load-families settings.
    /// </summary>
    public class LoadMissingTypesFromLibraryService : RfaFilesInDirectories
    {
        /// <summary>
        /// Target document for every load; with the parameterless constructor it stays null and is
        /// passed to the loader calls as it is.
        /// </summary>
        private readonly Document _doc;
        private readonly Transaction _transaction;
        /// <summary>
        /// Settings model read once per instance; it supplies both the folder lists and the
        /// OverwriteParameters flag used by Load(string, string).
        /// </summary>
        private readonly MultiSelcectModel<string> _loadFramingFamiliesModel;

        /// <summary>
        /// this() runs before the body, so the folder list is built and Init called before the
        /// document and transaction are stored.
        /// </summary>
        public LoadMissingTypesFromLibraryService(Document doc, Transaction transaction) : this()
        {
            this._doc = doc;
            this._transaction = transaction;
        }

        public LoadMissingTypesFromLibraryService()
        {
            // Folder list comes from the settings database; editable items are searched before
            // custom items, so their files win on name clashes.
            this._loadFramingFamiliesModel = LoadFramingTypesFromLibraryService.GetLoadFamiliesViewModel(
               LoadFramingTypesFromLibraryService.GetPathToFamiyLibraryDatabase(), false);

            // Example: editable folders A and B with custom folder C give the list [A, B, C].
            List<string> paths = this._loadFramingFamiliesModel.Items.ItemsEditable.Select(x => x.Item).ToList();
            paths.AddRange(this._loadFramingFamiliesModel.CustomItems.Items.Select(x => x.Item));

            this.Init(paths);
        }

        internal bool Load(CommonTypeInfoBase typeInfo)
        {
            // Only the family name is used; the whole family is loaded, not a specific type.
            return this.Load(typeInfo?.TypeFamilyName);
        }

        internal bool Load(OriginalTypeInfoNotFoundInCurrentProject typeInfo3)
        {
            // A null typeInfo3 passes a null family name, which Load(string) answers with false
            // without searching.
            return this.Load(typeInfo3?.TypeFamilyName);
        }

        public bool Load(SerializedType typeInfo)
        {
            return this.Load(typeInfo?.TypeFamilyName);
        }

        /// <summary>
        /// Collects one family-to-types map from the log, then loads every pair under a progress
        /// window. Example: items (F1,T1), (F1,T1), (F2,T2) give {F1:{T1}, F2:{T2}} and two load
        /// attempts.
        /// </summary>
        internal void Load(List<AssemblyErrorLogItemFraming> logItems)
        {
            Dictionary<string, HashSet<string>> items = new Dictionary<string, HashSet<string>>();

            foreach (AssemblyErrorLogItemFraming item in logItems)
            {
                string family = string.Empty;
                string type = string.Empty;

                // Same source precedence as BuildMissingTypesService: TypeInfo, then TypeInfo2,
                // then TypeInfo3.
                if (item.TypeInfo != null)
                {
                    // When OriginallyNotFoundInProject is set, its names are used instead of the
                    // item's own names.
                    if (item.TypeInfo.OriginallyNotFoundInProject != null)
                    {
                        family = item.TypeInfo.OriginallyNotFoundInProject.TypeFamilyName;
                        type = item.TypeInfo.OriginallyNotFoundInProject.TypeName;
                    }
                    else
                    {
                        family = item.TypeInfo.TypeFamilyName;
                        type = item.TypeInfo.TypeName;
                    }
                }
                else if (item.TypeInfo2 is not null)
                {
                    if (item.TypeInfo2.OriginallyNotFoundInProject != null)
                    {
                        family = item.TypeInfo2.OriginallyNotFoundInProject.TypeFamilyName;
                        type = item.TypeInfo2.OriginallyNotFoundInProject.TypeName;
                    }
                    else
                    {
                        family = item.TypeInfo2.TypeFamilyName;
                        type = item.TypeInfo2.TypeName;
                    }
                }
                else if (item.TypeInfo3 != null)
                {
                    // TypeInfo3 has no OriginallyNotFoundInProject branch, so its own names are
                    // always used.
                    family = item.TypeInfo3.TypeFamilyName;
                    type = item.TypeInfo3.TypeName;
                }

                // Both names must be non-blank; an item with family "F" and an empty type is
                // skipped, as is an item with all three type infos null.
                if (!string.IsNullOrWhiteSpace(family) && !string.IsNullOrWhiteSpace(type))
                {
                    if (!items.ContainsKey(family))
                    {
                        items[family] = new HashSet<string>();
                    }
                    // The HashSet drops duplicate type names within a family, so each type is
                    // loaded at most once.
                    items[family].Add(type);
                }
            }

            // With no usable items, no progress window, load or message appears.
            if (items.Any())
            {
                try
                {
                    // Counts only loads that returned a symbol; three attempted types with one
                    // failure give 2.
                    int timesLoadedTypes = 0;

                    foreach (var item in items)
                    {
                        var currentFamilyName = item.Key;

                        // The progress window is reopened for every family.
                        ProgressUtilities.ShowProgress(Localization.GetString("labelLoadMissingTypesFromLibraries"), true, false);

                        ProgressUtilities.SetStatus(string.Format(GetString("globalCaptionLoadingItem"), currentFamilyName));

                        foreach (var type in item.Value)
                        {
                            ProgressUtilities.SetComment(string.Format(GetString("globalCaptionLoadingFamilySymbol"), type), false);

                            if (this.Load(currentFamilyName, type))
                            {
                                timesLoadedTypes++;
                            }
                        }
                    }
                    // Shown once after every family is processed; an exception inside the loop
                    // skips this message.
                    MessageBoxUtilities.ShowMessage1(String.Format(GetString("globalCaptionLoadedMissingFamilyTypesCount"), timesLoadedTypes), MessageBoxIcon.Asterisk, true, false);
                }
                catch
                {
                }
                finally
                {
                    // Runs on success and on exception, so the progress window does not stay open.
                    ProgressUtilities.Hide(true);
                }
            }
        }

        /// <summary>
        /// Finds the family file by name, then loads only the named type from it; returns false for
        /// a blank name, an unfound file, a null symbol or an exception.
        /// </summary>
        public bool Load(string familyName, string typeName)
        {
            if (!string.IsNullOrWhiteSpace(familyName))
            {
                // A blank or whitespace path means no file was found, so the method falls through
                // to false.
                string path = this.FindFamily(familyName);

                if (!string.IsNullOrWhiteSpace(path))
                {
                    try
                    {
                        LoadFamilyResult result = LoadFamilyResult.ParameterNotFoundNotLoaded;
                        bool familyIsNull = false;
                        FamilySymbol symbol = null;

                        // The OverwriteParameters setting chooses whether existing parameter
                        // values in the document are replaced by the file's.
                        if (this._loadFramingFamiliesModel.OverwriteParameters)
                        {
                            // Both loader calls get the same document, path and type name; only
                            // the handling of existing parameter values differs.
                            symbol = FamilyLoaderUtilities.LoadFamilySymbolOverwriteParameters(
                               this._doc,
                               path, typeName);
                        }
                        else
                        {
                            symbol = FamilyLoaderUtilities.LoadFamilySymbolDoNotOverwriteParameters(
                               this._doc,
                               path, typeName);
                        }

                        // familyIsNull decides the result here; the result variable declared above
                        // is not read.
                        familyIsNull = symbol is null;
                        
                        // Success means a symbol was returned; exceptions fall through to false.
                        return !familyIsNull;
                    }
                    catch
                    {

                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Loads the whole family file found for the name, not a single type; the result value is
        /// filled by the loader through ref and then checked.
        /// </summary>
        public bool Load(string familyName)
        {
            if (!string.IsNullOrWhiteSpace(familyName))
            {
                string path = this.FindFamily(familyName);

                if (!string.IsNullOrWhiteSpace(path))
                {
                    try
                    {
                        LoadFamilyResult result = LoadFamilyResult.ParameterNotFoundNotLoaded;
                        bool overwriteExisting = false;

                        // overwriteExisting is always false here, so the do-not-overwrite loader
                        // is the branch that runs.
                        if (overwriteExisting)
                        {
                            FamilyLoaderUtilities.LoadFamilyOverwriteExisting(
                                this._doc,
                                path,
                                false,
                                ref result,
                                string.Empty, null);
                        }
                        else
                        {
                            FamilyLoaderUtilities.LoadFamilyDoNotOverwriteParameters(
                                this._doc,
                                path,
                                false,
                                ref result,
                                string.Empty);
                        }

                        // Returns true only when the loader reports AlreadyExists; other results
                        // return false.
                        return result == LoadFamilyResult.AlreadyExists;
                    }
                    catch
                    {

                    }
                }
            }

            // Reached for a blank name, an unfound file, or an exception thrown by the loader.
            return false;
        }
    }
}
