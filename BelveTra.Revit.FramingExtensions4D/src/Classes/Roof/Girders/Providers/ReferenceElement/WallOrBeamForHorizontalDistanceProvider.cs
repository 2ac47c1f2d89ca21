/*
 * Asks the user to pick a wall or structural framing element that runs along the frame's
 * left-to-right direction, for use as a horizontal distance reference. The constructor builds one
 * selection filter from two conditions joined with AND: a category check, and a predicate on the
 * element's location-curve direction. Provide shows the prompt with that filter and highlights the
 * picked element. It returns the element, or null when nothing was picked.
 */
using BelveTra.Common.Filtering.Implementations;
using BelveTra.Common.Filtering.Implementations.Filters.ElementFilters;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.Filtering.SelectionFilters;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Geometry;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.ReferenceElement
{
    public class WallOrBeamForHorizontalDistanceProvider : IProvider<Element>
    {
        DocumentContainer _docH;
        FrameVectorBase _fv;
        SelectionFilterWithIFilter _selectionFilter;
        public WallOrBeamForHorizontalDistanceProvider(DocumentContainer docH, FrameVectorBase fv)
        {
            _docH = docH;
            _fv = fv;

            InitSelectionFilter();
        }

        /// <summary>
        /// Builds the filter once per provider, and every call to Provide reuses it.
        /// </summary>
        private void InitSelectionFilter()
        {
            _selectionFilter = new SelectionFilterWithIFilter(ConstructSelectionFilter());
        }

        IFilter<Element> ConstructSelectionFilter()
        {
            ICompositionFilter<Element> filter = new CompositeElementAndFilter<Element>();
            filter.Filters.Add(new ElementsCategoryFilter(new List<int>() { (int)BuiltInCategory.OST_Walls, (int)BuiltInCategory.OST_StructuralFraming }));
            filter.Filters.Add(new ElementPredicateFilter(CheckIfElementLocationGoesIsSameAsFrameVectorsRightDir));
            return filter;
        }

        /// <summary>
        /// Accepts either sense of direction, so a curve drawn right-to-left still matches. Vectors
        /// are compared point by point with a tolerance of 0.0001.
        /// </summary>
        bool CheckIfElementLocationGoesIsSameAsFrameVectorsRightDir(Element elem)
        {
            return elem.GetLocationCurveCurve().GetVectorOfCurve().IsVectorsEqualAnySideByPointCompare(_fv.LeftToRight, 0.0001);
        }

        public Element Provide()
        {
            var r = _docH.UiApp.PromptUserToSelectInModel(ObjectType.Element, _selectionFilter, Ac.Mui.Localization.GetString("messageSelectWallorBeamForHorizontalDistance"), true);

            // Selecting the element and refreshing the view only give visual feedback; failures
            // there are ignored and the picked element is still returned.
            if(r != null)
            {
                try
                {
                    _docH.UiDoc.Selection.SetElementIds(new List<ElementId>() { r.Id });
                    _docH.RefreshActiveView();
                }
                catch { }
            }

            return r;
        }
    }
}
