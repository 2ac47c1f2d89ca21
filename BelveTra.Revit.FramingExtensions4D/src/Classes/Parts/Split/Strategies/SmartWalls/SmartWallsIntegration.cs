/*
 * Computes splitting curves for a part from SmartWalls split settings. Split points come from the
 * settings' providers and are projected onto a plane through the given part origin with the part's
 * normal. One overload asks the bounding planes for a line through each point. The other
 * translates a template line, whose start point counts as offset zero, along the profile curve
 * direction by each point's signed distance, optionally shifted by an opening offset per frame
 * side. Exceptions from the point and line work are logged, and the curves built so far are
 * returned.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;
using BelveTra.SplitExtentions;
using BelveTra.SplitExtentions.Enums;
using BelveTra.SplitExtentions.Models;
using BelveTra.SplitExtentions.Persistance.Providers;
using BelveTra.Utilities.ErrorLogUtils;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.GeometryAnalyzer.ValueObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.SmartWalls;

public class SmartWallsIntegration
{
    public SplitSettings Settings { get; }
    private readonly Document _doc;
    /// <summary>
    /// Set by FillPlanes on every SplitBySmartWallsSettings call and used to project split points.
    /// It stays null before the first call.
    /// </summary>
    private Plane _frontPlane;

    public SmartWallsIntegration(SplitSettings settings, Document doc, Part part = null, XYZ partOrigin = null)
    {
        Settings = settings;
        _doc = doc;
    }

    /// <summary>
    /// Passes its arguments unchanged to the bounding-planes overload.
    /// </summary>
    public List<SplittingCurve> SplitBySmartWallsSettingsByPriorityMode(Part part, XYZ partOrigin, TwoBoundingPlanes bp)
    {
        return SplitBySmartWallsSettings(part, partOrigin, bp);
    }

    /// <summary>
    /// Returns one SplittingCurve per split point for which bp.GetLineBetweenBounds gives a line;
    /// points giving null are dropped. The list is empty when the split tab is off or no spacing
    /// type is set. FillPlanes runs outside the try, so its exceptions reach the caller.
    /// </summary>
    public List<SplittingCurve> SplitBySmartWallsSettings(Part part, XYZ partOrigin, TwoBoundingPlanes bp)
    {
        FillPlanes(part, partOrigin);

        List<SplittingCurve> result = new List<SplittingCurve>();
        try
        {
            if (IsSplitSettingsEnabled())
            {
                var splitPoints = GetSplitPoints(part, out var _);
                foreach (var point in splitPoints)
                {
                    Line line = bp.GetLineBetweenBounds(point);
                    if (line != null)
                    {
                        result.Add(new SplittingCurve(line));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(ex);
        }

        return result;
    }

    public List<SplittingCurve> SplitBySmartWallsSettings(Part part, XYZ partOrigin, Curve splitLineOnPartStartAsZero, bool tryAddNotFramingOnOpeningSideSplitLine, SheathingOpeningOffset additionalOpeningOffset)
    {
        List<SplittingCurve> result = new List<SplittingCurve>();
        try
        {
            FillPlanes(part, partOrigin);

            // The second condition only matters when the split tab is off and the spacing type is
            // SplitOnOpeningSides, because an enabled tab with a set spacing type already passes
            // the first test.
            if (IsSplitSettingsEnabled() || (!IsSplitSettingsEnabled() && tryAddNotFramingOnOpeningSideSplitLine && this.Settings?.SplitSpacingTypeOption.Value == SpacingType.SplitOnOpeningSides))
            {
                // Signed distances of the split points are measured from this start point.
                var aroundInsertPoint = splitLineOnPartStartAsZero.GetEndPoint(0);
                List<XYZ> splitPoints = new List<XYZ>();
                List<FrameSide> sides = new List<FrameSide>();
                XYZ splitPointDirection;

                // A side is known for each point only in this branch. If additionalOpeningOffset
                // is set with any other spacing type, sides stays empty and no opening offset
                // is applied.
                if (additionalOpeningOffset != null && this.Settings?.SplitSpacingTypeOption.Value == SpacingType.SplitOnOpeningSides)
                {
                    (splitPoints, sides) = GetSplitPointsWithSideNames(part, out var elementInfo);
                    splitPointDirection = elementInfo.ProfileCurveDirection;
                }
                else
                {
                    splitPoints = GetSplitPoints(part, out var elementInfo);
                    splitPointDirection = elementInfo.ProfileCurveDirection;
                }

                foreach (var point in splitPoints)
                {
                    // offset size
                    var offset = PointUtils.GetDistanceInVerctorWithSign(aroundInsertPoint, point, splitPointDirection);
                    // Example: a point at signed distance 2.0 with LeftOffset 0.5 becomes 1.5 on a
                    // Left side, and with RightOffset 0.5 becomes 2.5 on any other side.
                    if (additionalOpeningOffset != null && sides.Count > 0)
                    {
                        // sides is index-aligned with splitPoints. IndexOf returns the first
                        // match, so equal points all take the side of the first one.
                        if (sides[splitPoints.IndexOf(point)] == FrameSide.Left)
                        {
                            offset -= additionalOpeningOffset.Offset.LeftOffset;
                        }
                        else
                        {
                            offset += additionalOpeningOffset.Offset.RightOffset;
                        }
                    }
                    // create offseted line
                    var offsetedLine = splitLineOnPartStartAsZero.CreateTransformed(Transform.CreateTranslation(splitPointDirection * offset));

                    // Curves from the opening-sides spacing type carry the
                    // SplitOnOpeningSideAddedFromSmartWalls tag, and all others get a null tag.
                    result.Add(new SplittingCurve(offsetedLine, this.Settings?.SplitSpacingTypeOption.Value == SpacingType.SplitOnOpeningSides ? "SplitOnOpeningSideAddedFromSmartWalls" : null));
                }
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(ex);
        }

        return result;
    }

    /// <summary>
    /// elementInfo is returned so the caller can use its ProfileCurveDirection as the offset axis.
    /// The points come from DivideProvider for the configured spacing type.
    /// </summary>
    private List<XYZ> GetSplitPoints(Part part, out ElementInfo elementInfo)
    {
        ElementSplitPointsProvider sp = new ElementSplitPointsProvider(_doc);
        elementInfo = sp.GetElementInfo(part, Settings);

        var splitPoints =
            new DivideProvider(new UIDocument(_doc))
                .GetSplitPoints(elementInfo, new UIDocument(_doc), Settings.SplitSpacingTypeOption.Value, default, Settings);

        return splitPoints.Select(PushSplitPointOnPartFrontPlane).ToList();
    }

    /// <summary>
    /// Only the points are projected. Select keeps their count and order, so they stay aligned with
    /// the returned sides.
    /// </summary>
    private (List<XYZ> point, List<FrameSide> sides) GetSplitPointsWithSideNames(Part part, out ElementInfo elementInfo)
    {
        ElementSplitPointsProvider sp = new ElementSplitPointsProvider(_doc);
        elementInfo = sp.GetElementInfo(part, Settings);

        var splitPoints = sp.ProvideAroundInsertsWithSideNames(elementInfo);

        List<XYZ> frameSplitPoints = splitPoints.Item1.Select(PushSplitPointOnPartFrontPlane).ToList();
        return (frameSplitPoints, splitPoints.Item2);
    }

    /// <summary>
    /// True only when the split tab is on and a spacing type value is present. A null Settings
    /// gives false.
    /// </summary>
    private bool IsSplitSettingsEnabled()
    {
        return Settings?.IsSplitTabEnabled == true && Settings?.SplitSpacingTypeOption.Value.HasValue == true;
    }

    /// <summary>
    /// The plane's normal is read from the part's own frame vectors, and its origin is the passed
    /// point.
    /// </summary>
    private void FillPlanes(Part part, XYZ origin)
    {
        FrameVectorBase fv = BelveTra.GeometryAnalyzer.ValueObjects.FrameVectorBase.Get(part);

        _frontPlane = Plane.CreateByNormalAndOrigin(fv.Normal, origin);
    }

    /// <summary>
    /// Before FillPlanes has run, the point is returned unprojected.
    /// </summary>
    private XYZ PushSplitPointOnPartFrontPlane(XYZ point)
    {
        XYZ projectionPoint = point;
        if (_frontPlane != null)
        {
            projectionPoint = ProjectionUtils.PointProjectionOnPlane(_frontPlane, point);
        }

        return projectionPoint;
    }

    /// <summary>
    /// True when Settings is null or the split tab is off, and false only when the tab is on.
    /// </summary>
    public bool IsGenerateDivisionsByFramingPartDimensionsEnabled()
    {
        if (Settings?.IsSplitTabEnabled == true)
        {
            return false;
        }
        else return true;
    }

    /// <summary>
    /// Returns true whatever the settings are.
    /// </summary>
    public bool IsGenerateDivisionsBySplitParameterByPriorityEnabled()
    {
        return true;
    }
}
