/*
 * Finds joinery detail elements near a beam and records each one as an initial cutout on the
 * beam's start or end. SearchForStructuralConnectorsOnBeam collects elements through the beam's
 * bounding-box lookup and keeps only those that at least one of eight detail-type predicates
 * accepts. It hands what remains to AddConnectorsOnEnds, which runs eight type-specific searches
 * in a fixed order over that same list. Each accepted element gets a cutout in
 * parsedBeam.InitialCutouts and joins a start-side or end-side list, chosen by its distance to the
 * endpoints of LC_by_Solids. Those two lists go to the beam only after every search has finished.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.BraceShoulderCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.DovtailCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.ProfileCutParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SimpleScarfCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.TenonCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;

using Autodesk.Revit.DB;

using System;
using System.Collections.Generic;

using static BelveTra.Utilities.CollectionUtils;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts
{
    /// <summary>
    /// The class holds no fields, so every call works only on the IParsedBeam it is given. It
    /// changes that beam's InitialCutouts and its start and end detail collections.
    /// </summary>
    public class CutsByDetailOnBeamEndsCollector : ICutsByDetailOnBeamCollector
    {
        /// <summary>
        /// Entry point of the collector. It returns nothing and throws nothing: the empty catch
        /// below swallows any exception. A failure part-way through leaves whatever cutouts were
        /// already added to parsedBeam and silently skips the rest.
        /// </summary>
        public void SearchForStructuralConnectorsOnBeam(IParsedBeam parsedBeam)
        {
            try
            {
                // The candidate elements come from the beam's bounding-box query. This list is
                // filtered in place below, and the same instance is passed on to the searches.
                var elementsRange = parsedBeam.FindElementsByBeamBoundingBox();
                // A null or empty result ends the search with no change to the beam.
                if (!Utilities.CollectionUtils.IsNullOrEmptyIList(elementsRange))
                {
                    // RemoveAll drops an element only when all eight predicates reject it, so the
                    // list keeps every element that at least one detail type recognises. Each
                    // element is cast with as, so a non-FamilyInstance reaches the predicates as
                    // null, and its fate then depends on how they treat null.
                    elementsRange.RemoveAll(x =>
                        DovtailMortiseByDetailCutParser.IsDovtailMortiseElement(
                                 x as FamilyInstance).Not() &&
                        DovtailTenonByDovtailDetailCutParser.IsDovtailTenonsElement(
                            x as FamilyInstance).Not()  &&
                        TenonByDetailCutParser.IsRoundedTenon(
                            x as FamilyInstance).Not()  &&
                        MortiseByMortiseDetailCutParser.IsMortiseElement(
                            x as FamilyInstance).Not()  &&
                        ProfileContourByDetailCutParserHundeger.IsProfileContourByDetail(
                            x as FamilyInstance).Not()  &&
                        DovtailRectangleMortiseByDetailCutParser.IsDovtailRectangleMortiseElement(
                             x as FamilyInstance).Not() &&
                        SimpleScarfByDetailBtl.IsSimpleScarfByDetail(
                            x as FamilyInstance).Not()  &&
                        BraceShoulderByDetailHundeger.IsBraceShoulderByDetail(
                            x as FamilyInstance).Not()
                    );
                    // Checked again because the filter may have removed every element.
                    if (!Utilities.CollectionUtils.IsNullOrEmptyIList(elementsRange))
                    {
                        // All searches in AddConnectorsOnEnds share the filtered list, and each
                        // picks its own detail type out of it.
                        AddConnectorsOnEnds(parsedBeam, elementsRange);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs the searches in sequence. Each search has its own rule for which host it accepts
        /// and whether it tests the point against BP. All of them share the same endpoint-distance
        /// test for Left versus Right, append to parsedBeam.InitialCutouts, and add the element to
        /// detailsOnLeft or detailsOnRight.
        /// </summary>
        private void AddConnectorsOnEnds(IParsedBeam parsedBeam,
            List<Element> elementsRange)
        {
            // Endpoints 0 and 1 of LC_by_Solids are the reference for every Left/Right decision
            // below; Left means nearer to endpoint 0.
            var startPoint = CurveUtils.GetEndPoint(parsedBeam.LC_by_Solids, 0);
            var endPoint = CurveUtils.GetEndPoint(parsedBeam.LC_by_Solids, 1);
            // If either endpoint is missing, the method does nothing at all, including no call to
            // DetailsOnStart or DetailsOnEnd.
            if (startPoint is not null && endPoint is not null)
            {
                // These lists collect results across all searches and reach the beam only at the
                // end, so each holds every detail found for that end, in search order.
                var detailsOnLeft = new List<Element>();
                var detailsOnRight = new List<Element>();

                //search Dovtail Mortise
                var dovtailsMortiseDetailsRange =
                    DovtailMortiseByDetailCutParser
                        .FindDovtailMortises(elementsRange);
                // Each finder's result is checked for null or empty before the loop, so a search
                // that finds nothing falls through to the next one.
                if (!Utilities.CollectionUtils.IsNullOrEmptyIList(dovtailsMortiseDetailsRange))
                {
                    foreach (var dovtailMortise in dovtailsMortiseDetailsRange)
                    {
                        // This search takes only dovetail mortises whose Host is set and whose
                        // host id differs from E's id. The rectangle, dovetail tenon, rounded
                        // tenon, profile, brace shoulder and scarf searches below require the
                        // opposite: a host id equal to E's.
                        if (dovtailMortise.Host is not null && dovtailMortise.Host?.Id != parsedBeam.E.Id)
                        {
                            // GetLocationPointPoint supplies the placement point here; the
                            // rectangle and tenon-mortise searches use GetLocationPointByConnector
                            // instead.
                            var pointDetail = dovtailMortise.GetLocationPointPoint();
                            // The point must pass BP.IsPointInside with the arguments true and
                            // 0.017. A null point, or one that fails the check, is skipped without
                            // a cutout.
                            if (pointDetail is not null && parsedBeam.BP.IsPointInside(pointDetail, true, 0.017))
                            {
                                // The direction is the normalized cross product of
                                // FacingOrientation and HandOrientation. The null-conditional call
                                // gives null when GetCrossProduct returns null, and that case
                                // skips the element.
                                var dir = dovtailMortise.FacingOrientation
                                    .GetCrossProduct(dovtailMortise.HandOrientation)
                                    ?.Normalize();

                                if (dir is not null)
                                {
                                    // A segment running 100000 units from the point along the unit
                                    // direction approximates a ray. It is built only in the
                                    // forward direction from the point.
                                    var intersectLeft = 
                                        pointDetail.NewLineBound(pointDetail + dir * 100000)
                                        .CurvePlaneIntersection(parsedBeam.BP.Left);
                                    var intersectRight =
                                        pointDetail.NewLineBound(pointDetail + dir * 100000)
                                        .CurvePlaneIntersection(parsedBeam.BP.Right);

                                    // Hitting either side plane is enough. The intersection
                                    // results are used only for this check and nowhere else.
                                    if (intersectLeft is not null ||
                                        intersectRight is not null)
                                    {
                                        // Ties go Right because the comparison is strict. With
                                        // distances 2 to the start and 5 to the end the cut is
                                        // Left; with 3 and 3 it is Right.
                                        var cutPosition = pointDetail.DistanceTo(startPoint) <
                                            pointDetail.DistanceTo(endPoint)
                                            ? CutPosition.Left
                                            : CutPosition.Right;

                                        // Recorded as DovetailMortiseTenon. The Left or Right
                                        // position chosen above is stored with the cutout and also
                                        // decides which list receives the element.
                                        parsedBeam.InitialCutouts.Add(new()
                                        {
                                            CuttingElement = dovtailMortise,
                                            Position = cutPosition,
                                            Type = CutType.DovetailMortiseTenon
                                        });

                                        // The position comes from the ternary above, so it is
                                        // always Left or Right and both cases together cover every
                                        // value it can take.
                                        switch (cutPosition)
                                        {
                                            case CutPosition.Left:
                                                {
                                                    detailsOnLeft.Add(dovtailMortise);
                                                    break;
                                                }
                                            case CutPosition.Right:
                                                {
                                                    detailsOnRight.Add(dovtailMortise);
                                                    break;
                                                }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The same variable now holds dovetail rectangle mortises. The previous list's
                // elements were already recorded, so it is not needed again.
                dovtailsMortiseDetailsRange =
                    DovtailRectangleMortiseByDetailCutParser
                        .FindDovtailRectangleMortises(elementsRange);
                if (!Utilities.CollectionUtils.IsNullOrEmptyIList(dovtailsMortiseDetailsRange))
                {
                    foreach (var dovtailMortise in dovtailsMortiseDetailsRange)
                    {
                        // Unlike the first search, this one requires the host id to equal E's id.
                        if (dovtailMortise.Host is not null && dovtailMortise.Host?.Id == parsedBeam.E.Id)
                        {
                            // The placement point comes from the connector rather than
                            // GetLocationPointPoint. A null point, or one failing
                            // BP.IsPointInside, skips the element.
                            var pointDetail = dovtailMortise.GetLocationPointByConnector();
                            if (pointDetail is not null && parsedBeam.BP.IsPointInside(pointDetail, true, 0.017))
                            {
                                var dirL = dovtailMortise.GetDetailLenghtDirection();
                                var dirT = dovtailMortise.GetDetailWidthDirection();
                                // The side-plane test uses the detail normal directly, not a cross
                                // product as in the other two plane-tested searches; a null normal
                                // skips the element.
                                var dir = dovtailMortise.GetDetailNormal();

                                if (dir is not null)
                                {
                                    var intersectLeft =
                                        pointDetail.NewLineBound(pointDetail + dir * 100000)
                                        .CurvePlaneIntersection(parsedBeam.BP.Left);
                                    var intersectRight =
                                        pointDetail.NewLineBound(pointDetail + dir * 100000)
                                        .CurvePlaneIntersection(parsedBeam.BP.Right);

                                    if (intersectLeft is not null ||
                                        intersectRight is not null)
                                    {
                                        var cutPosition = pointDetail.DistanceTo(startPoint) <
                                            pointDetail.DistanceTo(endPoint)
                                            ? CutPosition.Left
                                            : CutPosition.Right;

                                        // Recorded as DovetailRectangleTenon, with the same
                                        // Left/Right placement rule as the first search.
                                        parsedBeam.InitialCutouts.Add(new()
                                        {
                                            CuttingElement = dovtailMortise,
                                            Position = cutPosition,
                                            Type = CutType.DovetailRectangleTenon
                                        });

                                        switch (cutPosition)
                                        {
                                            case CutPosition.Left:
                                                {
                                                    detailsOnLeft.Add(dovtailMortise);
                                                    break;
                                                }
                                            case CutPosition.Right:
                                                {
                                                    detailsOnRight.Add(dovtailMortise);
                                                    break;
                                                }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //search Tenon Mortise
                var tenonMortiseDetailsRange =
                    MortiseByMortiseDetailCutParser
                        .FindTenonMortises(elementsRange);
                if (!Utilities.CollectionUtils.IsNullOrEmptyIList(tenonMortiseDetailsRange))
                {
                    foreach (var tenonMortise in tenonMortiseDetailsRange)
                    {
                        // Tenon mortises follow the first search's host rule: a host is required
                        // and its id must differ from E's.
                        if (tenonMortise.Host is not null && tenonMortise.Host?.Id != parsedBeam.E.Id)
                        {
                            var pointDetail = tenonMortise.GetLocationPointByConnector();
                            if (pointDetail is not null && parsedBeam.BP.IsPointInside(pointDetail, true, 0.017))
                            {
                                var dirL = tenonMortise.GetDetailLenghtDirection();
                                var dirT = tenonMortise.GetDetailWidthDirection();

                                // Here the direction is the normalized cross product of the
                                // detail's length and width directions, so it is perpendicular to
                                // both. A null result skips the element.
                                var dir = dirL.GetCrossProduct(dirT)?.Normalize();
                                if (dir is not null)
                                {
                                    var intersectLeft =
                                        pointDetail.NewLineBound(pointDetail + dir * 100000)
                                        .CurvePlaneIntersection(parsedBeam.BP.Left);
                                    var intersectRight =
                                        pointDetail.NewLineBound(pointDetail + dir * 100000)
                                        .CurvePlaneIntersection(parsedBeam.BP.Right);

                                    if (intersectLeft is not null ||
                                        intersectRight is not null)
                                    {
                                        var cutPosition = pointDetail.DistanceTo(startPoint) <
                                            pointDetail.DistanceTo(endPoint)
                                            ? CutPosition.Left
                                            : CutPosition.Right;

                                        // Recorded as RoundedTenonByTenonMortise.
                                        parsedBeam.InitialCutouts.Add(new()
                                        {
                                            CuttingElement = tenonMortise,
                                            Position = cutPosition,
                                            Type = CutType.RoundedTenonByTenonMortise
                                        });

                                        switch (cutPosition)
                                        {
                                            case CutPosition.Left:
                                                {
                                                    detailsOnLeft.Add(tenonMortise);
                                                    break;
                                                }
                                            case CutPosition.Right:
                                                {
                                                    detailsOnRight.Add(tenonMortise);
                                                    break;
                                                }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //search Dovtail Tenon
                var dovtailsTenonsDetailsRange = DovtailTenonByDovtailDetailCutParser
                        .FindDovtailTenons(
                            elementsRange);
                // From here on, the dovetail tenon, profile, brace shoulder and scarf searches
                // skip the BP.IsPointInside and side-plane tests. Any such detail hosted on E that
                // has a location point is recorded.
                if (!Utilities.CollectionUtils.IsNullOrEmptyIList(dovtailsTenonsDetailsRange))
                {
                    foreach (var dovtailTenon in dovtailsTenonsDetailsRange)
                    {
                        if (dovtailTenon.Host is not null && dovtailTenon.Host?.Id == parsedBeam.E.Id)
                        {
                            var pointDetail = dovtailTenon.GetLocationPointPoint();
                            // Only a null point skips the element; nothing else filters it.
                            if (pointDetail is not null)
                            {
                                var cutPosition = pointDetail.DistanceTo(startPoint) <
                                    pointDetail.DistanceTo(endPoint)
                                    ? CutPosition.Left
                                    : CutPosition.Right;

                                // Recorded as DovetailTenon.
                                parsedBeam.InitialCutouts.Add(new()
                                {
                                    CuttingElement = dovtailTenon,
                                    Position = cutPosition,
                                    Type = CutType.DovetailTenon
                                });

                                switch (cutPosition)
                                {
                                    case CutPosition.Left:
                                        {
                                            detailsOnLeft.Add(dovtailTenon);
                                            break;
                                        }
                                    case CutPosition.Right:
                                        {
                                            detailsOnRight.Add(dovtailTenon);
                                            break;
                                        }
                                }
                            }
                        }
                    }
                }

                //search Tenon
                var tenonDetailsRange =
                    TenonByDetailCutParser
                        .FindRoundedTenons(elementsRange);
                if (!Utilities.CollectionUtils.IsNullOrEmptyIList(tenonDetailsRange))
                {
                    foreach (var tenon in tenonDetailsRange)
                    {
                        if (tenon.Host is not null && tenon.Host?.Id == parsedBeam.E.Id)
                        {
                            // The rounded tenon search hands both placement and cut type to
                            // CreateInitialCutInfo, which returns a finished cut record or null. A
                            // null result skips the tenon, and the position it reports is used as
                            // is.
                            var cutInfo = TenonByDetailCutParser
                                .CreateInitialCutInfo(parsedBeam, tenon);
                            
                            if (cutInfo is not null)
                            {
                                parsedBeam.InitialCutouts.Add(cutInfo);
                                // Any position other than Left, not only Right, sends the tenon to
                                // the end-side list through the default branch.
                                switch (cutInfo.Position)
                                {
                                    case CutPosition.Left:
                                        {
                                            detailsOnLeft.Add(tenon);
                                            break;
                                        }
                                    default:
                                        {
                                            detailsOnRight.Add(tenon);
                                            break;
                                        }
                                }
                            }
                        }
                    }
                }

                //search ProfileContourByDetail
                var profileContourByDetailsRange = ProfileContourByDetailCutParserHundeger
                        .FindProfileContourByDetails(
                            elementsRange);
                if (!Utilities.CollectionUtils.IsNullOrEmptyIList(profileContourByDetailsRange))
                {
                    foreach (var profileByDetail in profileContourByDetailsRange)
                    {
                        // Profile contours require the host id to equal E's and are placed only by
                        // the endpoint-distance comparison.
                        if (profileByDetail.Host is not null && profileByDetail.Host?.Id == parsedBeam.E.Id)
                        {
                            var pointDetail = profileByDetail.GetLocationPointPoint();
                            if (pointDetail is not null)
                            {
                                var cutPosition = pointDetail.DistanceTo(startPoint) <
                                    pointDetail.DistanceTo(endPoint)
                                    ? CutPosition.Left
                                    : CutPosition.Right;

                                // Recorded as ProfileArchCotour.
                                parsedBeam.InitialCutouts.Add(new()
                                {
                                    CuttingElement = profileByDetail,
                                    Position = cutPosition,
                                    Type = CutType.ProfileArchCotour
                                });

                                switch (cutPosition)
                                {
                                    case CutPosition.Left:
                                        {
                                            detailsOnLeft.Add(profileByDetail);
                                            break;
                                        }
                                    case CutPosition.Right:
                                        {
                                            detailsOnRight.Add(profileByDetail);
                                            break;
                                        }
                                }
                            }
                        }
                    }
                }

                //search BraceShoulderByDetail
                var BraceShoulderByDetialRange = BraceShoulderByDetailHundeger
                        .FindBraceShoulderByDetails(
                            elementsRange);
                if (!Utilities.CollectionUtils.IsNullOrEmptyIList(BraceShoulderByDetialRange))
                {
                    foreach (var braceShoulderByDetailElement in BraceShoulderByDetialRange)
                    {
                        // Brace shoulders follow the same host, point and distance rules as the
                        // profile contour search.
                        if (braceShoulderByDetailElement.Host is not null && braceShoulderByDetailElement.Host?.Id == parsedBeam.E.Id)
                        {
                            var pointDetail = braceShoulderByDetailElement.GetLocationPointPoint();
                            if (pointDetail is not null)
                            {
                                var cutPosition = pointDetail.DistanceTo(startPoint) <
                                    pointDetail.DistanceTo(endPoint)
                                    ? CutPosition.Left
                                    : CutPosition.Right;

                                // Recorded as BraceShoulder.
                                parsedBeam.InitialCutouts.Add(new()
                                {
                                    CuttingElement = braceShoulderByDetailElement,
                                    Position = cutPosition,
                                    Type = CutType.BraceShoulder
                                });

                                switch (cutPosition)
                                {
                                    case CutPosition.Left:
                                        {
                                            detailsOnLeft.Add(braceShoulderByDetailElement);
                                            break;
                                        }
                                    case CutPosition.Right:
                                        {
                                            detailsOnRight.Add(braceShoulderByDetailElement);
                                            break;
                                        }
                                }
                            }
                        }
                    }
                }

                //search SimpleScarfByDetail
                var simpleScarfBpyDetailsRange = SimpleScarfByDetailBtl
                        .FindSimpleScarfByDetails(
                            elementsRange);
                if (!Utilities.CollectionUtils.IsNullOrEmptyIList(simpleScarfBpyDetailsRange))
                {
                    foreach (var simpleScarfByDetailElement in simpleScarfBpyDetailsRange)
                    {
                        // Simple scarfs follow the same rules. This is the last search, so its
                        // elements come last in each end list.
                        if (simpleScarfByDetailElement.Host is not null && simpleScarfByDetailElement.Host?.Id == parsedBeam.E.Id)
                        {
                            var pointDetail = simpleScarfByDetailElement.GetLocationPointPoint();
                            if (pointDetail is not null)
                            {
                                var cutPosition = pointDetail.DistanceTo(startPoint) <
                                    pointDetail.DistanceTo(endPoint)
                                    ? CutPosition.Left
                                    : CutPosition.Right;

                                // Recorded as SimpleScarf.
                                parsedBeam.InitialCutouts.Add(new()
                                {
                                    CuttingElement = simpleScarfByDetailElement,
                                    Position = cutPosition,
                                    Type = CutType.SimpleScarf
                                });

                                switch (cutPosition)
                                {
                                    case CutPosition.Left:
                                        {
                                            detailsOnLeft.Add(simpleScarfByDetailElement);
                                            break;
                                        }
                                    case CutPosition.Right:
                                        {
                                            detailsOnRight.Add(simpleScarfByDetailElement);
                                            break;
                                        }
                                }
                            }
                        }
                    }
                }



                // DetailsOnStart receives the Left list and is called only when that list has at
                // least one element, so a beam with no start-side details gets no call.
                if (!Utilities.CollectionUtils.IsNullOrEmptyIList(detailsOnLeft))
                {
                    parsedBeam.DetailsOnStart(detailsOnLeft);
                }
                // Likewise, DetailsOnEnd receives the Right list, including rounded tenons placed
                // through the default branch, and is skipped when that list is empty.
                if (!Utilities.CollectionUtils.IsNullOrEmptyIList(detailsOnRight))
                {
                    parsedBeam.DetailsOnEnd(detailsOnRight);
                }
            }
        }
    }
}
