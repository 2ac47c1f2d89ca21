/*
 * Turns Revit elements into dimension anchors. Each anchor pairs a model point with a Reference,
 * and they are grouped into Measurement objects along a measure direction. Measure flattens each
 * measurable into its inner ElementMeasure items and picks a provider by element kind: grids,
 * levels, or any other element as model lines. The model-line path projects each candidate line's
 * direction onto a view plane built from the two constructor directions, then keeps lines parallel
 * to the measure or view direction. Link transforms and reference converters carry linked-model
 * geometry into the host model.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.Extensions;
using BelveTra.Geometry.ReferencePlanesUtilities;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
  public class ModelLineMeasurementStrategy : IMeasurementStrategy
  {
    /// <summary>
    /// Direction the dimension measures along; every provider tests candidate directions against it
    /// for parallelism or perpendicularity.
    /// </summary>
    private readonly XYZ _measureDirection;
    private readonly XYZ _measureOrderDirection;
    private readonly Transform _transform;
    /// <summary>
    /// Plane through the origin whose normal is measureOrderDirection × measureDirection. With
    /// order X and measure Y, the normal is Z, so line directions are flattened into the XY plane
    /// before comparison.
    /// </summary>
    protected readonly Plane _viewPlane;
    /// <summary>
    /// Used only by GetProjectedDirection to detect a projection that collapsed to the zero point.
    /// </summary>
    private readonly IEqualityComparer<XYZ> _pointEqualityComparer;
    /// <summary>
    /// Swaps the grid and level direction tests between parallel and perpendicular checks.
    /// </summary>
    private readonly bool _isMeasuringTotal;
    /// <summary>
    /// Optional view; when set it limits model-line geometry lookup and replaces the document's
    /// active view for grid lines.
    /// </summary>
    protected readonly View _view;
    /// <summary>
    /// When true, lines parallel to the view direction are preferred over lines parallel to the
    /// measure direction.
    /// </summary>
    protected readonly bool _isSectionMeasurement;

    public ModelLineMeasurementStrategy(
      XYZ measureDirection,
      XYZ measureOrderDirection,
      View view = null,
      bool isMeasuringTotal = false,
      bool isSectionMeasurement = false)
    {
      _isSectionMeasurement = isSectionMeasurement;
      _isMeasuringTotal = isMeasuringTotal;
      _measureDirection = measureDirection;
      _measureOrderDirection = measureOrderDirection;
      _pointEqualityComparer = new PointEqualityComparer();
      // The view plane must exist before any provider runs, because GetProjectedDirection reads it
      // for every line.
      _viewPlane = PlaneUtils.NewPlane(_measureOrderDirection.CrossProduct(_measureDirection), XYZ.Zero);
      _transform = Transform.Identity;
      _transform.BasisX = _measureOrderDirection;
      _transform.BasisY = _measureDirection;
      _transform.BasisZ = _transform.BasisX.CrossProduct(_transform.BasisZ);
      _view = view;
    }

    public IList<Measurement> Measure(IEnumerable<ElementMeasureBase> measurables)
    {
      var measurements = new List<Measurement>();
      // Each outer measurable may expand to several ElementMeasure items; each is measured on its
      // own, and null results (no usable reference) are dropped.
      foreach (var measurement in measurables.SelectMany(eb => eb.GetInnerMeasurables()).Select(Measure))
        if (measurement != null) measurements.Add(measurement);
      return measurements;
    }

    private Measurement Measure(ElementMeasure measurable)
    {
      // The provider is chosen from the element instance's runtime type. Grid and Level get
      // dedicated handlers; everything else is treated as a model line.
      var func = GetReferenceProvider(measurable.Element.Instance);
      var result = func(measurable, _measureDirection);
      if (result == null) 
        return null;

      var measurement = new Measurement(_measureOrderDirection, _measureDirection);
      // Each returned point/reference pair becomes one entry of the measurement, in the provider's
      // list order.
      foreach (var (item1, item2) in result)
        measurement.Add(item1, item2);
      return measurement;
    }

    private Func<ElementMeasure, XYZ, List<Tuple<XYZ, Reference>>> GetReferenceProvider(Element element)
    {
      switch (element)
      {
        case Grid _: return GetGridLineReference;
        case Level _: return GetLevelLineReference;
        default: return GetModelLineReference;
      }
    }

    /// <summary>
    /// The main element's failure makes the whole result null. A failure while reading nested
    /// elements is swallowed and keeps the main result.
    /// </summary>
    protected virtual List<Tuple<XYZ, Reference>> GetModelLineReference(ElementMeasure measurable, XYZ measureDirection)
    {
      List<Tuple<XYZ, Reference>> result;
      try
      {
        result = Get(measurable, measureDirection, measurable.Element);
        if (measurable.NestedElements?.Any() == true)
          try
          {
            // Null results from nested elements are skipped, and the remaining pairs are appended
            // after the main element's pairs.
            var linkedRefs = measurable.NestedElements.Select(x => Get(measurable, measureDirection, x)).Where(x => x != null).SelectMany(x => x).ToList();
            if (linkedRefs.Any())
            {
              // A nested hit can still produce a result when the main element yielded none.
              if (result == null)
                result = new List<Tuple<XYZ, Reference>>();
              result.AddRange(linkedRefs);
            }
          }
          catch { }
      }
      catch { result = null; }
      return result;
    }

    private List<Tuple<XYZ, Reference>> Get(ElementMeasure measurable, XYZ measureDirection, ElementOrLinkedElement element)
    {
      List<Tuple<XYZ, Reference>> result;
      // Point-based family instances take the plane-intersection route; all other elements are
      // searched for lines directly.
      if (element.Instance is FamilyInstance && element.Instance.IsElementPointBased())
        result = GetFamilyInstanceModelLineReference(measurable, measureDirection, element);
      else
      {
        Transform elementTransform;
        var viewDirection = measurable.ViewDirection;
        var searchModel = true;
        var linkedTransform = element.GetLinkedTransform();
        // Each line is paired with its full transform, the link transform times the element
        // transform. It also gets its transformed direction projected onto the view plane, which
        // is what the filters below compare.
        var lines = element.Instance.GetLinesAntTransformsAll(out elementTransform, searchModel, _view)
          .Select(tp => Tuple.Create(
              tp.Item1,
              new Tuple<Transform, XYZ>(
                linkedTransform.Multiply(tp.Item2), 
                GetProjectedDirection(linkedTransform.Multiply(tp.Item2).OfVector(tp.Item1.Direction), _viewPlane))))
          .ToList();
        // These queries are lazy, so Any, Count and FirstOrDefault below each re-run the filter
        // over the materialised list.
        var cleanedLines = lines.Where(l => measureDirection.IsParallel(l.Item2.Item2) && l.Item1.Reference != null);
        if (!cleanedLines.Any()) 
          cleanedLines = lines.Where(l => viewDirection.IsParallel(l.Item2.Item2) && l.Item1.Reference != null);
        // For section measurements the priority is reversed: view-direction lines first,
        // measure-direction lines as fallback. This replaces the selection made just above.
        if (_isSectionMeasurement)
        {
          cleanedLines = lines.Where(l => viewDirection.IsParallel(l.Item2.Item2) && l.Item1.Reference != null);
          if (!cleanedLines.Any())
            cleanedLines = lines.Where(l => measureDirection.IsParallel(l.Item2.Item2) && l.Item1.Reference != null);
        }
        if (!cleanedLines.Any()) 
          result = null;
        else
        {
          var curveTuple = cleanedLines.FirstOrDefault();
          // With several candidates, the one whose unbounded host-space line passes closest to the
          // element's location midpoint wins. If that lookup throws, the first candidate stays.
          if (cleanedLines.Count() > 1)
          {
            try
            {
              var locP = element.Instance.GelLocationMiddlePoint();
              if (locP != null)
              {
                // The location point is moved into host coordinates so it can be compared with
                // lines already transformed by the link transform.
                if (element.LinkedInstance != null) locP = element.LinkedInstance.TransformPointToCurrentModel(locP);
                var nearestToLocation = cleanedLines.Select(cl => new { _orig = cl, line = cl.Item1.CreateTransformed(cl.Item2.Item1) as Line }).Select(b => new { b._orig, unboundInProject = (b.line).MakeLineUnbound() }).Select(b => new { b, dist = b.unboundInProject.GetPointProjected(locP).DistanceTo(locP) }).OrderBy(b => b.dist).Select(b => b.b._orig).FirstOrDefault();
                if (nearestToLocation != null) curveTuple = nearestToLocation;
              }
            }
            catch { }
          }
          var reverter = element.GetReferenceConverter();
          // The anchor point is the curve's midpoint mapped through the line's transform. The
          // reference passes through the element's converter so linked references become usable in
          // the host.
          result = new List<Tuple<XYZ, Reference>>
          {
            Tuple.Create(
              curveTuple.Item2.Item1.OfPoint(curveTuple.Item1.GetMiddlePointOfCurve()),
              reverter(curveTuple.Item1.Reference))
          };
        }
      }
      return result;
    }

    private List<Tuple<XYZ, Reference>> GetFamilyInstanceModelLineReference(ElementMeasure measurable, XYZ measureDirection, ElementOrLinkedElement element)
    {
      List<Tuple<XYZ, Reference>> result;
      try
      {
        var fi = element.Instance as FamilyInstance;
        var references = new List<Reference>();
        // References of every FamilyInstanceReferenceType are collected from the instance.
        foreach (FamilyInstanceReferenceType r in Enum.GetValues(typeof(FamilyInstanceReferenceType)))
          references.AddRange(ReferencePlaneUtils.GetReferencesFromInstanceByType(fi, r));
        Transform elementTransform;
        var viewDirection = measurable.ViewDirection;
        var searchModel = true;
        var linkedTransform = element.GetLinkedTransform();
        var lines = element.Instance.GetLinesAntTransformsAll(out elementTransform, searchModel, _view)
          .Select(tp => Tuple.Create(
              tp.Item1,
              new Tuple<Transform, XYZ>(
                linkedTransform.Multiply(tp.Item2), 
                GetProjectedDirection(linkedTransform.Multiply(tp.Item2).OfVector(tp.Item1.Direction), _viewPlane))))
          .Where(x => x.Item1.Reference != null)
          .ToList()
          .Where(x => fi.GetReferenceType(x.Item1.Reference) != FamilyInstanceReferenceType.WeakReference)
          .ToList();
        var planes = new List<Tuple<Plane, Tuple<Line, Tuple<Transform, XYZ>>>>();
        XYZ curveDirectionNormal;
        foreach (var line in lines)
        {
          var curve = line.Item1.CreateTransformed(line.Item2.Item1) as Line;
          // The plane contains the line and the view direction. For a line along X with view
          // direction Z, the normal is X × Z = (0,-1,0), giving a vertical plane through the line.
          curveDirectionNormal = curve.Direction.CrossProduct(viewDirection);
          // A line parallel to the view direction gives a zero cross product, so the measure
          // direction serves as the plane normal instead.
          if (curveDirectionNormal.IsVectorsEqual(XYZ.Zero)) curveDirectionNormal = measureDirection;
          var plane = PlaneUtils.NewPlane(curveDirectionNormal, curve.Origin);
          planes.Add(new Tuple<Plane, Tuple<Line, Tuple<Transform, XYZ>>>(plane, line));
        }
        var locationMiddlePoint = linkedTransform.OfPoint(element.Instance.GelLocationMiddlePoint());
        var planeIntersections = new List<Tuple<Plane, Tuple<Line, Tuple<Transform, XYZ>>>>();
        foreach (var p in planes)
          if (locationMiddlePoint.IsPointOnPlane(p.Item1))
            planeIntersections.Add(p);
        // Find returns the first match in line order, using the same measure-then-view priority as
        // the non-family path.
        var curveTuple = planeIntersections.Find(l => measureDirection.IsParallel(l.Item2.Item2.Item2) && l.Item2.Item1.Reference != null);
        if (curveTuple == null) 
          curveTuple = planeIntersections.Find(l => viewDirection.IsParallel(l.Item2.Item2.Item2) && l.Item2.Item1.Reference != null);
        if (_isSectionMeasurement)
        {
          curveTuple = planeIntersections.Find(l => viewDirection.IsParallel(l.Item2.Item2.Item2) && l.Item2.Item1.Reference != null);
          if (curveTuple == null) 
            curveTuple = planeIntersections.Find(l => measureDirection.IsParallel(l.Item2.Item2.Item2) && l.Item2.Item1.Reference != null);
        }
        if (curveTuple != null)
        {
          var reverter = element.GetReferenceConverter();
          result = new List<Tuple<XYZ, Reference>> {
            Tuple.Create(
            curveTuple.Item2.Item2.Item1.OfPoint(curveTuple.Item2.Item1.GetMiddlePointOfCurve()),
            reverter(curveTuple.Item2.Item1.Reference))
          };
        }
        else result = null;
      }
      catch { result = null; }
      return result;
    }

    private List<Tuple<XYZ, Reference>> GetGridLineReference(ElementMeasure measurable, XYZ measureDirection)
    {
      var grid = measurable.Element.Instance as Grid;
      if (grid == null) 
        return null;
      // An explicit view overrides the document's active view when looking up the grid's visible
      // line.
      var viewForGridLine = grid.Document.ActiveView;
      if (_view != null) viewForGridLine = _view;
      var gridLine = DimensionUtilities.GetLineWithReferenceFromGrid(viewForGridLine, grid);
      // Finding a grid line with a reference in that view selects the old-way handler; otherwise
      // the new-way handler derives everything from the grid curve.
      if (gridLine == null)
        return GetGridLineReferenceNewWay(measurable, measureDirection);
      return GetGridLineReferenceOldWay(measurable, measureDirection);
    }

    private List<Tuple<XYZ, Reference>> GetGridLineReferenceOldWay(ElementMeasure measurable, XYZ measureDirection)
    {
      var grid = measurable.Element.Instance as Grid;
      if (grid == null) 
        return null;
      var curve = grid.Curve as Line;
      if (curve == null || curve.Reference == null) 
        return null;
      // For linked grids the curve is moved into host coordinates before its direction and end
      // point are read.
      if (measurable.Element.LinkedInstance != null) curve = measurable.Element.LinkedInstance.TransformLineToModel(curve);
      var curveDir = curve.Direction;
      var viewForGridLine = grid.Document.ActiveView;
      if (_view != null) viewForGridLine = _view;
      var gridLine = DimensionUtilities.GetLineWithReferenceFromGrid(viewForGridLine, grid);
      // When the view yields a grid line, its direction replaces the curve direction, again mapped
      // into the host for linked grids.
      if (gridLine != null)
      {
        curveDir = gridLine.GetDirection();
        if (measurable.Element.LinkedInstance != null) curveDir = measurable.Element.LinkedInstance.TransformVecToCurrentModel(curveDir);
      }
      // Total measurements need the measure direction perpendicular to the grid. Otherwise it must
      // run parallel to the grid.
      if (_isMeasuringTotal)
      {
        if (!measureDirection.IsVectorsPerpendicular(curveDir))
          return null;
      }
      else 
      {
        if (!measureDirection.IsParallel(curveDir))
          return null;
      }
      var referenceModel = gridLine.L.Reference;
      if (measurable.Element.LinkedInstance != null) referenceModel = measurable.Element.LinkedInstance.ConvertLinkedReferenceToModel(referenceModel);
      // The anchor point is the grid curve's first end point. A reference that fails link
      // conversion yields null.
      return referenceModel == null ? null : new List<Tuple<XYZ, Reference>>
      {
        Tuple.Create(curve.GetEndPoint(0), referenceModel)
      };
    }

    private List<Tuple<XYZ, Reference>> GetGridLineReferenceNewWay(ElementMeasure measurable, XYZ measureDirection)
    {
      var grid = measurable.Element.Instance as Grid;
      if (grid == null) 
        return null;
      var curve = grid.Curve as Line;
      if (curve == null)
        return null;
      if (measurable.Element.LinkedInstance != null)
        curve = measurable.Element.LinkedInstance.TransformLineToModel(curve);
      // Unlinked grids without a curve reference stop here; linked grids continue.
      if (curve == null || curve.Reference == null)
        if (measurable.Element.LinkedInstance == null) 
          return null;
      // The grid's horizontal normal. For a grid along X, X × Z = (0,-1,0).
      var curveDir = curve.Direction.CrossProduct(XYZ.BasisZ);
      // Total measurements need the measure direction along that normal. Otherwise it must be
      // perpendicular to it.
      if (_isMeasuringTotal)
      {
        if (!measureDirection.IsParallel(curveDir))
          return null;
      }
      else
      {
        if (!measureDirection.IsVectorsPerpendicular(curveDir))
          return null;
      }
      // The reference is built from the grid element itself rather than from its curve.
      var referenceModel = new Reference(grid);
      if (measurable.Element.LinkedInstance != null) referenceModel = measurable.Element.LinkedInstance.ConvertLinkedReferenceToModel(referenceModel);
      return referenceModel == null ? null : new List<Tuple<XYZ, Reference>>
      {
        Tuple.Create(curve.GetEndPoint(0), referenceModel)
      };
    }

    private List<Tuple<XYZ, Reference>> GetLevelLineReference(ElementMeasure measurable, XYZ measureDirection)
    {
      var level = measurable.Element.Instance as Level;
      if (level == null) 
        return null;
      // Total measurements need a horizontal measure direction.
      if (_isMeasuringTotal)
      {
        if (!measureDirection.IsVectorsPerpendicular(XYZ.BasisZ))
          return null;
      }
      else 
      {
        if (!measureDirection.IsVectorOnZPlane()) 
          return null;
      }
      // The anchor point is the level's elevation on the Z axis at the origin. For elevation 10
      // this gives (0,0,10).
      var linePoint = XYZ.Zero + XYZ.BasisZ * level.Elevation;
      // The level's plane reference is converted for linked levels; a failed conversion yields
      // null.
      var reference = level.GetPlaneReference();
      if (measurable.Element.LinkedInstance != null) reference = measurable.Element.LinkedInstance.ConvertLinkedReferenceToModel(reference);
      return reference == null ? null : new List<Tuple<XYZ, Reference>>
        {
          Tuple.Create(linePoint, reference)
        };
    }

    /// <summary>
    /// Projects a line direction onto the view plane and normalises it. A direction along the plane
    /// normal projects to zero, and then the original direction is returned unchanged; for a
    /// Z-normal plane, (0,0,1) comes back as (0,0,1).
    /// </summary>
    protected XYZ GetProjectedDirection(XYZ direction, Plane viewPlane)
    {
      var pnt = viewPlane.Project(direction);
      return _pointEqualityComparer.Equals(pnt, XYZ.Zero) ? direction : pnt.Normalize();
    }
  }
}
