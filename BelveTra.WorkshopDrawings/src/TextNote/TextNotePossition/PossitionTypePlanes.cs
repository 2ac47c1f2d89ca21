/*
 * Resolves each of the six positions to a plane once, through the factory, and then projects
 * points onto the plane cached for the requested position. The base placement strategy keeps one
 * instance for the note placement bounds and one for the element's bounding planes, and both use
 * the same factory.
 */
using System;
using System.Collections.Generic;
using BelveTra.Geometry;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.DB;
using Plane = Autodesk.Revit.DB.Plane;

namespace BelveTra.WorkshopDrawings.TextNote.TextNotePossition;

public class PossitionTypePlanes
{
    private readonly FourBoundingPlanes _fourBoundingPlanes;
    private readonly Func<PositionType, FourBoundingPlanes, Plane> _possitionToPlaneFactory;

    /// <summary>
    /// Filled during construction and only read afterwards; a position missing here makes
    /// GetPointOnPlane throw KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<PositionType, Plane> _simplePositionTypeToPlane =
        new Dictionary<PositionType, Plane>();

    public PossitionTypePlanes(
        FourBoundingPlanes fourBoundingPlanes,
        Func<PositionType, FourBoundingPlanes, Plane> possitionToPlaneFactory)
    {
        // Both fields are set before Init runs because Init reads them.
        _possitionToPlaneFactory = possitionToPlaneFactory;
        _fourBoundingPlanes = fourBoundingPlanes;
        Init();
    }

    /// <summary>
    /// The factory is called exactly six times per instance. Add would throw if a position were
    /// listed twice, and a new PositionType value needs its own line here.
    /// </summary>
    private void Init()
    {
        _simplePositionTypeToPlane.Add(
            PositionType.Left,
            _possitionToPlaneFactory
                .Invoke(PositionType.Left, _fourBoundingPlanes));

        _simplePositionTypeToPlane.Add(
            PositionType.Right,
            _possitionToPlaneFactory
                .Invoke(PositionType.Right, _fourBoundingPlanes));

        _simplePositionTypeToPlane.Add(
            PositionType.Bottom,
            _possitionToPlaneFactory
                .Invoke(PositionType.Bottom, _fourBoundingPlanes));

        _simplePositionTypeToPlane.Add(
            PositionType.Top,
            _possitionToPlaneFactory
                .Invoke(PositionType.Top, _fourBoundingPlanes));

        _simplePositionTypeToPlane.Add(
            PositionType.MiddleVertical,
            _possitionToPlaneFactory
                .Invoke(PositionType.MiddleVertical, _fourBoundingPlanes));

        _simplePositionTypeToPlane.Add(
            PositionType.MiddleHorizontal,
            _possitionToPlaneFactory
                .Invoke(PositionType.MiddleHorizontal, _fourBoundingPlanes));
    }

    /// <summary>
    /// Only the plane lookup happens here; the geometry is handed to ProjectionUtils.
    /// </summary>
    public XYZ GetPointOnPlane(XYZ point, PositionType simplifiedPosition)
    {
        return ProjectionUtils
            .PointProjectionOnPlane(_simplePositionTypeToPlane[simplifiedPosition], point);
    }
}
