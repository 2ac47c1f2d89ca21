/*
 * Collects the model elements of the configured categories whose bounding boxes lie within the
 * searching distance of a measured element, plus grids and levels found by their own providers.
 * GetNearElements stores the settings, view and orientation in fields that GetIntersectingElements
 * reads, so it must run first. The results are wrapped with each element's own document.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.NearestElement
{
    public class NearElementsFromViewProvider {
        Document _doc;
        Transform _documentTransform = Transform.Identity;
        NearestElementMeasurementDetails _settings;
        View _view;
        private bool _isVertical;
        private NearElementsCache _nearCache;

        public NearElementsFromViewProvider(NearElementsCache nearCache) {
            _nearCache = nearCache;
        }

        public List<ElementOrLinkedElement> GetNearElements(NearestElementMeasurementDetails details, Element measuredElement, ElementWithFaceMeasure hostF, View view, bool isVertical) {
            _isVertical = isVertical;
            _view = view;
             _settings = details;
            // This value is replaced right away by the view's document, which is the one queried.
            _doc = measuredElement.Document;

            _doc = view.Document;

            return GetIntersectingElements(measuredElement, hostF).Select(x => new ElementOrLinkedElement(x, x.Document)).ToList();
        }

        public List<Element> GetIntersectingElements(Element host, ElementWithFaceMeasure hostF) {

            try {
                if (_doc != null) {
                    // The returned list is discarded; the call only fills the shared cache with
                    // measures for these categories.
                    _nearCache.GetByCategories(_settings.SearchForNearCategories);
                    var mainElementBB = BoundingBoxUtils.GetOutline(host);
                    // _documentTransform starts as the identity, so by default this rebuilds the
                    // same outline from its two corners.
                    if (_documentTransform != null) {
                        mainElementBB = BoundingBoxUtils.GetOutlineFromPoints(
                            _documentTransform.Inverse.OfPoint(mainElementBB.MinimumPoint),
                            _documentTransform.Inverse.OfPoint(mainElementBB.MaximumPoint));

                    }

                    var distance = _settings.SearchingDistance;
                    
                    var f = new FilteredElementCollector(_doc);
                    var CatFilter = new ElementMulticategoryFilter(_settings.SearchForNearCategories);
                    // The searching distance is used as the filter's tolerance; element types and
                    // the host itself are left out.
                    var rList = f.WherePasses(new BoundingBoxIntersectsFilter(mainElementBB, distance)).WhereElementIsNotElementType().WherePasses(CatFilter).Excluding(new List<ElementId>() { host.Id }).ToList();

                    if (_settings.SearchForNearCategories.Contains(BuiltInCategory.OST_Grids)) {
                        rList.AddRange(new NearGridsProvider(_settings, _view, _isVertical).GetGrids(hostF));
                    }

                    if (_settings.SearchForNearCategories.Contains(BuiltInCategory.OST_Levels)) {
                        rList.AddRange(new NearLevelsProvider(_settings, _view, _isVertical).GetLevels(hostF));
                    }
                    return rList;
                }
            }
            catch {
            }
            return new List<Element>();
        }
    }
}
