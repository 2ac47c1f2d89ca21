/*
 * Holds the bottom-plate profile: the left, right and uncut segment groups from its base classes,
 * plus a list of profile nodes and a FrameInfo. GetBottomPlateUnCutSegments gathers the uncut
 * segments to be placed from both groups, and SearchNode looks up a node by its UID.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;

using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    public class BottomProfileModel : BottomProfileModelBaseWithUncut
    {
        List<BottomProfileNode> _profileNodes = new List<BottomProfileNode>();
        FrameInfo _mathModel = new FrameInfo(false);

        public List<BottomProfileNode> ProfileNodes
        {
            get { return _profileNodes; }
            set { _profileNodes = value; }
        }

        public FrameInfo MathModel
        {
            get { return _mathModel; }
            set { _mathModel = value; }
        }

        /// <summary>
        /// Left-group entries come before right-group entries, and a segment's UnCutSegment is
        /// taken only when it is non-null and PlaceUncutSegment is true; a null group, or one whose
        /// list throws, adds nothing, and the result is never null.
        /// </summary>
        public List<ProfileSegment> GetBottomPlateUnCutSegments()
        {
            List<ProfileSegment> unCutSegments = new List<ProfileSegment>();

            if (LeftSegmentGroup != null)
            {
                try
                {
                    LeftSegmentGroup.Segments.FindAll(x => x.UnCutSegment != null && x.PlaceUncutSegment).ForEach(y => unCutSegments.Add(y.UnCutSegment));
                }
                catch
                {
                }
            }

            if (RightSegmentGroup != null)
            {
                try
                {
                    RightSegmentGroup.Segments.FindAll(x => x.UnCutSegment != null && x.PlaceUncutSegment).ForEach(y => unCutSegments.Add(y.UnCutSegment));
                }
                catch
                {
                }
            }

            return unCutSegments;
        }

        /// <summary>
        /// Returns the first node whose UID equals uid, or null when none matches or ProfileNodes
        /// is null.
        /// </summary>
        public BottomProfileNode SearchNode(string uid)
        {
            BottomProfileNode neededProfileNode = null;

            try
            {
                if (ProfileNodes != null)
                {
                    neededProfileNode = ProfileNodes.Find(x => x.UID == uid);
                }
            }
            catch
            {
            }

            return neededProfileNode;
        }
    }
}
