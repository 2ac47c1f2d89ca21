/*
 * Puts every vertical position on the Top bounding plane and every horizontal one on the Right
 * plane. All text is left-aligned, running along view up for vertical positions and view right for
 * horizontal ones. Entry for entry, its three tables and its Right fallback match
 * DefaultSmartDimesnionsTextNotePossitionStrategy, so both classes place notes the same way.
 */
using System.Collections.Generic;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.DB;
using Plane = Autodesk.Revit.DB.Plane;

namespace BelveTra.WorkshopDrawings.TextNote.TextNotePossition;

public class HorizontalTextNotesOnRightStrategy : TextNotePossitionStrategyBase
{
    /// <summary>
    /// The static builders are required because base constructor arguments can't use instance
    /// members.
    /// </summary>
    public HorizontalTextNotesOnRightStrategy(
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

        // Unlisted positions fall back to Right, the plane of the horizontal group.
        return fourBoundingPlanes.Right;
    }

    private static Dictionary<PositionType, TextAlignFlags> GetPossitionToTextAllign()
    {
        // Every position is left-aligned, unlike HorizontalTextNotesOnLeftStrategy, where the
        // horizontal positions are right-aligned.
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
        // No direction is negated, in contrast to the left-side variant, whose horizontal
        // positions use the negated right direction.
        return new Dictionary<PositionType, XYZ>
        {
            { PositionType.Left, view.UpDirection },
            { PositionType.Right, view.UpDirection },
            { PositionType.MiddleVertical, view.UpDirection },
            { PositionType.Bottom, view.RightDirection },
            { PositionType.Top, view.RightDirection },
            { PositionType.MiddleHorizontal, view.RightDirection },
        };
    }
}
