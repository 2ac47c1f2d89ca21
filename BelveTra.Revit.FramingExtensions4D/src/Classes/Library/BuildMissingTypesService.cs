/*
 * Gathers the framing types named in assembly error log items and creates each missing one by
 * duplicating the first existing type of the matching family in the project. The constructor takes
 * a snapshot of the document's families. Build then groups the requested types by family name and
 * type name, dropping duplicates. It shows a progress window, creates the types with their logged
 * width and depth, and reports how many were made before the progress window is hidden.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Library
{
    using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
    using System.Collections.Generic;
using System.Linq;
using Ac.Mui;
using static Ac.Mui.Localization;
using System;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes;
using System.Windows.Forms;
using BelveTra.ElementUtils;

    public class BuildMissingTypesService
    {
        private Autodesk.Revit.DB.Document _doc;
        /// <summary>
        /// Filled once in the constructor, so GetFamily cannot see families loaded into the
        /// document after this service was created.
        /// </summary>
        private List<Autodesk.Revit.DB.Family> _families;

        public BuildMissingTypesService(Autodesk.Revit.DB.Document doc)
        {
            this._doc = doc;
            this._families = CollectorUtils.GetFamilies(doc).ToList();
        }

        internal void Build(List<AssemblyErrorLogItemFraming> logItems)
        {
            // The outer key is the family name and the inner key is the type name. The first log
            // item for a pair wins: two items that both name family "Beam" and type "50x100" give
            // one entry, holding the first item's type info.
            Dictionary<string,Dictionary<string, OriginalTypeInfoNotFoundInCurrentProject>> items = new Dictionary<string, Dictionary<string, OriginalTypeInfoNotFoundInCurrentProject>>();

            foreach (AssemblyErrorLogItemFraming item in logItems)
            {
                string family = string.Empty;
                string type = string.Empty;
                OriginalTypeInfoNotFoundInCurrentProject typeInfo = null;

                // Only the first non-null source is used, checked in the order TypeInfo,
                // TypeInfo2, TypeInfo3. For the first two, an existing OriginallyNotFoundInProject
                // record takes precedence; otherwise a new record is built from the type info
                // itself.
                if (item.TypeInfo != null)
                {
                    if (item.TypeInfo.OriginallyNotFoundInProject != null)
                    {
                        family = item.TypeInfo.OriginallyNotFoundInProject.TypeFamilyName;
                        type = item.TypeInfo.OriginallyNotFoundInProject.TypeName;
                        typeInfo = item.TypeInfo.OriginallyNotFoundInProject;
                    }
                    else
                    {
                        family = item.TypeInfo.TypeFamilyName;
                        type = item.TypeInfo.TypeName;
                        typeInfo = new OriginalTypeInfoNotFoundInCurrentProject(item.TypeInfo);
                    }
                }
                else if (item.TypeInfo2 is not null)
                {
                    if (item.TypeInfo2.OriginallyNotFoundInProject != null)
                    {
                        family = item.TypeInfo2.OriginallyNotFoundInProject.TypeFamilyName;
                        type = item.TypeInfo2.OriginallyNotFoundInProject.TypeName;
                        typeInfo = item.TypeInfo2.OriginallyNotFoundInProject;
                    }
                    else
                    {
                        family = item.TypeInfo2.TypeFamilyName;
                        type = item.TypeInfo2.TypeName;
                        typeInfo = new OriginalTypeInfoNotFoundInCurrentProject(item.TypeInfo2);
                    }
                }
                else if (item.TypeInfo3 != null)
                {
                    family = item.TypeInfo3.TypeFamilyName;
                    type = item.TypeInfo3.TypeName;
                    typeInfo = item.TypeInfo3;
                }
                
                // Items with no usable source, or with a blank family or type name, are skipped
                // here and never reach type creation.
                if (!string.IsNullOrWhiteSpace(family) && !string.IsNullOrWhiteSpace(type))
                {
                    if (!items.ContainsKey(family))
                    {
                        items[family] = new Dictionary<string, OriginalTypeInfoNotFoundInCurrentProject>();
                    }
                    if (!items[family].ContainsKey(type))
                    {
                        items[family].Add(type, typeInfo);
                    }
                }
            }

            // When nothing was collected, no progress window or result message is shown.
            if (items.Any())
            {
                // create
                try
                {
                    ProgressUtilities.ShowProgress(Localization.GetString("labelBuildTypes"), true, false);

                    int timesCreatedTypes = 0;

                    foreach (var item in items)
                    {
                        string currentFamilyName = item.Key;

                        // The family name must match exactly. Families that are not in the
                        // snapshot are passed over, and their types add nothing to the count.
                        var family = this.GetFamily(currentFamilyName);
                        if (family != null)
                        {
                            // The family's first symbol is the template for every new type in this
                            // family. A family with no symbols is skipped.
                            var firstSymbol = this._doc.GetElement(family.GetFamilySymbolIds().FirstOrDefault()) as Autodesk.Revit.DB.FamilySymbol;

                            if (firstSymbol != null)
                            {
                                foreach (var typeData in item.Value)
                                {
                                    ProgressUtilities.SetStatus(string.Format(GetString("globalCaptionBuildingFamilyType"), currentFamilyName, typeData.Key));

                                    // The key of the inner dictionary becomes the new type's name,
                                    // and its record supplies the width and depth.
                                    var createdType = FramingSymbolUtils.CreateNewType(firstSymbol, typeData.Value.Width, typeData.Value.Depth, typeData.Key);

                                    // Only non-null results are counted, so the message reports
                                    // types actually returned by CreateNewType.
                                    if (createdType != null)
                                    {
                                        timesCreatedTypes++;
                                    }
                                }
                            }
                        }
                    }
                    // This is reached only when the whole loop completes. An exception thrown
                    // during creation goes to the catch, and no count is shown.
                    MessageBoxUtilities.ShowMessage1(String.Format(GetString("globalCaptionBuiltTypesCount"), timesCreatedTypes), MessageBoxIcon.Asterisk, true, false);
                }
                catch
                {
                }
                finally
                {
                    // Runs whether creation succeeds or throws, so the progress window opened
                    // above does not stay on screen.
                    ProgressUtilities.Hide(true);
                }
            }
        }

        private Autodesk.Revit.DB.Family GetFamily(string familyName)
        {
            // List.Find returns the first family with this name, or null when none matches.
            return this._families.Find(x => x.Name == familyName);
        }
    }
}
