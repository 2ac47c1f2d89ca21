using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Utilities.InterferenceCheck;
using BelveTra.Revit.Extentions.Utilities.InterferenceCheck.Controllers;
using BelveTra.Revit.Extentions.Utilities.InterferenceCheck.Enums;
using BelveTra.Revit.Extentions.Utilities.InterferenceCheckInterferenceRun;
using BelveTra.Revit.Extentions.Utilities.InterferenceCheckUtilitiesSelectionMethods;

namespace BelveTra.Revit.Extentions.Utilities
{
    /// <summary>
    /// The steps of an interference check: the user picks elements, the spaces they stand in give
    /// the elements to check (through the fill manager), each checked element is run against the
    /// elements of its space, and the clashes are listed in the InterferenceCheckForm.
    /// </summary>
    public class InterferenceCheckUtilities
    {
        /// <summary>The categories of the elements that are checked.</summary>
        public List<int> categoryIds;
        public string statusPrompt;
        /// <summary>The volume checked around an element when no rules are given.</summary>
        public SolidProfileShape Shape = SolidProfileShape.ElementSolid;
        /// <summary>One row a clash: the checked element, the element it clashes with and their space.</summary>
        public DataTable InterferenceData;

        private readonly UIApplication _uiApp;
        private IInterferenceRun _interferenceRun;
        private List<Element> _elements = new List<Element>();
        private Dictionary<int, int> _elementSpaceDictionary = new Dictionary<int, int>();
        private readonly Dictionary<int, List<ElementId>> _spaceElementsDictionary = new Dictionary<int, List<ElementId>>();
        private readonly Dictionary<Element, List<Element>> _interferences = new Dictionary<Element, List<Element>>();

        public InterferenceCheckUtilities(UIApplication uiApp)
        {
            _uiApp = uiApp;
        }

        /// <summary>
        /// Lets the user pick the elements, and gathers by space the elements the fill manager
        /// chooses. stopInterferenceRun is set when nothing is picked or none stands in a space.
        /// </summary>
        public void InitializeInterferenceCheck(ref bool stopInterferenceRun, ISelectionFilter selectionFilter, bool searchOnlyForElementsWithSameType,
            IInterferenceElementFillManager fillManager, IInterferenceRun interferenceRun)
        {
            _interferenceRun = interferenceRun;
            Document document = _uiApp.ActiveUIDocument.Document;
            List<Reference> references = SelectionUtils.PromptUserToSelectInModelReferenceMulti(_uiApp.ActiveUIDocument, ObjectType.Element, selectionFilter, statusPrompt);

            var spatialCategoryElements = new Dictionary<int, Dictionary<int, List<Element>>>();
            var spatialElementsDictionary = new Dictionary<int, SpatialElement>();
            foreach (Reference reference in references ?? new List<Reference>())
            {
                Element element = document.GetElement(reference);
                SpatialElement space = element?.Category == null ? null : ElementInfoCS.GetSpatialElement(element, false);
                if (space == null) continue;
                int spaceId = space.Id.IntegerValue;
                spatialElementsDictionary[spaceId] = space;
                if (!spatialCategoryElements.ContainsKey(spaceId))
                    spatialCategoryElements[spaceId] = new Dictionary<int, List<Element>>();
                var categories = spatialCategoryElements[spaceId];
                int categoryId = element.Category.Id.IntegerValue;
                if (!categories.ContainsKey(categoryId))
                    categories[categoryId] = new List<Element>();
                categories[categoryId].Add(element);
            }

            fillManager.FillSpatialElementCategoriesList(spatialCategoryElements, spatialElementsDictionary, ref _elements, ref _elementSpaceDictionary,
                document, searchOnlyForElementsWithSameType);
            foreach (var item in _elementSpaceDictionary)
            {
                if (!_spaceElementsDictionary.ContainsKey(item.Value))
                    _spaceElementsDictionary[item.Value] = new List<ElementId>();
                _spaceElementsDictionary[item.Value].Add(new ElementId(item.Key));
            }
            stopInterferenceRun = _elements.Count == 0;
        }

        /// <summary>
        /// Runs each chosen element of the checked categories against the elements of its space:
        /// by the rules of the controller when one is given, else by the element's own solids, or
        /// by the run's clearance around it for any other shape.
        /// </summary>
        public void InvokeInterferenceCheck1(InterferenceCheckController interferenceController)
        {
            _interferences.Clear();
            foreach (Element element in _elements.Where(e => e.Category != null && (categoryIds == null || categoryIds.Contains(e.Category.Id.IntegerValue))))
            {
                var intersectingElements = new List<Element>();
                if (interferenceController != null)
                    new InterferenceRun().RunInterferenceCheckForSelectedSprinkler1(element, ref intersectingElements, interferenceController, _elementSpaceDictionary, _spaceElementsDictionary);
                else if (Shape == SolidProfileShape.ElementSolid)
                    _interferenceRun.RunInterferenceCheckForElement(element, ref intersectingElements, _elementSpaceDictionary, _spaceElementsDictionary);
                else
                    _interferenceRun.RunInterferenceCheckForSelectedSprinkler(element, ref intersectingElements, new InterferenceRun().DefaultRadius, _elementSpaceDictionary, _spaceElementsDictionary);
                _interferences[element] = intersectingElements ?? new List<Element>();
            }
        }

        /// <summary>
        /// Makes the rows of the clashes found. An element never clashes with itself; with
        /// removeMutual, a clash of two checked elements found from both sides gives one row.
        /// </summary>
        public void EliminateRedundantInterferenceElements(bool removeMutual)
        {
            InterferenceData = new DataTable("InterferenceData");
            InterferenceData.Columns.Add("ElementId", typeof(int));
            InterferenceData.Columns.Add("Category");
            InterferenceData.Columns.Add("InterferingElementId", typeof(int));
            InterferenceData.Columns.Add("InterferingCategory");
            InterferenceData.Columns.Add("Space");
            var pairs = new HashSet<Tuple<int, int>>();
            foreach (var item in _interferences)
            {
                int id = item.Key.Id.IntegerValue;
                foreach (Element other in item.Value)
                {
                    int otherId = other.Id.IntegerValue;
                    if (otherId == id || (removeMutual && pairs.Contains(Tuple.Create(otherId, id))) || !pairs.Add(Tuple.Create(id, otherId)))
                        continue;
                    int spaceId;
                    string space = _elementSpaceDictionary.TryGetValue(id, out spaceId) ? item.Key.Document.GetElement(new ElementId(spaceId))?.Name : null;
                    InterferenceData.Rows.Add(id, item.Key.Category?.Name, otherId, other.Category?.Name, space);
                }
            }
        }

        /// <summary>Lists the clashes in the InterferenceCheckForm, as a dialog or left open beside Revit.</summary>
        public void ShowInterferenceCheckData(bool modal)
        {
            var form = new InterferenceCheckForm(InterferenceData);
            if (modal)
                form.ShowDialog();
            else
                form.Show();
        }
    }
}
