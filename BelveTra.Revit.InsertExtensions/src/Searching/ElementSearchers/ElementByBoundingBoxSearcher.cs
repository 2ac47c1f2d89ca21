/*
 * Finds elements of the configured category whose bounding boxes lie near the host's outline,
 * inside one document that may be the main model or a linked model. When a document transform is
 * given, the host outline is mapped from main-model coordinates into that document's space before
 * filtering. The Revit collector keeps elements near the outline, drops element types and the
 * host, and restricts to the category and a validity predicate built against the main document.
 * Each match goes to the caller's selector together with the document transform. Any exception
 * while the query is being built yields an empty sequence.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.InsertExtensions.Model.Base;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.InsertExtensions.Searching.ElementSearchers
{
    public class ElementByBoundingBoxSearcher : IElementSearcher
    {
        private Document _currentDocument;
        private ConnTypeSettings _connectionSettings;
        /// <summary>
        /// Integer category ids searched among all elements rather than only curve-driven ones;
        /// read once in the constructor.
        /// </summary>
        private HashSet<int> _allowedPointbasedCategories; 
        private ElementHost _host;
        /// <summary>
        /// Maps the searched document into main-model coordinates; null is handed to the selector
        /// as the identity transform.
        /// </summary>
        private Transform _documentTransform;
        /// <summary>
        /// Used for the validity predicate even when _currentDocument is a linked document.
        /// </summary>
        private Document _mainDocument;

        public ElementByBoundingBoxSearcher(
            ElementHost host,
            Document currentDocument,
            ConnTypeSettings connectionSettings,
            Transform documentTransform,
            Document mainDocument)
        {
            _currentDocument = currentDocument;
            _mainDocument = mainDocument;
            _documentTransform = documentTransform;
            _host = host;
            _connectionSettings = connectionSettings;
            _allowedPointbasedCategories = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.SmartDetailsGlobalSettings
                .GetAllowedPointBasedElementsInConnectionIntersectionSearch();
        }

        public IEnumerable<T> GetIntersectingElements<T>(Func<Element, Transform, T> selector)
        {
            try
            {
                // A link instance whose link isn't loaded gives a null document, which falls
                // through to the empty result.
                if (_currentDocument != null)
                {
                    var outline = _host.GetOutline();
                    // The host outline is in main-model coordinates; for a linked document it is
                    // mapped into the link's coordinates. The box is rebuilt from all eight corners
                    // because rotation can swap corners: a 90° turn about Z maps min (0,0) and max
                    // (2,1) to (0,0) and (-1,2).
                    if(_documentTransform != null)
                    {
                        var inverse = _documentTransform.Inverse;
                        var min = outline.MinimumPoint;
                        var max = outline.MaximumPoint;
                        outline = new XYZ[]
                            {
                                new XYZ(min.X, min.Y, min.Z),
                                new XYZ(max.X, min.Y, min.Z),
                                new XYZ(min.X, max.Y, min.Z),
                                new XYZ(max.X, max.Y, min.Z),
                                new XYZ(min.X, min.Y, max.Z),
                                new XYZ(max.X, min.Y, max.Z),
                                new XYZ(min.X, max.Y, max.Z),
                                new XYZ(max.X, max.Y, max.Z),
                            }
                            .Select(p => inverse.OfPoint(p))
                            .ToArray()
                            .GetOutlineFromPoints();
                    }
                    // Used as the tolerance of BoundingBoxIntersectsFilter, so boxes within this
                    // distance of the outline also pass.
                    var maximalSearchingDistance = _connectionSettings.MaximalSearchingDistance;

                    var collector = new FilteredElementCollector(_currentDocument);

                    // Categories in the allowed set, and walls, are searched among all elements;
                    // every other category only among curve-driven elements.
                    if (!_allowedPointbasedCategories.Contains(_connectionSettings.CategoryId.IntegerValue))
                    {
                        if(!_connectionSettings.CategoryId.IntegerValue.IsCategoryOneOf(BuiltInCategory.OST_Walls))
                        {
                            collector.WhereElementIsCurveDriven();
                        }
                    }

                    // The trailing Where and Select are deferred LINQ, so the predicate and the
                    // selector run only when the caller enumerates the result.
                    return collector.WherePasses(new BoundingBoxIntersectsFilter(outline,
                            maximalSearchingDistance))
                        .WhereElementIsNotElementType()
                        .Excluding(_host.GetHostId())
                        .OfCategoryId(_connectionSettings.CategoryId)
                        .Where(Model.IntersectionsFinder.GetValidAroundElementPredicate(_connectionSettings, _mainDocument))
                        .Select(e => selector(e, _documentTransform ?? Transform.Identity));
                }
            }
            catch { }
            // Reached when the document is null or building the query threw.
            return Enumerable.Empty<T>();
        }
    }
}
