/*
 * Prompts the user to pick one element in the model, limited by LineBasedStrFramingFilter and
 * shown with a localized message. It returns the pick as a FamilyInstance together with the
 * clicked point, and gives null when the picked object is not a FamilyInstance.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.NonFrameElements;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using static Ac.Mui.Localization;
using static BelveTra.ElementUtils.SelectionUtils;
namespace BelveTra.Revit.FramingExtensions4D.Classes.TrimExtend
{
    public static class TrimExtendCommon
    {
        public static FamilyInstance GetElementToExtend(UIDocument uiDoc, out XYZ clickedPoint)
        {
            LineBasedStrFramingFilter selectionFilter = new LineBasedStrFramingFilter();
            FamilyInstance extendElement =
                PromptUserToSelectInModel(uiDoc, ObjectType.Element, selectionFilter, GetString("messageSelectelementToExtend"),
                    out clickedPoint) as FamilyInstance;

            return extendElement;
        }
    }
}
