/*
 * Hides elements in a Revit view so that only a chosen set stays visible, depending on two
 * isolation flags of a smart-view config. DoIsolationLogic is the entry point. Each helper builds
 * a keep-list and then hides every document element that passes the model-category filter and is
 * not on that list. One helper keeps the given elements themselves, the other keeps every element
 * of their categories; both can also keep the elements those elements host.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Views.SmartViews
{
    public class IsolateElementLogic
    {
        /// <summary>
        /// With both flags set, only category isolation runs. With only IsolateSelected set,
        /// element isolation runs, and with only IsolateSelectedCategories set, category isolation
        /// runs. With neither set, nothing is hidden, because each helper returns early when its
        /// own flag is off.
        /// </summary>
        public static void DoIsolationLogic(View view, WorkShop.SmartViewConfig viewConfig, IEnumerable<Element> viewElements)
        {
            if(viewConfig.IsolateSelected && viewConfig.IsolateSelectedCategories)
            {
                IsolateCategoryAndHosts(view, viewConfig, viewElements);
            }
            else
            {
                IsolateElementAndHosts(view, viewConfig, viewElements);
                IsolateCategoryAndHosts(view, viewConfig, viewElements);
            }
        }
        static void IsolateElementAndHosts(View view, WorkShop.SmartViewConfig viewConfig,IEnumerable<Element> viewElements)
        {
            if (!viewConfig.IsolateSelected) return;
            var elements = new List<Element>();


            foreach (var member in viewElements)
            {
                if (viewConfig.IncludeHostedElements)
                {
                    var hostedElements = member.FindElementsHostetByElement(view.Document);
                    elements.AddRange(hostedElements);
                }
            }

            elements.AddRange(viewElements);

            // Candidates are collected from the whole document, not only from the view, and
            // limited to model categories before the keep-list is excluded.
            var modelCategoriesFilter = view.Document.ModelCategoriesMultiFilter();
            var elementsInModel = new FilteredElementCollector(view.Document);
            var idsToHide = elementsInModel.WherePasses(modelCategoriesFilter)
                                           .Excluding(elements.Select(x=> x.Id).ToArray()).ToElementIds();

            view.HideElements(idsToHide);
        }
        static void IsolateCategoryAndHosts(View view, WorkShop.SmartViewConfig viewConfig, IEnumerable<Element> viewElements)
        {
            if (!viewConfig.IsolateSelectedCategories) return;

            var collector = new FilteredElementCollector(view.Document);
            var categories = new List<BuiltInCategory>();
            var hostedElements = new List<Element>();

            // Builds the distinct built-in categories of the given elements. An element with no
            // category adds neither its category nor its hosted elements.
            foreach (var member in viewElements)
            {
                if (member.Category == null) continue;
                if (!categories.Contains((BuiltInCategory)member.Category.Id.IntegerValue))
                {
                    categories.Add((BuiltInCategory)member.Category.Id.IntegerValue);
                }

                if (viewConfig.IncludeHostedElements)
                {
                    var hosted = member.FindElementsHostetByElement(view.Document);
                    hostedElements.AddRange(hosted);
                }
            }


            var filter = new ElementMulticategoryFilter(categories);
            // Every document element in those categories is kept, so one given element keeps all
            // instances of its category visible.
            var elements = collector.WherePasses(filter).ToList();

            foreach (var member in elements)
            {
                // Given elements had their hosted elements gathered in the first loop, so they are
                // skipped here.
                if (viewElements.Contains(member)) continue;
                if (viewConfig.IncludeHostedElements)
                {
                    var hostedElements2 = member.FindElementsHostetByElement(view.Document);
                    hostedElements.AddRange(hostedElements2);                    
                }
            }

            elements.AddRange(hostedElements);

            // A new collector is needed because WherePasses narrows a collector in place. The
            // first one still carries the category filter, so all of its results are already on
            // the keep-list.
            collector = new FilteredElementCollector(view.Document);

            var modelCategoriesFilter = view.Document.ModelCategoriesMultiFilter();
            var visibleElements = collector.WherePasses(modelCategoriesFilter)
                                           .Excluding(elements.Select(x=> x.Id).ToArray());

            view.HideElements(visibleElements.ToElementIds());
        }
    }

}
