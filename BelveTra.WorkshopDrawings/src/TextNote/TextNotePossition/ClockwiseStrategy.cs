/*
 * Sets up the base placement strategy so each position sits on the bounding side a quarter turn
 * clockwise from it: Left goes to Top, Top to Right, Right to Bottom and Bottom to Left.
 * MiddleVertical follows Right and MiddleHorizontal follows Top. Text at Left, Top and
 * MiddleHorizontal is left-aligned and runs along view up or view right. At Right, Bottom and
 * MiddleVertical it is right-aligned and runs along the negated directions.
 */
using System.Collections.Generic;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.DB;
using Plane = Autodesk.Revit.DB.Plane;

namespace BelveTra.WorkshopDrawings.TextNote.TextNotePossition;

public class ClockwiseStrategy : TextNotePossitionStrategyBase
{
    /// <summary>
    /// The tables come from static methods because arguments to a base constructor are evaluated
    /// before the instance exists, so instance members can't be used there.
    /// </summary>
    public ClockwiseStrategy(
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
            return fourBoundingPlanes.Bottom;
        }
        else if (position == PositionType.MiddleVertical)
        {
            return fourBoundingPlanes.Bottom;
        }
        else if (position == PositionType.Bottom)
        {
            return fourBoundingPlanes.Left;
        }
        else if (position == PositionType.Top)
        {
            return fourBoundingPlanes.Right;
        }
        else if (position == PositionType.MiddleHorizontal)
        {
            return fourBoundingPlanes.Right;
        }

        // A position outside the six listed falls back to the Left plane.
        return fourBoundingPlanes.Left;
    }

    private static Dictionary<PositionType, TextAlignFlags> GetPossitionToTextAllign()
    {
        return new Dictionary<PositionType, TextAlignFlags>
        {
            { PositionType.Left, TextAlignFlags.TEF_ALIGN_LEFT },
            { PositionType.Right, TextAlignFlags.TEF_ALIGN_RIGHT },
            { PositionType.MiddleVertical, TextAlignFlags.TEF_ALIGN_RIGHT },
            { PositionType.Bottom, TextAlignFlags.TEF_ALIGN_RIGHT },
            { PositionType.Top, TextAlignFlags.TEF_ALIGN_LEFT },
            { PositionType.MiddleHorizontal, TextAlignFlags.TEF_ALIGN_LEFT },
        };
    }

    private static Dictionary<PositionType, XYZ> GetPossitionToTextNoteLineDirection(View view)
    {
        // Line directions are read from the view only when the strategy is constructed.
        return new Dictionary<PositionType, XYZ>
        {
            { PositionType.Left, view.UpDirection },
            { PositionType.Right, view.UpDirection.Negate() },
            { PositionType.MiddleVertical, view.UpDirection.Negate() },
            { PositionType.Bottom, view.RightDirection.Negate() },
            { PositionType.Top, view.RightDirection },
            { PositionType.MiddleHorizontal, view.RightDirection },
        };
    }
}
