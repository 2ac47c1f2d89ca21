using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using StructuralRebar = Autodesk.Revit.DB.Structure.Rebar;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies.Rebar.Helpper
{
    /// <summary>
    /// What the rebar strategies need to know of one bar set in a view: its element, the
    /// direction and plane of its driving curves, its shape, and which of its lines are taken
    /// (every TakeEveryOtherLine-th, from StartTakingLinesFromIndex).
    /// </summary>
    public class RebarPredimensionInfo
    {
        /// <summary>
        /// A single rebar or a rebar in a system. The flag is kept as given by the callers.
        /// </summary>
        public RebarPredimensionInfo(Element rebarOrRebarInSystem, View v, bool forMeasure)
        {
            RebarOrRebarInSystem = rebarOrRebarInSystem;
            V = v;
            ForMeasure = forMeasure;
            IList<Curve> curves = rebarOrRebarInSystem is StructuralRebar rebar
                ? rebar.GetCenterlineCurves(false, true, true, MultiplanarOption.IncludeOnlyPlanarCurves, 0)
                : rebarOrRebarInSystem is RebarInSystem rebarInSystem
                    ? rebarInSystem.GetCenterlineCurves(false, true, true)
                    : new List<Curve>();
            ElementId shapeId = rebarOrRebarInSystem is StructuralRebar r ? r.GetShapeId() : (rebarOrRebarInSystem as RebarInSystem)?.RebarShapeId;
            Shape = shapeId == null ? null : rebarOrRebarInSystem.Document.GetElement(shapeId) as RebarShape;
            SetDrivingCurves(curves, GetDistributionPath());
        }

        /// <summary>
        /// A rebar container as a whole.
        /// </summary>
        public RebarPredimensionInfo(RebarContainer container)
        {
            RebarOrRebarInSystem = container;
            Container = container;
            SetDrivingCurves(container.SelectMany(i => i.GetCenterlineCurves(false, true, true)).ToList());
        }

        /// <summary>
        /// One item of a rebar container.
        /// </summary>
        public RebarPredimensionInfo(RebarContainer container, RebarContainerItem item, View v, bool forMeasure)
        {
            RebarOrRebarInSystem = container;
            Container = container;
            RbContainerItem = item;
            V = v;
            ForMeasure = forMeasure;
            SetDrivingCurves(item.GetCenterlineCurves(false, true, true), GetDistributionPath());
        }

        public Element RebarOrRebarInSystem { get; private set; }
        public RebarContainer Container { get; private set; }
        public RebarContainerItem RbContainerItem { get; private set; }
        public View V { get; private set; }
        public bool ForMeasure { get; private set; }
        public RebarShape Shape { get; private set; }
        public XYZ RebarDrivingCurveVec { get; private set; }
        public Plane RebarPlaneWhereMainDrivingCurvesLies { get; private set; }
        public int TakeEveryOtherLine { get; set; } = 1;
        public int StartTakingLinesFromIndex { get; set; } = 0;

        /// <summary>
        /// Shows the bar set in the view as the rule asks: unobscured, solid (3D views),
        /// presentation mode, or hidden.
        /// </summary>
        public void ApplySettings(RebarCommonMeasureSettings settings, View view)
        {
            if (RebarOrRebarInSystem is StructuralRebar rebar)
            {
                rebar.SetUnobscuredInView(view, settings.SetUnobscuredInView);
                if (view is View3D view3D)
                {
                    rebar.SetSolidInView(view3D, settings.SetSolidInView);
                }
                rebar.SetPresentationMode(view, settings.PresentationMode);
            }
            else if (RebarOrRebarInSystem is RebarInSystem rebarInSystem)
            {
                rebarInSystem.SetUnobscuredInView(view, settings.SetUnobscuredInView);
                if (view is View3D view3D)
                {
                    rebarInSystem.SetSolidInView(view3D, settings.SetSolidInView);
                }
                rebarInSystem.SetPresentationMode(view, settings.PresentationMode);
            }
            if (settings.HideInView && RebarOrRebarInSystem != null)
            {
                view.HideElements(new List<ElementId> { RebarOrRebarInSystem.Id });
            }
        }

        /// <summary>
        /// The line the set's bars are laid along: the rebar's, the system's or the container
        /// item's; null for a whole container.
        /// </summary>
        public Line GetDistributionPath()
        {
            Curve path = RebarOrRebarInSystem is StructuralRebar rebar ? RebarUtils.GetRebarDistributionPath(rebar)
                : RebarOrRebarInSystem is RebarInSystem rebarInSystem ? RebarUtils.GetRebarDistributionPath(rebarInSystem)
                : RbContainerItem != null ? RebarUtils.GetRebarDistributionPath(RbContainerItem) : null;
            return path as Line;
        }

        /// <summary>
        /// Area or path reinforcement, by the system that laid the bars.
        /// </summary>
        public static RebarSystemType GetRebarSystemType(RebarInSystem rebarInSystem)
        {
            Element system = rebarInSystem.Document.GetElement(rebarInSystem.SystemId);
            return system is PathReinforcement ? RebarSystemType.RebarInSystemPath : RebarSystemType.RebarInSystemArea;
        }

        /// <summary>
        /// The first straight curve drives the set; the plane is the one the curves lie in, else the
        /// one through the driving curve and the distribution path (a straight set's bars), else
        /// the one through the driving curve and the view direction.
        /// </summary>
        private void SetDrivingCurves(IList<Curve> curves, Line path = null)
        {
            Line driving = curves.OfType<Line>().OrderByDescending(l => l.Length).FirstOrDefault();
            if (driving == null)
            {
                return;
            }
            RebarDrivingCurveVec = driving.Direction;
            XYZ normal = null;
            foreach (Line other in curves.OfType<Line>())
            {
                XYZ cross = driving.Direction.CrossProduct(other.Direction);
                if (cross.GetLength() > 1e-6)
                {
                    normal = cross.Normalize();
                    break;
                }
            }
            if (normal == null && path != null && driving.Direction.CrossProduct(path.Direction).GetLength() > 1e-6)
            {
                normal = driving.Direction.CrossProduct(path.Direction).Normalize();
            }
            if (normal == null && V != null && driving.Direction.CrossProduct(V.ViewDirection).GetLength() > 1e-6)
            {
                normal = driving.Direction.CrossProduct(V.ViewDirection).Normalize();
            }
            RebarPlaneWhereMainDrivingCurvesLies = normal == null ? null : Plane.CreateByNormalAndOrigin(normal, driving.GetEndPoint(0));
        }
    }
}
