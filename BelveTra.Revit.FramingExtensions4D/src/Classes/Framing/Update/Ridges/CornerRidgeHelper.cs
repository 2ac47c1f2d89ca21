/*
 * Pairs the higher and lower profile segments that meet at a corner ridge with a vector pointing
 * to the lower side, and picks one of the two segments for a join item position.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges
{
    public class CornerRidgeHelper
    {
        public readonly ProfileSegment HigherSegment;
        public readonly ProfileSegment LowerSegment;
        public readonly XYZ VectorToLowerSide;

        public CornerRidgeHelper(ProfileSegment higherSegment, ProfileSegment lowerSegment, XYZ vectorToLowerSide)
        {
            HigherSegment = higherSegment;
            LowerSegment = lowerSegment;
            VectorToLowerSide = vectorToLowerSide;
        }

        /// <summary>
        /// Returns HigherSegment only when the position reports the ridge's higher side. Every
        /// other position, including ones not tied to a side, gets LowerSegment.
        /// </summary>
        public ProfileSegment GetConnectingSegment(JoinItemPossition position)
        {
            if(position.IsRidgeHigherSide())
            {
                return HigherSegment;
            }

            return LowerSegment;
        }
    }
}
