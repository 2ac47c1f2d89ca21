/*
 * Turns a door family instance into a left/right label. GetSwingDirection reads the door operation
 * parameter from the instance's type and maps its IFC operation string to a SwingDirection. It
 * then toggles the side when exactly one of HandFlipped and FacingFlipped is set. GetMark can
 * invert the side again per config and picks MarkLeft or MarkRight, or returns null when there is
 * no direction. GetFlip ignores the operation and labels from the two flip flags alone.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.Extentions.Common.Controls.SwingDirection.Controllers
{
    class SwingDirectionAnalizer
    {
        public static string GetMark(FamilyInstance element, Config.SDConfig config)
        {
            string mark = null;
            SwingDirection dir = GetSwingDirection(element);

            // The non-short-circuit & still needs both to be true. For example, IsLeft true with
            // InversedSwingDirection set becomes false and yields MarkRight.
            if (dir.HasSwingDirection & config.InversedSwingDirection)
                dir.IsLeft = !dir.IsLeft;

            if (dir.HasSwingDirection)
            {
                if (dir.IsLeft)
                    mark = config.MarkLeft;
                else
                    mark = config.MarkRight;
            }

            return mark;
        }

        /// <summary>
        /// For a non-null element all four flag combinations are covered: equal flags give MarkLeft
        /// and differing flags give MarkRight. A null element gives an empty string.
        /// </summary>
        public static string GetFlip(FamilyInstance element, Config.SDConfig config)
        {
            if (element == null) return "";

            string OpenLeft = "";

            if (element.HandFlipped == true && element.FacingFlipped == true) { OpenLeft = config.MarkLeft; }
            else if (element.HandFlipped == false && element.FacingFlipped == false) { OpenLeft = config.MarkLeft; }
            else if (element.HandFlipped == false && element.FacingFlipped == true) { OpenLeft = config.MarkRight; }
            else if (element.HandFlipped == true && element.FacingFlipped == false) { OpenLeft = config.MarkRight; }

            return OpenLeft;
        }

        public static SwingDirection GetSwingDirection(FamilyInstance element)
        {
            SwingDirection res = new SwingDirection();

            // The parameter is read from the type (Symbol), so every instance of one type starts
            // from the same operation.
            Parameter par = ParameterUtilsAc.GetParameter(element.Symbol, BuiltInParameter.DOOR_OPERATION_TYPE);

            // Without the parameter, res keeps the SwingDirection defaults, so the door counts as
            // left-handed with a direction.
            if (par != null)
            {
                string operation = par.AsString();
                res = GetSwingDirectionFromIfcOperation(operation);
            }

            if (res.HasSwingDirection)
            {
                // Only one of the two flips toggles the side. With both flipped the mirrorings
                // cancel: true ^ true is false, so IsLeft is unchanged.
                if (element.HandFlipped ^ element.FacingFlipped)
                    res.IsLeft = !res.IsLeft;
            }

            return res;
        }

        /// <summary>
        /// Swing cases map "...Left" to IsLeft false and "...Right" to true, while sliding and
        /// folding cases keep the named side. Changing either group changes every mark derived from
        /// it.
        /// </summary>
        static SwingDirection GetSwingDirectionFromIfcOperation(string operation)
        {
            SwingDirection res = new SwingDirection();

            switch (operation)
            {
                case "SingleSwingLeft":
                    res.HasSwingDirection = true;
                    res.IsLeft = false;
                    res.IsDoubleDoor = false;
                    break;
                case "SingleSwingRight":
                    res.HasSwingDirection = true;
                    res.IsLeft = true;
                    res.IsDoubleDoor = false;
                    break;
                case "DoubleDoorSingleSwing":
                    res.HasSwingDirection = false;
                    res.IsDoubleDoor = true;
                    break;
                case "DoubleSwingLeft":
                    res.HasSwingDirection = true;
                    res.IsLeft = false;
                    res.IsDoubleDoor = true;
                    break;
                case "DoubleSwingRight":
                    res.HasSwingDirection = true;
                    res.IsLeft = true;
                    res.IsDoubleDoor = true;
                    break;
                case "DoubleDoorDoubleSwing":
                    res.HasSwingDirection = false;
                    res.IsDoubleDoor = true;
                    break;
                case "DoubleDoorSingleSwingOppositeLeft":
                    res.HasSwingDirection = true;
                    res.IsLeft = false;
                    res.IsDoubleDoor = true;
                    break;
                case "DoubleDoorSingleSwingOppositeRight":
                    res.HasSwingDirection = true;
                    res.IsLeft = true;
                    res.IsDoubleDoor = true;
                    break;
                case "SlidingToLeft":
                    res.HasSwingDirection = true;
                    res.IsLeft = true;
                    res.IsDoubleDoor = false;
                    break;
                case "SlidingToRight":
                    res.HasSwingDirection = true;
                    res.IsLeft = false;
                    res.IsDoubleDoor = false;
                    break;
                case "DoubleDoorSliding":
                    res.HasSwingDirection = false;
                    res.IsDoubleDoor = true;
                    break;
                // Folding cases leave HasSwingDirection at its default of true, so they still
                // produce a mark.
                case "FoldingToLeft":
                    res.IsLeft = true;
                    res.IsDoubleDoor = false;
                    break;
                case "FoldingToRight":
                    res.IsLeft = false;
                    res.IsDoubleDoor = false;
                    break;
                case "DoubleDoorFolding":
                    res.HasSwingDirection = false;
                    res.IsDoubleDoor = true;
                    break;
                case "Revolving":
                    res.HasSwingDirection = false;
                    res.IsDoubleDoor = false;
                    break;
                case "RollingUp":
                    res.HasSwingDirection = false;
                    res.IsDoubleDoor = false;
                    break;
                case "UserDefined":
                    res.HasSwingDirection = false;
                    res.IsDoubleDoor = false;
                    break;
                case "NotDefined":
                    res.HasSwingDirection = false;
                    res.IsDoubleDoor = false;
                    break;
                case "DoubleDoorSingleSwingLeft":
                    res.HasSwingDirection = true;
                    res.IsLeft = false;
                    res.IsDoubleDoor = true;
                    break;
                case "DoubleDoorSingleSwingRight":
                    res.HasSwingDirection = true;
                    res.IsLeft = true;
                    res.IsDoubleDoor = true;
                    break;
                // Unknown strings and null land here and return the defaults: a direction,
                // left-handed, single door.
                default:
                    break;
            }

            return res;
        }

        /// <summary>
        /// These field defaults matter: a new instance already reads as a single left-hand door
        /// with a swing direction, and several paths return it unchanged.
        /// </summary>
        public class SwingDirection
        {
            public bool HasSwingDirection = true;
            public bool IsLeft = true;
            public bool IsDoubleDoor = false;
        }
    }
}
