/*
 * Mirrors ClockwiseStrategy: each position maps to the bounding side a quarter turn
 * counterclockwise, so Left goes to Bottom, Bottom to Right, Right to Top and Top to Left.
 * MiddleVertical follows Right and MiddleHorizontal follows Top. For every position, the alignment
 * and line direction are the opposite of the clockwise tables, so text on Left runs down the view
 * and is right-aligned.
 */
using System.Collections.Generic;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.DB;
using Plane = Autodesk.Revit.DB.Plane;

namespace BelveTra.WorkshopDrawings.TextNote.TextNotePossition;

public class CounterclockwiseStrategy : TextNotePossitionStrategyBase
{
    /// <summary>
    /// Static table builders are needed because base constructor arguments can't reach instance
    /// members; the view is used only here, to fix the line directions.
    /// </summary>
    public CounterclockwiseStrategy(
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
            return fourBoundingPlanes.Bottom;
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
            return fourBoundingPlanes.Left;
        }
        else if (position == PositionType.MiddleHorizontal)
        {
            return fourBoundingPlanes.Left;
        }

        // Unlisted positions fall back to Left, as in ClockwiseStrategy, rather than following the
        // counterclockwise rotation.
        return fourBoundingPlanes.Left;
    }

    private static Dictionary<PositionType, TextAlignFlags> GetPossitionToTextAllign()
    {
        return new Dictionary<PositionType, TextAlignFlags>
        {
            { PositionType.Left, TextAlignFlags.TEF_ALIGN_RIGHT },
            { PositionType.Right, TextAlignFlags.TEF_ALIGN_LEFT },
            { PositionType.MiddleVertical, TextAlignFlags.TEF_ALIGN_LEFT },
            { PositionType.Bottom, TextAlignFlags.TEF_ALIGN_LEFT },
            { PositionType.Top, TextAlignFlags.TEF_ALIGN_RIGHT },
            { PositionType.MiddleHorizontal, TextAlignFlags.TEF_ALIGN_RIGHT },
        };
    }

    private static Dictionary<PositionType, XYZ> GetPossitionToTextNoteLineDirection(View view)
    {
        // Every vector here is the negation of the clockwise table's vector for the same position.
        return new Dictionary<PositionType, XYZ>
        {
            { PositionType.Left, view.UpDirection.Negate() },
            { PositionType.Right, view.UpDirection },
            { PositionType.MiddleVertical, view.UpDirection },
            { PositionType.Bottom, view.RightDirection },
            { PositionType.Top, view.RightDirection.Negate() },
            { PositionType.MiddleHorizontal, view.RightDirection.Negate() },
        };
    }
}
