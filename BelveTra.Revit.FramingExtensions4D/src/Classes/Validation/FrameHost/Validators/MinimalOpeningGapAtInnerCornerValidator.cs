/*
 * Checks how close an opening's header comes to side boundaries and builds the boundary
 * intersector the validators use. The validator runs a horizontal bound line through the header
 * start, obtains intersections from the injected provider, and fails the opening when the smallest
 * distance from a hit to either header end is below a minimum. GetInnerCompoundStructureParts
 * produces such a provider: it takes the parts bound to the host's innermost non-virtual layer and
 * turns them into bounding plane pairs along the left-to-right vector. The returned function
 * intersects lines with those pairs. A static helper separately rebuilds the parts of a set of
 * framing hosts inside one subtransaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.DB;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.Validators
{
    public class MinimalOpeningGapAtInnerCornerValidator : IPreFrameValidator
    {
        private readonly FrameOpening _fOpening;
        private readonly double _minimalDistance;
        private readonly Document _doc;

        private readonly GeometryAnalyzer.ValueObjects.FrameVectorBase _fv;
        private readonly Func<Line, List<XYZ>> _intersectionProvider;

        public MinimalOpeningGapAtInnerCornerValidator(
            FrameOpening fOpening,
            double minimalDistance,
            Document doc,
            GeometryAnalyzer.ValueObjects.FrameVectorBase fv,
            Func<Line, List<XYZ>> intersectionProvider)
        {
            _fOpening = fOpening;
            _minimalDistance = minimalDistance;
            _doc = doc;
            _fv = fv;
            _intersectionProvider = intersectionProvider;
        }

        public ValidationResult Validate()
        {
            try
            {
                var headerLine = _fOpening.OpeningInfo.GetTopLine(_fv);
                var distanceToTop = CheckDistanceToSides(headerLine);

                // Equality passes; any exception leaves the result valid.
                if (distanceToTop.IsLessAndNotEqual(_minimalDistance))
                {
                    return new ValidationResult
                    {
                        Element = _fOpening.OpeningInfo.GetOpening(_doc),
                        Message = FramingLocalizationUtils.GetString("globalCaptionValidationMinimalOpeningGapAtInnerCorner"),
                        IsValid = false
                    };
                }
            }
            catch
            {
            }

            return ValidationResult.GetValid();
        }
        private double CheckDistanceToSides(Line headerLine)
        {
            try
            {
                var headerStart = headerLine.GetEndPoint(0);
                var headerEnd = headerLine.GetEndPoint(1);
                // The probe line is bound, running 100 units to each side of the header start
                // along the left-to-right vector, so only intersections within that span are
                // found.
                var line = LineUtils.NewLineBound(
                    headerStart + _fv.LeftToRight.Negate() * 100,
                    headerStart + _fv.LeftToRight * 100);
                
                var points = _intersectionProvider(line);

                if (points.Any())
                {

                    // Both header ends are measured against every intersection and the single
                    // smallest value is the result. Example: hits 0.2 from the start and 1.5 from
                    // the end give 0.2. No hits or an exception give double.MaxValue, which always
                    // passes.
                    var dist = points.Select(p => p.GetDistance(headerStart, double.MaxValue))
                        .Concat(points.Select(p => p.GetDistance(headerEnd, double.MaxValue))).Min(); ;

                    return dist;
                }
            }
            catch
            {
            }

            return double.MaxValue;
        }

        /// <summary>
        /// Opens one subtransaction on the first host's document, then resets and recreates the
        /// parts of each host. Revit only allows a subtransaction inside an open transaction on
        /// that document. An exception inside the loop stops the remaining hosts, but the
        /// subtransaction is still committed in finally. An empty list makes reading Document on a
        /// null host throw, which the outer catch absorbs.
        /// </summary>
        public static void ResetCreateParts(List<FramingHost> allFrameHosts)
        {
            try
            {
                using (var st = new SubTransaction(allFrameHosts.FirstOrDefault().Document))
                {
                    try
                    {
                        st.Start();
                        foreach (var framingHost in allFrameHosts)
                        {
                            framingHost.ParentHost.ResetPartsToOriginal();
                            framingHost.ParentHost.CreateParts();
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        SubTransactionUtilities.Commit(st);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

    }


    /// <summary>
    /// Builds the intersection function used as the intersectionProvider of the opening validators
    /// from the innermost parts of the manager's frame host.
    /// </summary>
    public class GetInnerCompoundStructureParts
    {
        private readonly WallFramingManager _frameManager;

        public GetInnerCompoundStructureParts(WallFramingManager frameManager)
        {
            _frameManager = frameManager;
        }

        public Func<Line, List<XYZ>>  GetIntersector()
        {
            // Returns null when the manager has no openings. Otherwise the bounding planes are
            // computed once here and captured, so every call of the returned function reuses them.
            if (_frameManager.FrameHostOpenings?.Any() == true)
            {
                var planes = GetMostInnerPartsLengthBound(_frameManager.FrameHost);
                return (l) => GetIntersections(l, planes);
            }

            return null;

        }

        /// <summary>
        /// Collects the intersections of the line with every plane pair into one list. If the
        /// captured planes are null this throws, and the validators' catch blocks turn that into a
        /// valid result.
        /// </summary>
        private List<XYZ> GetIntersections(Line line, List<TwoBoundingPlanes> planes)
        {
            var points = planes.SelectMany(p => p.GetIntersections(line)).ToList();

            return points;
        }

        private static List<TwoBoundingPlanes> GetMostInnerPartsLengthBound(FramingHost frameHost)
        {
            try
            {
                var allParts = frameHost.ParentHost.GetAllParts();
                var allLayersWithParts = GetInternalLayerWithPartsBinding(frameHost, allParts);
                if (allLayersWithParts.Any())
                {
                    // Only the first bound layer's parts are used; null is returned when no layer
                    // binds or on any exception.
                    var partsOnOneLayer = allLayersWithParts.FirstOrDefault().Item2;
                    return GetBoundingPlanesByDirection(partsOnOneLayer, frameHost.Fv.LeftToRight);
                }
            }
            catch
            {
                // ignored
            }
            return null;
        }

        private static List<Tuple<CompoundStructureLayerInfo, List<Part>>> GetInternalLayerWithPartsBinding(
            FramingHost frameHost,
            List<Part> allParts)
        {
            // The list holds a single entry: the last layer that is not virtual. It is null if
            // every layer is virtual.
            var internallayers = new List<CompoundStructureLayerInfo>()
            {
                HostObjectProfileUtilities.GetAllLayers(frameHost.ParentHost).LastOrDefault(x => x.IsVirtualLayer() == false)
            };

            return HostObjectProfileUtilities.BindLayersWithParts(internallayers, allParts, frameHost.Fv.BottomToTop);
        }

        private static List<TwoBoundingPlanes> GetBoundingPlanesByDirection(List<Part> parts, XYZ direction)
        {
            return parts.GetManyFromElementsByDirection(direction);
        }

    }
}
