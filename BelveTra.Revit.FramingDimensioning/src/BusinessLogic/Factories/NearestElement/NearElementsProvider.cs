/*
 * Collects candidate elements near a host element for nearest-element dimensioning. Instances in
 * the configured categories whose bounding boxes meet the host's outline, widened by the searching
 * distance, are gathered, with the host itself left out. When grids or levels are requested, the
 * results of the dedicated grid and level providers are appended, using the same view and
 * orientation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using Autodesk.Revit.DB;
using Transform = Autodesk.Revit.DB.Transform;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.NearestElement
{
    public class NearElementsProvider
    {
        private Document _doc;

        private Transform _documentTransform = Transform.Identity;

        private NearestElementMeasurementDetails _settings;

        private View _view;

        private bool _isVertical;


        /// <summary>
        /// Stores the settings, view and orientation in the fields GetIntersectingElements reads,
        /// so it must run first; until then _doc is null and GetIntersectingElements returns an
        /// empty list. Each result is wrapped together with the document it belongs to.
        /// </summary>
        public List<ElementOrLinkedElement> GetNearElements(
            NearestElementMeasurementDetails details, Element measuredElement, ElementWithFaceMeasure hostF,
            View view, bool isVertical)
        {
            _isVertical = isVertical;
            _view = view;
            _settings = details;
            _doc = measuredElement.Document;
            _doc = view.Document;
            return GetIntersectingElements(measuredElement, hostF)
                .Select(x => new ElementOrLinkedElement(x, x.Document)).ToList();
        }

        public List<Element> GetIntersectingElements(Element host, ElementWithFaceMeasure hostF)
        {
            // Any exception during collection is swallowed and an empty list is returned.
            try
            {
                if (this._doc != null)
                {
                    var outln = host.GetOutline();

                    // The outline is rebuilt from its two corners after mapping them by the
                    // inverse transform; with the identity transform the field starts with, the
                    // corners are unchanged.
                    if (this._documentTransform != null)
                    {
                        outln = BoundingBoxUtils.GetOutlineFromPoints(
                            this._documentTransform.Inverse.OfPoint(outln.MinimumPoint),
                            this._documentTransform.Inverse.OfPoint(outln.MaximumPoint));
                    }

                    // Used as the tolerance of BoundingBoxIntersectsFilter, widening the match
                    // around the host outline by this amount.
                    var offst = _settings.SearchingDistance;
                    var lvlFilter = new FilteredElementCollector(this._doc);
                    var catFilter = new ElementMulticategoryFilter(this._settings.SearchForNearCategories);
                    List<Element> lst = lvlFilter
                        .WherePasses(new BoundingBoxIntersectsFilter(outln, offst))
                        .WhereElementIsNotElementType()
                        .WherePasses(catFilter)
                        .Excluding(new List<ElementId> { host.Id }).ToList();

                    if (_settings.SearchForNearCategories.Contains(BuiltInCategory.OST_Grids)
                    )
                    {
                        lst.AddRange(new NearGridsProvider(_settings, _view, _isVertical).GetGrids(hostF));
                    }

                    if (_settings.SearchForNearCategories.Contains(BuiltInCategory.OST_Levels))
                    {
                        lst.AddRange(new NearLevelsProvider(_settings, _view, _isVertical).GetLevels(hostF));
                    }

                    return lst;
                }
            }
            catch
            {
                // ignored
            }

            return new List<Element>();
        }
    }
}
