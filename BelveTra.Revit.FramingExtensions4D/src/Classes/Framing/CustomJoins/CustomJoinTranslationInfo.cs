/*
 * Holds three offsets for a join item, to its center, its start and its end. The rotated variant
 * derives start and end from the center, can shift all three together, and classifies whether the
 * item's axis points to the external side, the internal side, or neither.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins
{
    public class RotatedYCustomJoinItemTranslations : CustomJoinItemTranslations
    {
        public JoinItemRotatedPositionType RotatedPosition { get; set; }

        public JoinItemRotatedPositionType IsExternalInternal { get; set; } = JoinItemRotatedPositionType.Center;

        public RotatedYCustomJoinItemTranslations(JoinItemRotatedPositionType rotatedPosition)
        {
            RotatedPosition = rotatedPosition;
        }

        public RotatedYCustomJoinItemTranslations()
        { }

        /// <summary>
        /// Example: a center at (0,0,0), direction (1,0,0) and dimension 4 give an end at (2,0,0)
        /// and a start at (-2,0,0).
        /// </summary>
        public void SetStartEndFromCenter(double dimensionInYAxis, XYZ startToEndDirection)
        {
            TranslationToEnd = TranslationToCenter + startToEndDirection * dimensionInYAxis / 2;
            TranslationToStart = TranslationToCenter - startToEndDirection * dimensionInYAxis / 2;
        }

        /// <summary>
        /// Call this after SetStartEndFromCenter, because that method overwrites start and end and
        /// would discard the shift.
        /// </summary>
        public void SetDelta(XYZ delta)
        {
            TranslationToCenter += delta;
            TranslationToEnd += delta;
            TranslationToStart += delta;
        }

        /// <summary>
        /// Same axis means External and the opposite axis means Internal; any other axis, such as
        /// one perpendicular to it, falls back to Center.
        /// </summary>
        public void SetIsExternalInternal(XYZ externalAxis, XYZ usedAxis)
        {
            if(VectorUtils.IsVectorsEqual(externalAxis, usedAxis))
            {
                IsExternalInternal = JoinItemRotatedPositionType.External;
            }
            else
            {
                if(VectorUtils.IsVectorsEqual(externalAxis.Negate(), usedAxis))
                {
                    IsExternalInternal = JoinItemRotatedPositionType.Internal;
                }
                else
                {
                    IsExternalInternal = JoinItemRotatedPositionType.Center;
                }
            }
        }
    }

    /// <summary>
    /// Public fields start at zero, so an item that is never translated stays at its origin.
    /// </summary>
    public class CustomJoinItemTranslations
    {
        public XYZ TranslationToCenter = XYZ.Zero;
        public XYZ TranslationToStart = XYZ.Zero;
        public XYZ TranslationToEnd = XYZ.Zero;
    }
}
