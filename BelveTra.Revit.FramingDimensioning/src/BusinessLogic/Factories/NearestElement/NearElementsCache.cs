/*
 * Hands out face-measure objects for the view's elements of the requested categories and builds
 * each one at most once. The view's element list and the factory are fixed at construction. Built
 * results are kept across calls, keyed by element UniqueId.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB.Structure;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.NearestElement
{
    public class NearElementsCache {
        private readonly List<ElementOrLinkedElement> _allElementsInView;
        private readonly Func<ElementOrLinkedElement, ElementWithFaceMeasure> _factory;

        /// <summary>
        /// Keyed by UniqueId, so an element matched by several category requests is built once, and
        /// the same object is returned each time.
        /// </summary>
        readonly Dictionary<string, ElementWithFaceMeasure> _cached = new Dictionary<string, ElementWithFaceMeasure>();
        public NearElementsCache(List<ElementOrLinkedElement> allElementsInView, Func<ElementOrLinkedElement, ElementWithFaceMeasure> factory) {
            this._factory = factory;
            this._allElementsInView = allElementsInView;
        }

        public List<ElementWithFaceMeasure> GetByCategories(List<BuiltInCategory> bics) {
            var rVal = new List<ElementWithFaceMeasure>();

            var all = _allElementsInView.FindAll(x => bics.Contains(CategoryUtils.GetBuiltInCategory(x.Instance.Category)));
            foreach (ElementOrLinkedElement element in all) {
                var e = element.Instance;
                var uniqueId = e.UniqueId;

                // The factory runs only on the first request for an element; later calls reuse the
                // stored result even if the element has changed since.
                if (!_cached.ContainsKey(uniqueId)) {
                    _cached.Add(uniqueId, _factory(element));
                }
                rVal.Add(_cached[uniqueId]);
            }

            return rVal;
        }
    }
}
