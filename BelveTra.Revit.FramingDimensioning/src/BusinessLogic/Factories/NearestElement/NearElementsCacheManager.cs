/*
 * Finds which near elements of chosen categories overlap a search box grown around a main element
 * in a view. The manager takes face measures from NearElementsCache, registers an outline box for
 * each in NearElementIntersectsCache, and tests them against the main element's extended box. The
 * boxes are oriented by the view's right and up directions, captured at construction. Both caches
 * keep their entries for the manager's lifetime, so repeated queries reuse measures and boxes that
 * were already built.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.ElementUtils;
using BelveTra.Geometry.DataClasses;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.NearestElement
{
    public class NearElementsCacheManager {

        private readonly NearElementsCache _nearElementsCache;
        private NearElementIntersectsCache _intersectionCache;

        public NearElementsCacheManager(List<ElementOrLinkedElement> allElementsInView, Func<ElementOrLinkedElement, ElementWithFaceMeasure> factory, View view) {
            _nearElementsCache = new NearElementsCache(allElementsInView, factory);

            _intersectionCache = new NearElementIntersectsCache(view);
        }

        public List<ElementWithFaceMeasure> GetByCategories(ElementWithFaceMeasure mainElement, NearestElementMeasurementDetails settings, OutlineBoxSearchDirectionsTransforms transforms) {
            var all_near = _nearElementsCache.GetByCategories(settings.SearchForNearCategories);

            // Boxes must be registered before GetIntersected runs, because it looks them up by
            // UniqueId only from this cache.
            _intersectionCache.AddToCache(all_near);

            return _intersectionCache.GetIntersected(mainElement, transforms, settings.SearchingDistance,all_near);
        }
    }
    /// <summary>
    /// Holds the search-distance vector and the unlimited search directions, each mapped by the
    /// transform that TransformUtils builds from the view's right and up vectors; GetExtendedBox
    /// adds these vectors directly to outline corner points.
    /// </summary>
    public class OutlineBoxSearchDirectionsTransforms {
        
        private Transform T;
        public XYZ SearchDistanceVector;
        public List<XYZ> UnlimitedSearchSides;
        public OutlineBoxSearchDirectionsTransforms(XYZ viewRight, XYZ viewUp, XYZ searchDistanceVector, List<XYZ> unlimitedSearchSides) {
            T = TransformUtils.GetTransformToXYPlane(viewRight, viewUp);
            SearchDistanceVector = T.OfVector(searchDistanceVector);
            UnlimitedSearchSides = unlimitedSearchSides.Select(x => T.OfVector(x)).ToList();
        }
    }

    public class NearElementIntersectsCache {
        /// <summary>
        /// Maps a UniqueId to the element and its box; the box is null when the element has neither
        /// both curves nor a center, and that entry is kept so the box is not rebuilt.
        /// </summary>
        private readonly Dictionary<string, Tuple<ElementWithFaceMeasure, OrientedOutlineBox>> _cache;
        private XYZ _rightDir;
        private XYZ _upDir;

        public NearElementIntersectsCache(View view) {
            _cache = new Dictionary<string, Tuple<ElementWithFaceMeasure, OrientedOutlineBox>>();
            this._rightDir = view.RightDirection;
            this._upDir = view.UpDirection;
        }

        public void AddToCache(List<ElementWithFaceMeasure> allElements) {
            if (allElements == null) { return; }
            foreach (var element in allElements) {
                AddToCache(element);
            }
        }

        /// <summary>
        /// The first registration wins: an element whose UniqueId is already present keeps its old
        /// box, and null elements or elements with no UniqueId are ignored.
        /// </summary>
        public void AddToCache(ElementWithFaceMeasure element) {
            var uniqueId = element?.Element?.Instance?.UniqueId;
            if (uniqueId != null && !_cache.ContainsKey(uniqueId)) {
                _cache.Add(uniqueId, new Tuple<ElementWithFaceMeasure, OrientedOutlineBox> (element, BuildBox(element)));
            }
        }

        /// <summary>
        /// With both curves, the box spans their four end points. With only a center, it is a small
        /// square of half-size 0.01 along the view's right and up directions, so a point-like
        /// element still has an extent to intersect. Otherwise the result is null.
        /// </summary>
        public OrientedOutlineBox BuildBox(ElementWithFaceMeasure element) {
            if (element?.LengthCurve != null && element?.WidthCurve != null) {
                return new OrientedOutlineBox(
                    new List<XYZ>() {
                        element.LengthCurve.GetEndPoint(0),
                        element.LengthCurve.GetEndPoint(1),
                        element.WidthCurve.GetEndPoint(0),
                        element.WidthCurve.GetEndPoint(1) },
                    _rightDir, _upDir);
            } else if (element?.Center != null) {
                return new OrientedOutlineBox(
                    new List<XYZ>() {
                        element.Center + _rightDir*0.01,
                        element.Center + _rightDir.Negate()*0.01,
                        element.Center + _upDir*0.01,
                        element.Center + _upDir.Negate()*0.01 },
                    _rightDir, _upDir);
            }else{ return null; }
        }

        public List<ElementWithFaceMeasure> GetIntersected(ElementWithFaceMeasure mainElement, OutlineBoxSearchDirectionsTransforms transforms, double settingsSearchingDistance,
            List<ElementWithFaceMeasure> searchWithin
            ) {
            // Registers the main element as well, so its box is available even when it is not
            // among the searched elements.
            AddToCache(mainElement);
            var rVal = new List<ElementWithFaceMeasure>();

            var mainElementBox = GetBox(mainElement);
            if (mainElementBox != null) {
                mainElementBox = GetExtendedBox(mainElementBox, transforms, settingsSearchingDistance);

                foreach (var element in searchWithin) {

                    var thisElementBox = GetBox(element);

                    // && binds tighter than ||, so an element counts if its box meets the extended
                    // main box, or if it has no box and is a grid or level; grids and levels
                    // without a box are kept wherever they are.
                    if (mainElementBox.IsIntersecting(thisElementBox) ||
                        thisElementBox == null && element.Element.Instance.IsElementOfCategory(BuiltInCategory.OST_Grids, BuiltInCategory.OST_Levels)) {
                        rVal.Add(element);
                    }
                }
            }
            return rVal;
        }

        private OrientedOutlineBox GetBox(ElementWithFaceMeasure element) {
            var uniqueId = element?.Element?.Instance?.UniqueId;
            if (uniqueId != null && _cache.ContainsKey(uniqueId)) {
                return _cache[uniqueId].Item2;
             }
            return null;
        }

        /// <summary>
        /// Grows a copy of the main outline. Example: outline (0,0,0)-(2,1,0.5), one unlimited side
        /// (1,0,0), search vector (0,1,0), distance 2. Adding 300 along x to the minimum point
        /// pushes maximum x to 300. The search vector raises maximum y to 3 and lowers minimum y to
        /// -2. The Z steps give z from -300 to 300.5.
        /// </summary>
        private OrientedOutlineBox GetExtendedBox(OrientedOutlineBox mainElementBox, OutlineBoxSearchDirectionsTransforms transforms, double settingsSearchingDistance) {
            var rVal = new Outline(mainElementBox.Outline);

            bool first = false;

            // The first unlimited side is added to the minimum corner and each later one to the
            // maximum corner, each by 300 units.
            foreach (var unlimitedDirection in transforms.UnlimitedSearchSides) {
                if (!first) {
                    rVal.AddPoint(mainElementBox.Outline.MinimumPoint + unlimitedDirection * 300);
                    first = true;
                }
                else {
                    rVal.AddPoint(mainElementBox.Outline.MaximumPoint + unlimitedDirection * 300);
                }
            }

            rVal.AddPoint(rVal.MaximumPoint + transforms.SearchDistanceVector * settingsSearchingDistance);
            rVal.AddPoint(rVal.MinimumPoint + transforms.SearchDistanceVector.Negate() * settingsSearchingDistance);

            rVal.AddPoint(rVal.MaximumPoint + XYZ.BasisZ * 300);
            rVal.AddPoint(rVal.MinimumPoint + XYZ.BasisZ.Negate() * 300);

            return new OrientedOutlineBox(rVal);
        }
    }
}
