/*
 * Puts every horizontal position on the Left bounding plane, with right-aligned text running
 * against the view's right direction. Every vertical position goes on the Top plane, with
 * left-aligned text running along the view's up direction. Compared with
 * HorizontalTextNotesOnRightStrategy, only the horizontal entries and the fallback plane differ.
 */
using System.Collections.Generic;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.DB;
using Plane = Autodesk.Revit.DB.Plane;

namespace BelveTra.WorkshopDrawings.TextNote.TextNotePossition;

public class HorizontalTextNotesOnLeftStrategy : TextNotePossitionStrategyBase
{
    /// <summary>
    /// Tables come from static methods because base constructor arguments are evaluated before the
    /// instance exists.
    /// </summary>
    public HorizontalTextNotesOnLeftStrategy(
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
            return fourBoundingPlanes.Left;
        }
        else if (position == PositionType.Top)
        {
            return fourBoundingPlanes.Left;
        }
        else if (position == PositionType.MiddleHorizontal)
        {
            return fourBoundingPlanes.Left;
        }

        // Unlisted positions fall back to Left, matching the horizontal group.
        return fourBoundingPlanes.Left;
    }

    private static Dictionary<PositionType, TextAlignFlags> GetPossitionToTextAllign()
    {
        // Top, Bottom and MiddleHorizontal are right-aligned, and the next table pairs them with a
        // line direction that points to the view's left.
        return new Dictionary<PositionType, TextAlignFlags>
        {
            { PositionType.Left, TextAlignFlags.TEF_ALIGN_LEFT },
            { PositionType.Right, TextAlignFlags.TEF_ALIGN_LEFT },
            { PositionType.MiddleVertical, TextAlignFlags.TEF_ALIGN_LEFT },
            { PositionType.Bottom, TextAlignFlags.TEF_ALIGN_RIGHT },
            { PositionType.Top, TextAlignFlags.TEF_ALIGN_RIGHT },
            { PositionType.MiddleHorizontal, TextAlignFlags.TEF_ALIGN_RIGHT },
        };
    }

    private static Dictionary<PositionType, XYZ> GetPossitionToTextNoteLineDirection(View view)
    {
        // Each of the six positions needs an entry, because the base class indexes this table with
        // no fallback.
        return new Dictionary<PositionType, XYZ>
        {
            { PositionType.Left, view.UpDirection },
            { PositionType.Right, view.UpDirection },
            { PositionType.MiddleVertical, view.UpDirection },
            { PositionType.Bottom, view.RightDirection.Negate() },
            { PositionType.Top, view.RightDirection.Negate() },
            { PositionType.MiddleHorizontal, view.RightDirection.Negate() },
        };
    }
}
