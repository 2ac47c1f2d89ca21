/*
 * Accepts studs that belong to an opening. A family instance in the allowed categories passes when
 * its stud info has an opening unique id that resolves to an element of a valid opening category,
 * or when that id contains LINEAR. Only the stored stud info and the document are checked; no
 * frame lookup or cache is involved.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Settings;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Selection;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters
{
    public class StudInOpeningSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element element)
        {
            // A null element skips every check and falls through to the final false.
            if (element != null)
            {
                if (element.Category == null)
                {
                    return false;
                }

                if (!GLOBAL_PARAMETERS.allowedCategoriesInt.Contains(element.Category.Id.IntegerValue))
                {
                    return false;
                }

                // Elements of allowed categories that are not family instances are rejected.
                if (element is FamilyInstance)
                {
                    FamilyInstance elemFamInst = element as FamilyInstance;

                    try
                    {
                        // HasStudInfo is checked first, so elements without stud info are rejected
                        // before it is read.
                        if (StudInfo.HasStudInfo(elemFamInst))
                        {
                            try
                            {
                                string openingUid = StudInfo.GetStudInfoFromElement(elemFamInst).OpeningUID;
                                if (!string.IsNullOrWhiteSpace(openingUid))
                                {
                                    {
                                        // The opening is looked up by unique id in the stud's own
                                        // document.
                                        Element opening = CollectorUtils.GetElement(elemFamInst.Document, openingUid);

                                        if (GlobalOpeningSettings.IsValidOpeningCategory(opening))
                                        {
                                            return true;
                                        }
                                        else
                                        {
                                            // string.Contains is ordinal and case-sensitive, and
                                            // it matches LINEAR anywhere in the id.
                                            if (openingUid.Contains("LINEAR"))
                                            {
                                                //O linear agora aparece na janela, então basta não se importar em verificar se é mesmo uma abertura
                                                return true;
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch
                    {
                    }

                    // Failures in either stud-info step are swallowed, and the family instance is
                    // rejected.
                    return false;
                }
            }
            return false;
        }

        public bool AllowReference(Reference refer, XYZ point)
        {
            return false;
        }
    }
}
