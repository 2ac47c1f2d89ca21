/*
 * Builds an ElementInfo for a host object or part and turns it into split curves or split points.
 * GetElementInfo runs first and fills in the extreme points, front and bottom planes, profile
 * curve, spacing, gap and inserts. SplitByType divides a curve according to a SpacingType. The
 * Provide* methods derive points around, at or between inserts, taking each insert's neighbours by
 * list index, so they depend on the sorting that OrderInserts applies inside GetElementInfo. The
 * wall-type gap table is loaded on first use and cached per instance.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.Extentions.BID.WallJoins.Configuration;
using BelveTra.SplitExtentions.Enums;
using BelveTra.SplitExtentions.Models;
using BelveTra.SplitExtentions.SplitBusinessLogic;
using BelveTra.SplitExtentions.Utilities;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Prism.Commands;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;

namespace BelveTra.SplitExtentions.Persistance.Providers
{
    public class ElementSplitPointsProvider
    {
        private Document _doc;
        private WallTypesXmlInformation _wallTypeGaps;
        SpacingType _spacingType;
            
        public ElementSplitPointsProvider(Document doc)
        {
            this._doc = doc;
        }
        public ElementSplitPointsProvider(Document doc, SpacingType spacingType)
        {
            this._doc = doc;
            this._spacingType = spacingType;
        }
        /// <summary>
        /// Loaded through InitalizeWallTypeGaps on the first get and reused afterwards. Setting a
        /// table injects it, and setting null makes the next get reload it.
        /// </summary>
        public WallTypesXmlInformation WallTypeGaps
        {
            get
            {
                if (_wallTypeGaps == null)
                    _wallTypeGaps = WallTypeGapInformationUtils.InitalizeWallTypeGaps();

                return _wallTypeGaps;
            }
            set
            {
                _wallTypeGaps = value;
            }
        }

        /// <summary>
        /// Start and End split from the chosen end using spacing and gap, run the minimal-length
        /// fixer, and can then refit segments so openings sit inside complete segments. Both,
        /// ByMiddle and InMiddle take spacing + gap as their step. InHalf and MaximalSpacing skip
        /// the fixer. Any other value returns null. minimalLengthFixer must be non-null except for
        /// InHalf and MaximalSpacing, and elementInfo must be non-null for Start and End.
        /// </summary>
        public List<Curve> SplitByType(SpacingType spacingType, double spacing, double gap, 
            Curve lc, SplitSegmentsByMinimalLengthFixer minimalLengthFixer, ElementInfo elementInfo)
        {
            List<Curve> split = null;

            switch (spacingType)
            {
                case SpacingType.Start:
                case SpacingType.End:
                    // The flag is true only for Start, so End measures from the opposite end of
                    // lc.
                    split = SplitUtilities.SplitBySpacing(lc, spacing, gap, spacingType == SpacingType.Start);
                    split = minimalLengthFixer.Provide(split);

                    // The refit runs only when the settings ask for it and the element has at
                    // least one insert.
                    if (elementInfo.FitOpeningsInSplitSegments && !CollectionUtils.IsNullOrEmptyIList(elementInfo.Inserts))
                    {
                        split = new InsertsFitInFullSpacingSegmentProvider(_doc, minimalLengthFixer)
                            .Provide(new InsertsFitInFullSegmentProviderArgs(split, spacingType, elementInfo));
                    }
                    break;
                case SpacingType.Both:
                    // Both gets two lengths: with spacing 4 and gap 0.02 it passes 4.02 and 4.01,
                    // the second carrying half the gap.
                    split = SplitUtilities.GetSplitedCurveBySpacingFromBoth(lc, spacing + gap, spacing + (gap / 2));
                    split = minimalLengthFixer.Provide(split);
                    break;
                case SpacingType.ByMiddle:
                    split = SplitUtilities.GetSplitedCurveBySpacingFromMiddle(lc, spacing + gap);
                    split = minimalLengthFixer.Provide(split);
                    break;
                case SpacingType.InMiddle:
                    split = SplitUtilities.GetSplitedCurveBySpacingInMiddle(lc, spacing + gap);
                    split = minimalLengthFixer.Provide(split);
                    break;
                case SpacingType.InHalf:
                    split = SplitUtilities.GetSplitedCurveBySpacingInHalf(lc);
                    break;
                case SpacingType.MaximalSpacing:
                    split = SplitUtilities.SplitByMaximalSpacing(lc, spacing, gap);
                    break;
            }

            return split;
        }

        /// <summary>
        /// When part is null the extreme points are measured on the host. With a null host
        /// an empty ElementInfo is returned. Inserts are ordered only when a spacing type is given.
        /// </summary>
        public ElementInfo GetElementInfo(HostObject hostObject, SpacingType? spacingType, Part part = null, SplitSettings splitSettings = null)
        {
            SplitSettings settings = null;
            var elementInfo = new ElementInfo();

            // Explicit settings win. Otherwise they are opened for the document's display unit
            // system.
            if (splitSettings != null)
                settings = splitSettings;
            else
                settings = SplitSettings.Open(_doc.DisplayUnitSystem);

            if(hostObject != null) 
            {            
                var collects = ElementOpeningsInfo.CollectOpenings(hostObject);                           

                var elementPlanes = new FrameVectorBase(hostObject);
                elementInfo.Planes = elementPlanes;
                                            
                // Extreme points are measured along LeftToRight, on the part when one is given and
                // otherwise on the host.
                ElementGeometryBoundaryUtils.GetMostDistantPointsOfElement(part ?? (Element)hostObject, elementPlanes.LeftToRight, out XYZ sP
                    , out XYZ eP, false, null);

                elementInfo.Parent = hostObject;
                elementInfo.FirstPoint = sP;
                elementInfo.LastPoint = eP;

                // Both planes pass through FirstPoint, so projecting the two points onto them
                // removes their offsets along Normal and BottomToTop relative to FirstPoint. The
                // projection must therefore follow plane creation.
                elementInfo.FrontPlane = Plane.CreateByNormalAndOrigin(elementPlanes.Normal, elementInfo.FirstPoint);
                elementInfo.BottomPlane = Plane.CreateByNormalAndOrigin(elementPlanes.BottomToTop, elementInfo.FirstPoint);
                elementInfo.FirstPoint = MovePointToPlane(elementInfo.FrontPlane, elementInfo.BottomPlane, elementInfo.FirstPoint);
                elementInfo.LastPoint = MovePointToPlane(elementInfo.FrontPlane, elementInfo.BottomPlane, elementInfo.LastPoint);
                          
                // The host must have a LocationCurve. Both profile properties hold the same curve
                // here.
                elementInfo.ProfileCurve = elementInfo.ProfileCurveByLocationLineParam = (hostObject.Location as LocationCurve).Curve;
                      
                elementInfo.PanelOrSheatLength = settings.PanelOrSheatLength;
                elementInfo.ProfileCurveDirection = elementInfo.ProfileCurve.Direction();
                elementInfo.ProfileCurveDirectionNegate = elementInfo.ProfileCurve.Direction().Negate();

                elementInfo.FitOpeningsInSplitSegments = settings.FitOpeningInCompleteSplitSegment;

                // Only MaximalSpacing uses MaxStudSpacing. Every other value, including null, uses
                // StudSpacing.
                if(spacingType == SpacingType.MaximalSpacing)
                    elementInfo.Spacing = settings.MaxStudSpacing;
                else if(spacingType == SpacingType.Both || spacingType == SpacingType.ByMiddle || spacingType == SpacingType.InMiddle)
                    elementInfo.Spacing = settings.StudSpacing;
                else
                    elementInfo.Spacing = settings.StudSpacing;

                // A gap is looked up only when the runtime type is exactly Wall. Other hosts get a
                // gap of 0.
                elementInfo.SplitGap = hostObject.GetType() == typeof(Wall) ? WallTypeGaps.GetGapDistanceForType(hostObject as Wall) : 0;
                Curve lc = elementInfo.ProfileCurveByLocationLineParam;
                // Inserts are built from the three opening collections, appended in the order
                // openings, system openings, profile openings, each using the split-by-elements
                // config and lc.
                elementInfo.Inserts.AddRange(HostObjectInsertUtils.GetHostInserts(collects.Openings, settings.SplitByElementsConfig, lc));
                elementInfo.Inserts.AddRange(HostObjectInsertUtils.GetHostInserts(collects.SystemOpenings, settings.SplitByElementsConfig, lc));
                elementInfo.Inserts.AddRange(HostObjectInsertUtils.GetHostInserts(collects.ProfileOpenings, settings.SplitByElementsConfig, lc));

                // Without a spacing type, the inserts keep that collection order.
                if (spacingType != null && spacingType.HasValue)
                    elementInfo.Inserts = OrderInserts(elementInfo, spacingType.Value).ToList();
            }

            return elementInfo;
        }

        /// <summary>
        /// Returns an empty ElementInfo when the part's parent is not a HostObject. Unlike the host
        /// overload, SplitGap is left unset and the spacing type comes from
        /// settings.SplitSpacingTypeOption, so settings must be non-null.
        /// </summary>
        public ElementInfo GetElementInfo(Part part, SplitSettings settings)
        {
            var elementInfo = new ElementInfo();
            var partParent = PartUtilities.GetPartParent(part) as HostObject;

            if (partParent != null)
            {
                var collects = ElementOpeningsInfo.CollectOpenings(partParent);

                var elementPlanes = new FrameVectorBase(partParent);
                elementInfo.Planes = elementPlanes;

                ElementGeometryBoundaryUtils.GetMostDistantPointsOfElement(part, elementPlanes.LeftToRight, out XYZ sP
                    , out XYZ eP, false, null);

                elementInfo.Parent = partParent;
                elementInfo.FirstPoint = sP;
                elementInfo.LastPoint = eP;
                elementInfo.FrontPlane = Plane.CreateByNormalAndOrigin(elementPlanes.Normal, elementInfo.FirstPoint);
                elementInfo.BottomPlane = Plane.CreateByNormalAndOrigin(elementPlanes.BottomToTop, elementInfo.FirstPoint);
                elementInfo.FirstPoint = MovePointToPlane(elementInfo.FrontPlane, elementInfo.BottomPlane, elementInfo.FirstPoint);
                elementInfo.LastPoint = MovePointToPlane(elementInfo.FrontPlane, elementInfo.BottomPlane, elementInfo.LastPoint);
                // The profile is the straight line between the part's projected extreme points, so
                // it stays straight even when the parent's location curve is an arc.
                elementInfo.ProfileCurve = elementInfo.ProfileCurveByLocationLineParam = LineUtils.NewLineBound(elementInfo.FirstPoint, elementInfo.LastPoint);
                      
                elementInfo.PanelOrSheatLength = settings.PanelOrSheatLength;
                elementInfo.ProfileCurveDirection = elementInfo.ProfileCurve.Direction();
                elementInfo.ProfileCurveDirectionNegate = elementInfo.ProfileCurve.Direction().Negate();

                elementInfo.FitOpeningsInSplitSegments = settings.FitOpeningInCompleteSplitSegment;

                if(settings.SplitSpacingTypeOption.Value == SpacingType.MaximalSpacing)
                    elementInfo.Spacing = settings.MaxStudSpacing;
                else if(settings.SplitSpacingTypeOption.Value == SpacingType.Both || settings.SplitSpacingTypeOption.Value == SpacingType.ByMiddle || settings.SplitSpacingTypeOption.Value == SpacingType.InMiddle)
                    elementInfo.Spacing = settings.StudSpacing;
                else
                    elementInfo.Spacing = settings.StudSpacing;

                Curve lc = elementInfo.ProfileCurveByLocationLineParam;
                elementInfo.Inserts.AddRange(HostObjectInsertUtils.GetHostInserts(collects.Openings, settings.SplitByElementsConfig, lc));
                elementInfo.Inserts.AddRange(HostObjectInsertUtils.GetHostInserts(collects.SystemOpenings, settings.SplitByElementsConfig, lc));
                elementInfo.Inserts.AddRange(HostObjectInsertUtils.GetHostInserts(collects.ProfileOpenings, settings.SplitByElementsConfig, lc));
                                
                if(settings.SplitSpacingTypeOption.Value != null)
                    elementInfo.Inserts = OrderInserts(elementInfo, settings.SplitSpacingTypeOption.Value.Value).ToList();
            }

            return elementInfo;
        }

        /// <summary>
        /// For End, inserts are measured from endpoint 1 against the reversed curve direction;
        /// otherwise from endpoint 0 along the direction. Each insert's LocationCurveOnHostLC is
        /// set before sorting. Arcs are ordered by distance along the arc and lines by a
        /// directional point comparer. If preparing the curves throws, the inserts are returned in
        /// their existing order.
        /// </summary>
        private IEnumerable<HostInsert> OrderInserts(ElementInfo elementInfo, SpacingType spacingType)
        {
            var inserts = elementInfo.Inserts;

            try
            {
                if (!CollectionUtils.IsNullOrEmptyList(inserts))
                {
                    var direction = spacingType == SpacingType.End ?
                        CurveUtils.GetEndPoint(elementInfo.ProfileCurveByLocationLineParam, 1) :
                        CurveUtils.GetEndPoint(elementInfo.ProfileCurveByLocationLineParam, 0);

                    var vector = spacingType == SpacingType.End ? elementInfo.ProfileCurve.Direction().Negate() : elementInfo.ProfileCurve.Direction();
                    // The direction-adjusted clone is only tested for being an Arc.
                    // ProfileCurveByLocationLineParam itself is left as it is.
                    var profileCurveByLocationLineParamClone = elementInfo.ProfileCurveByLocationLineParam.Clone();
                    profileCurveByLocationLineParamClone = CurveUtils.MakeCurveGoDirection(profileCurveByLocationLineParamClone, vector);

                    foreach (HostInsert item in inserts)
                    {
                        // For example, with End on a line running +X the vector is -X, so each
                        // insert curve is turned to run -X and its endpoint 0 is the side met
                        // first when walking from the end.
                        item.LocationCurveOnHostLC = CurveUtils.MakeCurveGoDirection(item.LocationLine, vector);

                        if (elementInfo.ProfileCurveByLocationLineParam is Arc)
                        {
                            // On an arc host the straight location line is replaced by its
                            // projection onto the arc, but only when the projection succeeds.
                            var arc = ProjectionUtils.ProjectLineToArcByArcCenter(item.LocationLine, elementInfo.ProfileCurveByLocationLineParam as Arc, true);

                            if (arc != null)
                                item.LocationCurveOnHostLC = arc;
                        }
                    }

                    if (profileCurveByLocationLineParamClone is Arc)
                        return inserts.OrderBy(x => CurveUtils.GetDistanceOnArc(elementInfo.ProfileCurveByLocationLineParam as Arc, direction, x.LocationCurveOnHostLC.GetEndPoint(0)));
                    else
                        return inserts.OrderBy(x => x.LocationCurveOnHostLC.GetEndPoint(0), new XYZ_ByDirectionComparer(vector));
                }
            }
            catch { }

            return inserts;
        }

        /// <summary>
        /// Walks the inserts in list order and passes each one with its previous and next
        /// neighbours, which are null at the ends. With three inserts, index 0 gets (null, 1),
        /// index 1 gets (0, 2) and index 2 gets (1, null). A null elementInfo or no inserts yields
        /// an empty list.
        /// </summary>
        public List<XYZ> ProvideAroundInserts(ElementInfo elementInfo)
        {
            List<XYZ> splitVownBetweenInserts = new List<XYZ>();

            if(elementInfo?.Inserts?.Count > 0) 
                for (int i = 0; i < elementInfo.Inserts.Count; i++)
                {
                    HostInsert currentOpening = elementInfo.Inserts[i];
                    HostInsert openingBefore = null;
                    HostInsert openingAfter = null;

                    if (i > 0)
                        openingBefore = elementInfo.Inserts[i - 1];

                    if (i < elementInfo.Inserts.Count - 1)
                        openingAfter = elementInfo.Inserts[i + 1];

                    // A fresh clone of the profile curve goes to each call.
                    var points = HostObjectInsertUtils.GetSplitPointsAroundHostInsert(currentOpening, openingBefore, openingAfter,
                            elementInfo.ProfileCurve.Clone());
                    splitVownBetweenInserts.AddRange(points);
                }

            return splitVownBetweenInserts;
        }

        /// <summary>
        /// Same neighbour walk as ProvideAroundInserts, but keeps the side names too. Points and
        /// sides are appended in step from each call's pair.
        /// </summary>
        public (List<XYZ>, List<FrameSide>) ProvideAroundInsertsWithSideNames(ElementInfo elementInfo)
        {
            List<XYZ> splitPoints = new List<XYZ>();
            List<FrameSide> splitItems = new List<FrameSide>();

            if (elementInfo?.Inserts?.Count > 0)
                for (int i = 0; i < elementInfo.Inserts.Count; i++)
                {
                    HostInsert currentOpening = elementInfo.Inserts[i];
                    HostInsert openingBefore = null;
                    HostInsert openingAfter = null;

                    if (i > 0)
                        openingBefore = elementInfo.Inserts[i - 1];

                    if (i < elementInfo.Inserts.Count - 1)
                        openingAfter = elementInfo.Inserts[i + 1];

                    var side = HostObjectInsertUtils.GetSplitPointsAroundHostInsertWithSideNames(currentOpening, openingBefore, openingAfter,
                            elementInfo.ProfileCurve.Clone());
                    splitPoints.AddRange(side.Item1);
                    splitItems.AddRange(side.Item2);
                }

            return (splitPoints, splitItems);
        }

        /// <summary>
        /// Takes the midpoint of each insert's location line. On an arc profile the chord midpoint
        /// lies off the arc, so it is projected onto it first. A point is kept only if it lies on
        /// the curve within 0.0001 and is not an endpoint.
        /// </summary>
        public List<XYZ> ProvideInMiddleOfInserts(ElementInfo elementInfo)
        {
            var result = new List<XYZ>();
            
            if(elementInfo.Inserts?.Count > 0)
                for (int i = 0; i < elementInfo.Inserts.Count; i++)
                {
                    var middle = elementInfo.Inserts[i].LocationLine.GetMiddlePointOfCurve();

                    if (elementInfo.ProfileCurve is Arc)
                        middle = ProjectionUtils.GetPointProjected(elementInfo.ProfileCurve, middle);

                    if (elementInfo.ProfileCurve.IsOnCurveAndNotEndPoint(middle, 0.0001))
                        result.Add(middle);
                }

            return result;
        }

        /// <summary>
        /// Produces the midpoint between the midpoints of each consecutive pair of inserts, so n
        /// inserts give at most n - 1 points and a single insert gives none. Inserts must be
        /// non-null here.
        /// </summary>
        public List<XYZ> ProvideInMiddleBetweenInserts(ElementInfo elementInfo)
        {
            var result = new List<XYZ>();

            if (elementInfo.Inserts.Count > 0)
                for (int i = 0; i < elementInfo.Inserts.Count - 1; i++)
                {
                    var start = elementInfo.Inserts[i].LocationLine.GetMiddlePointOfCurve();
                    var end = elementInfo.Inserts[i + 1].LocationLine.GetMiddlePointOfCurve();
                    var middle = PointUtils.GetMiddlePoint(start, end);

                    if (elementInfo.ProfileCurve is Arc)
                        middle = ProjectionUtils.GetPointProjected(elementInfo.ProfileCurve, middle);

                    if (elementInfo.ProfileCurve.IsOnCurveAndNotEndPoint(middle, 0.0001))
                        result.Add(middle);
                }

            return result;
        }

        /// <summary>
        /// Points at insert midpoints come first and points between inserts follow; the result is
        /// not re-sorted along the curve. For example, two inserts give up to three points, in the
        /// order mid 0, mid 1, then between.
        /// </summary>
        public List<XYZ> ProvideMiddleOfInsertsAndInMiddleBetweenInserts(ElementInfo elementInfo)
        {
            var result = new List<XYZ>();

            if (elementInfo.Inserts.Count > 0)
            {
                var inMiddleOfInserts = ProvideInMiddleOfInserts(elementInfo);

                if (!CollectionUtils.IsNullOrEmptyIList(inMiddleOfInserts))
                    result.AddRange(inMiddleOfInserts);

                var inMiddleBetweenInserts = ProvideInMiddleBetweenInserts(elementInfo);

                if (!CollectionUtils.IsNullOrEmptyIList(inMiddleBetweenInserts))
                    result.AddRange(inMiddleBetweenInserts);
            }

            return result;
        }

        /// <summary>
        /// Projects onto planeOne and then onto planeTwo. If either projection throws, null is
        /// returned.
        /// </summary>
        private XYZ MovePointToPlane(Plane planeOne, Plane planeTwo, XYZ point)
        {
            XYZ newStartPoint = null;

            try
            {
                point = ProjectionUtils.PointProjectionOnPlane(planeOne, point);
                point = ProjectionUtils.PointProjectionOnPlane(planeTwo, point);

                return point;
            }
            catch { }

            return newStartPoint;
        }
    }
}
