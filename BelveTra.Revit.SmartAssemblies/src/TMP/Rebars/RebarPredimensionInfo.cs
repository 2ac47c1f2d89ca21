using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig;
using BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem;
using BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem.HostedElements.Rebars;
using BelveTra.WorkshopDrawings.TextNote;
using RebarSystemType = BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies.Rebar.Helpper.RebarSystemType;

namespace BelveTra.Revit.SmartAssemblies.TMP.Rebars
{
    /// <summary>
    /// 011's view of a bar set, with what the section-view rebar dimensioning reads of it: its
    /// driving line and its direction in the view, its side of the element, its layout and its
    /// place among the overlapping sets.
    /// </summary>
    public class RebarPredimensionInfo : BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies.Rebar.Helpper.RebarPredimensionInfo
    {
        public RebarPredimensionInfo(Element rebarOrRebarInSystem, View v) : base(rebarOrRebarInSystem, v, true)
        {
            R = rebarOrRebarInSystem as Rebar;
            RIS = rebarOrRebarInSystem as RebarInSystem;
            SetDrivingCurve();
        }

        public RebarPredimensionInfo(RebarContainer container, RebarContainerItem item, View v) : base(container, item, v, true)
        {
            SetDrivingCurve();
        }

        public Rebar R { get; private set; }
        public RebarInSystem RIS { get; private set; }
        public Line RebarDrivingCurve { get; private set; }
        public Line RebarDrivingCurveUnbound { get; private set; }
        public XYZ RebarStartP { get; private set; }
        public DirectionOfRebars RebarDrivingCurveDirection { get; private set; } = DirectionOfRebars.Other;
        public RebarPlanePossitionFromViewPerspective RebarPlanePossition { get; private set; } = RebarPlanePossitionFromViewPerspective.Other;
        /// <summary>The side of the element the bar lies nearest to (CalculateRebarPossition).</summary>
        public PositionType Position { get; private set; } = PositionType.None;
        public double DistanceToTop { get; private set; } = double.MaxValue;
        public double DistanceToBottom { get; private set; } = double.MaxValue;
        public double DistanceToLeft { get; private set; } = double.MaxValue;
        public double DistanceToRight { get; private set; } = double.MaxValue;
        public RebarOverlapInfo OverlapInfo { get; } = new RebarOverlapInfo();

        /// <summary>The layout rule of a rebar; None for bars in a system or a container.</summary>
        public RebarLayoutRule Layout => R != null ? R.LayoutRule : RebarLayoutRule.None;

        /// <summary>The normal of the plane of the bar.</summary>
        public XYZ Normal => R?.GetShapeDrivenAccessor()?.Normal ?? RIS?.Normal ?? RebarPlaneWhereMainDrivingCurvesLies?.Normal;

        /// <summary>The spacing of the set's bars along its distribution path; 0 for one bar.</summary>
        public double MaxSpacing
        {
            get
            {
                Line path = GetDistributionPath();
                return R == null || path == null || R.NumberOfBarPositions < 2 ? 0 : path.Length / (R.NumberOfBarPositions - 1);
            }
        }

        /// <summary>A single bar, or a set that the view shows as one bar.</summary>
        public bool IsRebarAsSingleInView => R != null && (R.LayoutRule == RebarLayoutRule.Single || R.NumberOfBarPositions < 2 || R.GetPresentationMode(V) == RebarPresentationMode.Middle);

        public double GetBarDiameter()
        {
            Element type = RebarOrRebarInSystem.Document.GetElement(RebarOrRebarInSystem.GetTypeId());
            return type?.get_Parameter(BuiltInParameter.REBAR_BAR_DIAMETER)?.AsDouble() ?? 0;
        }

        public bool IsPerpendicularToView() => RebarDrivingCurveDirection == DirectionOfRebars.FromViewer;

        public bool IsParallelToView() => RebarDrivingCurveVec != null && System.Math.Abs(RebarDrivingCurveVec.DotProduct(V.ViewDirection)) < 1e-6;

        /// <summary>Whether the bar's lines cross the measured direction, so that they can be referenced in one dimension.</summary>
        public bool CanMeasureWithMultiLines(bool measureWidth)
        {
            return RebarDrivingCurveVec != null && !(measureWidth ? V.RightDirection : V.UpDirection).IsVectorsEqualAnySide(RebarDrivingCurveVec);
        }

        public bool Allow(ReinforcementCategoriesAndTypes settings)
        {
            if (R != null)
            {
                return settings.Rebar;
            }
            if (RIS != null)
            {
                return GetRebarSystemType(RIS) == RebarSystemType.RebarInSystemPath ? settings.PathReinforcement : settings.AreaReinforcement;
            }
            return settings.RebarContainer;
        }

        /// <summary>Side 0 is the left or bottom frame line, side 1 the right or top one; with both sides dimensioned each takes the bars nearest to it.</summary>
        public bool Allow(RebarsCommonDimensioningSettings settings, int side)
        {
            if (settings.PositioningRule != RebarDimensionPositioningRules.TopAndBottom)
            {
                return true;
            }
            bool nearSide0 = RebarDrivingCurveDirection == DirectionOfRebars.Horizontal ? DistanceToLeft <= DistanceToRight : DistanceToBottom <= DistanceToTop;
            return side == 0 ? nearSide0 : !nearSide0;
        }

        /// <summary>Whether the settings dimension a bar of this direction.</summary>
        public bool Allow(AllowRebars settings)
        {
            RebarsBarDimensioningSettings s = DirectionSettings(settings);
            if (s == null)
            {
                return false;
            }
            bool horizontal = RebarDrivingCurveDirection == DirectionOfRebars.FromViewer ? RebarPlanePossition == RebarPlanePossitionFromViewPerspective.Horizontal : RebarDrivingCurveDirection == DirectionOfRebars.Horizontal;
            return horizontal ? s.Horizontal : s.Vertical;
        }

        public bool IsHostElementFacesNeeded(AllowRebars settings, bool isBarSet)
        {
            RebarsBarDimensioningSettings s = isBarSet ? settings.ParallelBarSetsInView : DirectionSettings(settings);
            return s != null && s.IncludeHostElementFaces;
        }

        private RebarsBarDimensioningSettings DirectionSettings(AllowRebars settings)
        {
            if (IsRebarAsSingleInView)
            {
                return settings.SingleBarInView;
            }
            return RebarDrivingCurveDirection == DirectionOfRebars.FromViewer ? settings.PerpendicularToViewPlane
                : RebarDrivingCurveDirection == DirectionOfRebars.Other ? null : settings.ParallelToViewPlane;
        }

        /// <summary>Position becomes the side of the element whose plane is nearest to the bar's driving line.</summary>
        public void CalculateRebarPossition(ElementPlanes planes)
        {
            var distances = GetDistances(planes);
            Position = distances.Count == 0 ? PositionType.None : distances.OrderBy(x => x.Value).First().Key;
        }

        public void CalculateRebarDistancesToSides(ElementPlanes planes)
        {
            var distances = GetDistances(planes);
            DistanceToTop = distances.TryGetValue(PositionType.Top, out double t) ? t : double.MaxValue;
            DistanceToBottom = distances.TryGetValue(PositionType.Bottom, out double b) ? b : double.MaxValue;
            DistanceToLeft = distances.TryGetValue(PositionType.Left, out double l) ? l : double.MaxValue;
            DistanceToRight = distances.TryGetValue(PositionType.Right, out double r) ? r : double.MaxValue;
        }

        /// <summary>The box of the set and its priority line (RebarDimensionManager.GetRebarOutline).</summary>
        public void CalculateOutlines()
        {
            RebarDimensionManager.GetRebarOutline(this);
        }

        private Dictionary<PositionType, double> GetDistances(ElementPlanes planes)
        {
            var distances = new Dictionary<PositionType, double>();
            if (planes == null || RebarDrivingCurve == null)
            {
                return distances;
            }
            XYZ p = RebarDrivingCurve.Evaluate(0.5, true);
            void Add(PositionType side, ElementPlane plane)
            {
                if (plane?.Plane != null)
                {
                    distances[side] = System.Math.Abs(plane.Plane.Normal.DotProduct(p - plane.Plane.Origin));
                }
            }
            Add(PositionType.Top, planes.Top);
            Add(PositionType.Bottom, planes.Bottom);
            Add(PositionType.Left, planes.Left);
            Add(PositionType.Right, planes.Right);
            return distances;
        }

        private void SetDrivingCurve()
        {
            RebarDrivingCurve = RebarDimensionManager.GetRebarCenterLines(this).OfType<Line>().OrderByDescending(l => l.Length).FirstOrDefault();
            if (RebarDrivingCurve == null || V == null)
            {
                return;
            }
            RebarStartP = RebarDrivingCurve.GetEndPoint(0);
            RebarDrivingCurveUnbound = Line.CreateUnbound(RebarStartP, RebarDrivingCurve.Direction);
            XYZ d = RebarDrivingCurve.Direction;
            RebarDrivingCurveDirection = d.IsVectorsEqualAnySide(V.RightDirection) ? DirectionOfRebars.Horizontal
                : d.IsVectorsEqualAnySide(V.UpDirection) ? DirectionOfRebars.Vertical
                : d.IsVectorsEqualAnySide(V.ViewDirection) ? DirectionOfRebars.FromViewer : DirectionOfRebars.Other;
            XYZ n = Normal;
            RebarPlanePossition = n == null ? RebarPlanePossitionFromViewPerspective.Other
                : n.IsVectorsEqualAnySide(V.UpDirection) ? RebarPlanePossitionFromViewPerspective.Horizontal
                : n.IsVectorsEqualAnySide(V.RightDirection) ? RebarPlanePossitionFromViewPerspective.Vertical : RebarPlanePossitionFromViewPerspective.Other;
        }
    }

    /// <summary>The direction of a bar's driving line as the view shows it.</summary>
    public enum DirectionOfRebars
    {
        Horizontal,
        Vertical,
        FromViewer,
        Other
    }

    /// <summary>The plane of a bar set seen from the view: level (normal along the view's up), upright, or other.</summary>
    public enum RebarPlanePossitionFromViewPerspective
    {
        Horizontal,
        Vertical,
        Other
    }

    /// <summary>The box a bar set fills and the line that stands for it when overlaps are sorted out.</summary>
    public class RebarOverlapInfo
    {
        public Outline OutlineBox { get; set; }
        public Line LineRepresentingForPriority { get; set; }
        public bool IsOverlapedFromTop { get; set; }
        public bool IsOverlapedFromBottom { get; set; }
        public bool IsOverlapedFromLeft { get; set; }
        public bool IsOverlapedFromRight { get; set; }
    }

    /// <summary>Global switches of the rebar dimensioning.</summary>
    public static class GLOBAL_DIMENSION_SETTINGS
    {
        /// <summary>When on, every bar style is dimensioned one by one, not only standard bars.</summary>
        public static bool REBARS_ENABLE_STIRRUPS = false;
    }
}
