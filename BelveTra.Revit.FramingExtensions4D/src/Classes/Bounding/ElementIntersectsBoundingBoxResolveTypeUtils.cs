/*
 * Extension methods on ElementIntersectsBoundingBoxResolveType that turn each value into yes/no
 * answers about deleting or moving studs, and that choose a caption for secondary studs. They are
 * pure switches or comparisons with no shared state.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Bounding
{
    public static class ElementIntersectsBoundingBoxResolveTypeUtils
    {
        /// <summary>
        /// True for every value except None, NoneForReal and DeleteSelf, so any other enum value
        /// counts as supported by default.
        /// </summary>
        public static bool IsSupportedEnumForDeleteStud(this ElementIntersectsBoundingBoxResolveType enu)
        {
            switch (enu)
            {
                case ElementIntersectsBoundingBoxResolveType.None:
                case ElementIntersectsBoundingBoxResolveType.NoneForReal:
                case ElementIntersectsBoundingBoxResolveType.DeleteSelf:
                    {
                        return false;
                    }
                default:
                    {
                        return true;
                    }
            }
        }

        /// <summary>
        /// Only Move is rejected; every other value, None included, returns true.
        /// </summary>
        public static bool IsSupportedEnumForDeleteStudInVerticalNoggings(this ElementIntersectsBoundingBoxResolveType enu)
        {

            switch (enu)
            {
                case ElementIntersectsBoundingBoxResolveType.Move:
                    {
                        return false;
                    }
                default:
                    {
                        return true;
                    }
            }
        }


        public static bool IsMove(this ElementIntersectsBoundingBoxResolveType enu)
        {
            // None counts as a move too, so an unresolved value follows the move path.
            return(enu == ElementIntersectsBoundingBoxResolveType.Move || enu == ElementIntersectsBoundingBoxResolveType.None);
        }

        public static string GetCaptionForSecondaryStud(this ElementIntersectsBoundingBoxResolveType enu)
        {
            // Delete gets the localized "globalCaptionDeleteOther" caption; every other value
            // falls back to its description text.
            if (enu == ElementIntersectsBoundingBoxResolveType.Delete)
            {
                return FramingLocalizationUtils.GetString("globalCaptionDeleteOther");
            }
            return  enu.GetDescription();
        }
    }
}
