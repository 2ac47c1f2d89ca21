using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.SideCutOutOpening
{
    public class CornerCutOutOpeningManager
    {
        /// <summary>
        /// Проверяет, вырезан ли в начале профиль, который находится максимально влево
        /// </summary>
        public static bool IsMostLeftTopBottomProfileCutByCornerOpening(ProfileSegment mostLeftSegment)
        {
            // A null segment counts as not cut.
            bool retVal = mostLeftSegment != null && mostLeftSegment.StartIsCuttedByOpening;

            return retVal;
        }

        /// <summary>
        /// Проверяет, вырезан ли в конце профиль, который находится максимально вправо 
        /// <see cref="IsMostLeftTopBottomProfileCutByCornerOpening"/>
        /// </summary>
        public static bool IsMostRightTopBottomProfileCutByCornerOpening(ProfileSegment mostRightSegment)
        {
            // A null segment counts as not cut.
            bool retVal = mostRightSegment != null && mostRightSegment.EndIsCuttedByOpening;
            return retVal;
        }

        public static bool IsInsideFrameTODO()
        {
            return true;
        } 
    }
}
