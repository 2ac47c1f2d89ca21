/*
 * Places every vertical position on the Top bounding plane and every horizontal one on the Right
 * plane, with all text left-aligned. Notes at Left, Right and MiddleVertical run along the view's
 * up direction. Those at Top, Bottom and MiddleHorizontal run along its right direction, so no
 * direction is negated.
 */
using System.Collections.Generic;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.DB;
using Plane = Autodesk.Revit.DB.Plane;

namespace BelveTra.WorkshopDrawings.TextNote.TextNotePossition;

public class DefaultSmartDimesnionsTextNotePossitionStrategy : TextNotePossitionStrategyBase
{
    /// <summary>
    /// As in the other strategies, the tables are built by static methods because base constructor
    /// arguments are evaluated before the instance exists.
    /// </summary>
    public DefaultSmartDimesnionsTextNotePossitionStrategy(
        View view,
        FourBoundingPlanes textNotePlacementBounds,
        FourBoundingPlanes elementBoundingPlanes) :
        base(
            textNotePlacementBounds,
            elementBoundingPlanes,
            GetPlaneByPossition,
            GetPossitionToTextAllign(),
            GetPossitionToTextNoteLineDirection(view))
    {
    }

    private static Plane GetPlaneByPossition(
        PositionType position,
        FourBoundingPlanes fourBoundingPlanes)
    {
        if (position == PositionType.Left)
        {
            return fourBoundingPlanes.Top;
        }
        else if (position == PositionType.Right)
        {
            return fourBoundingPlanes.Top;
        }
        else if (position == PositionType.MiddleVertical)
        {
            return fourBoundingPlanes.Top;
        }
        else if (position == PositionType.Bottom)
        {
            return fourBoundingPlanes.Right;
        }
        else if (position == PositionType.Top)
        {
            return fourBoundingPlanes.Right;
        }
        else if (position == PositionType.MiddleHorizontal)
        {
            return fourBoundingPlanes.Right;
        }

        // Unlisted positions use the Right plane, matching the horizontal group.
        return fourBoundingPlanes.Right;
    }

    private static Dictionary<PositionType, TextAlignFlags> GetPossitionToTextAllign()
    {
        // Entries are listed in a different order from the other strategies; lookups by key are
        // unaffected.
        return new Dictionary<PositionType, TextAlignFlags>
        {
            { PositionType.Left, TextAlignFlags.TEF_ALIGN_LEFT },
            { PositionType.Right, TextAlignFlags.TEF_ALIGN_LEFT },
            { PositionType.Bottom, TextAlignFlags.TEF_ALIGN_LEFT },
            { PositionType.Top, TextAlignFlags.TEF_ALIGN_LEFT },
            { PositionType.MiddleVertical, TextAlignFlags.TEF_ALIGN_LEFT },
            { PositionType.MiddleHorizontal, TextAlignFlags.TEF_ALIGN_LEFT },
        };
    }

    private static Dictionary<PositionType, XYZ> GetPossitionToTextNoteLineDirection(View view)
    {
        // Every position needs an entry, because the base class indexes this table directly and a
        // missing position throws KeyNotFoundException.
        return new Dictionary<PositionType, XYZ>
        {
            { PositionType.Left, view.UpDirection },
            { PositionType.Right, view.UpDirection },
            { PositionType.Bottom, view.RightDirection },
            { PositionType.Top, view.RightDirection },
            { PositionType.MiddleVertical, view.UpDirection },
            { PositionType.MiddleHorizontal, view.RightDirection },
        };
    }
}
