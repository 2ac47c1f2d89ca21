/*
 * Marks profile segments next to a perpendicular segment as joint ends or T-connections, through
 * an ILeftRightSetter that LeftRightSetterFactory chooses. The factory returns either a no-op
 * setter or StandartLeftRightSetter, which tests pitches against 90 degrees.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public class EmptyLeftRightSetter : ILeftRightSetter
    {
        public void CurrentIsPerpendicularSetNext<T>(T current, T next) where T : ProfileSegment
        {

        }
        public void NextIsPerpendicularSetCurrent<T>(T current, T next) where T : ProfileSegment
        {

        }
    }

    public static class LeftRightSetterFactory
    {
        /// <summary>
        /// Without inserted ridges, the no-op setter is returned when miter is set or the wall-tool
        /// miter option is off. Example: isertRidges false, miter false and the option true give
        /// the standard setter, as does any call with isertRidges true.
        /// </summary>
        public static ILeftRightSetter Create(bool bottom, bool rotateBySlope, XYZ bottomToTopDirection,
          bool miter, bool isertRidges, bool applyMitterOffToWallToolMitterTopBottomPlates)
        {
            if (isertRidges == false)
            {
                if (miter || !applyMitterOffToWallToolMitterTopBottomPlates)
                {
                    return new EmptyLeftRightSetter();
                }
            }
            return new StandartLeftRightSetter(bottom, rotateBySlope, bottomToTopDirection);
        }
    }

    public class StandartLeftRightSetter : ILeftRightSetter
    {
        private readonly bool _bottom;
        private readonly bool _rotateBySlope;
        private readonly XYZ _bottomToTopDirection;
        /// <summary>
        /// Fixed at true, so both methods always apply their marks.
        /// </summary>
        private readonly bool setLeftRightInPerpendicularJoins = true;
        public StandartLeftRightSetter(bool bottom, bool rotateBySlope, XYZ bottomToTopDirection)
        {
            _bottom = bottom;
            _rotateBySlope = rotateBySlope;
            _bottomToTopDirection = bottomToTopDirection;
        }
        public void CurrentIsPerpendicularSetNext<T>(T current, T next) where T : ProfileSegment
        {
            if (setLeftRightInPerpendicularJoins)
            {
                if (MitterByParameters.IsAngle90(current.GetRealPitch(_rotateBySlope, _bottomToTopDirection), _bottom))
                {
                    next.IsEndLeft = true;
                }
                else
                {
                    next.IsTConnectionStart = true;
                }
            }
        }
        public void NextIsPerpendicularSetCurrent<T>(T current, T next) where T : ProfileSegment
        {
            if (setLeftRightInPerpendicularJoins)
            {
                // Unlike the check on the current segment, a next segment not at 90 degrees marks
                // the current segment's right end, and one at 90 degrees marks a T-connection end.
                if (!MitterByParameters.IsAngle90(next.GetRealPitch(_rotateBySlope, _bottomToTopDirection), _bottom))
                {
                    current.IsEndRight = true;
                }
                else
                {
                    current.IsTConnectionEnd = true;
                }
            }
        }
    }
}
