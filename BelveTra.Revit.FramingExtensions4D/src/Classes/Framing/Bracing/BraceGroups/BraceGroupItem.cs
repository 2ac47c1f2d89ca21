/*
 * Models one brace of a brace group as a diagonal frame segment that is flagged when it is
 * horizontal. It also holds the members its start and end join to, and can remove its own beams.
 */
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.BraceGroups
{
    /// <summary>
    /// One brace of a brace group, diagonal or horizontal, with the members its ends join.
    /// </summary>
    public class BraceGroupItem : DiagonalFrameSegment
    {
        public bool IsHorizontal { get; set; }

        /// <summary>
        /// The joined instances are only for runtime and are left out of XML serialization, so they
        /// are unset after deserializing.
        /// </summary>
        [XmlIgnore]
        public FamilyInstance JoinsToOnStart { get; set; }

        [XmlIgnore]
        public FamilyInstance JoinsToOnEnd { get; set; }

        public BraceGroupItem()
        {
        }

        /// <summary>
        /// The final base argument is always null for a brace group item.
        /// </summary>
        public BraceGroupItem(Curve curve, int number, FrameSide side, BraceAddPossiton addToSide, bool buildInPlace)
            : base(curve, number, side, addToSide, buildInPlace, null)
        {
        }

        /// <summary>
        /// Returns false when the item has no profile curve. Otherwise it returns the result of the
        /// curve's own removal.
        /// </summary>
        public bool RemoveAllBeams(Document doc)
        {
            return ProfileCurve?.RemoveAllBeams(doc) ?? false;
        }
    }
}
