/*
 * Keeps vertical positions on the Top plane, with left-aligned text running along view up, but
 * splits the horizontal ones. Bottom goes to the Left plane, with right-aligned text running
 * against view right. Top and MiddleHorizontal go to the Right plane, with left-aligned text
 * running along view right. The only difference from
 * DefaultSmartDimesnionsTextNotePossitionStrategy is the Bottom entry in each of the three tables.
 */
using System.Collections.Generic;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.DB;
using Plane = Autodesk.Revit.DB.Plane;

namespace BelveTra.WorkshopDrawings.TextNote.TextNotePossition;

public class HorizontalTextNotesBottomOnLeftTopOnRightStrategy : TextNotePossitionStrategyBase
{
    /// <summary>
    /// Static builders supply the tables because base constructor arguments can't use the instance.
    /// </summary>
    public HorizontalTextNotesBottomOnLeftTopOnRightStrategy(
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
            // Bottom is the one horizontal position sent to the Left plane; its alignment and
            // direction entries below are set to match.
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

        // Unlisted positions fall back to the Right plane.
        return fourBoundingPlanes.Right;
    }

    private static Dictionary<PositionType, TextAlignFlags> GetPossitionToTextAllign()
    {
        return new Dictionary<PositionType, TextAlignFlags>
        {
            { PositionType.Left, TextAlignFlags.TEF_ALIGN_LEFT },
            { PositionType.Right, TextAlignFlags.TEF_ALIGN_LEFT },
            { PositionType.MiddleVertical, TextAlignFlags.TEF_ALIGN_LEFT },
            { PositionType.Bottom, TextAlignFlags.TEF_ALIGN_RIGHT },
            { PositionType.Top, TextAlignFlags.TEF_ALIGN_LEFT },
            { PositionType.MiddleHorizontal, TextAlignFlags.TEF_ALIGN_LEFT },
        };
    }

    private static Dictionary<PositionType, XYZ> GetPossitionToTextNoteLineDirection(View view)
    {
        // Negating the right direction for Bottom makes its line point toward the view's left,
        // away from the Right side used by Top.
        return new Dictionary<PositionType, XYZ>
        {
            { PositionType.Left, view.UpDirection },
            { PositionType.Right, view.UpDirection },
            { PositionType.MiddleVertical, view.UpDirection },
            { PositionType.Bottom, view.RightDirection.Negate() },
            { PositionType.Top, view.RightDirection },
            { PositionType.MiddleHorizontal, view.RightDirection },
        };
    }
}
