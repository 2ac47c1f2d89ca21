/*
 * Reports whether the king-stud definition for a given side holds any beams.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations
{
    public static class CustomKingTypesExtensions
    {
        /// <summary>
        /// Reads the named side's definition directly instead of going through IsSymetrical, so
        /// with a symmetrical pair a right-side query checks Right, not the Left that
        /// GetCustomConnection would return.
        /// </summary>
        public static bool HasCount(this CustomKingType cutomKingType, FrameSide side)
        {
            if (side == FrameSide.Left)
            {
                return cutomKingType.CustomKingTypeLeft.Definition.GetTotalBeamCount() > 0;
            }
            else
            {
                return cutomKingType.CustomKingTypeRight.Definition.GetTotalBeamCount() > 0;
            }
        }
    }


}
