/*
 * Lets the user pick a model group, taking it from the current selection when exactly one model
 * group is selected and prompting otherwise. It can then select the framing host objects inside
 * that group.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups
{
    using System.Collections.Generic;
    using System.Linq;
    using Ac.Mui;
    using BelveTra.ElementUtils;
    using BelveTra.ElementUtils.SelectionFilter;
    using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
    using BelveTra.Revit.FramingExtensions4D.Classes.Selection.FrameHost;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.UI;

    public class HostInGroupSelector
    {
        private UIDocument _uiDoc;

        public HostInGroupSelector(UIDocument uiDoc)
        {
            _uiDoc = uiDoc;
        }

        /// <summary>
        /// Selects the group's elements that pass the framed host filter and returns Succeeded,
        /// even when none of them pass. It returns Failed when no group is picked or an exception
        /// is thrown.
        /// </summary>
        public Result PromptToSelectHostObejectsInGroup()
        {
            Result result = Result.Failed;

            try
            {
                Group group = PrompToSelectGroup(_uiDoc);
                if (group != null)
                {
                    List<Element> elements = GroupUtils.GetGroupElements(group);
                    Autodesk.Revit.UI.Selection.ISelectionFilter filter = FramedHostObjectSelectionManager.GetHostObjectSelectionFilter(false);
                    SelectionUtils.SelectElements(_uiDoc, elements.Where(x => filter.AllowElement(x)).ToList(), true);

                    result = Result.Succeeded;
                }
            }
            catch
            {
            }

            return result;
        }

        public static Group PrompToSelectGroup(UIDocument uiDoc)
        {
            //first we try to use selection

            BelveTra.ElementUtils.SelectionFilter.ElementCategoryFilter categoryFilter = new BelveTra.ElementUtils.SelectionFilter.ElementCategoryFilter(
                new BuiltInCategory[]
                   {
                       BuiltInCategory.OST_IOSModelGroups,  //3D
                   },
                false);

            // Only elements in the model group category are read from the current selection.
            List<Element> selectedElements = SelectionUtils.GetElementsFromSelection(uiDoc, categoryFilter);

            // Exactly one selected model group is used without prompting. No selected group, or
            // several, falls through to a prompt restricted to the same category.
            if (selectedElements.Count == 1)
            {
                return selectedElements.First() as Group;
            }

            Group result = SelectionUtils.PromptUserToSelectInModel(uiDoc, Autodesk.Revit.UI.Selection.ObjectType.Element, categoryFilter, Localization.GetString("messageSelectGroup")) as Group;

            return result;
        }
    }
}
