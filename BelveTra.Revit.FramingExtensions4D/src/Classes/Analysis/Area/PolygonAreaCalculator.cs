using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.AreaCalculator;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Area;

/// <summary>
/// Converts the polygon's curves to points by tessellation and measures the area of the resulting
/// polygon in its 3D plane. The points follow the order of the list. Any exception gives 0.
/// </summary>
public class PolygonAreaCalculator : ICalculator
{
    private readonly List<Curve> _polygonCurves;


    public PolygonAreaCalculator(List<Curve> polygonCurves)
    {
        _polygonCurves = polygonCurves;
    }

    public double Calculate()
    {
       
        try
        {
            var discritittePoints = CurveUtils.TessellatePointsOfCurves(_polygonCurves);
            return PolygonIn3DPlaneAreaCalculator.GetPolygonArea(discritittePoints);
        }
        catch
        {
            // ignored
        }

        return 0;
    }
}
