/*
 * Extends a single trimmer stud manager into one that also owns a list of child trimmer managers
 * and answers queries across all of them. Each segment and beam getter takes this manager's own
 * result from the base class first, then appends every child's result in list order. When Children
 * is null, the getter returns the own result alone. The top and bottom pass-through checks wrap
 * GetPassThroughDistanceTop and GetPassThroughDistanceBottom, keeping only their boolean result
 * and, where asked, the first intersecting element.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Trimmer;
using BelveTra.Revit.FramingExtensions4D.Frame;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    public class MainTrimmerStudManager : SingleTrimmerStudManager
    {
        /// <summary>
        /// количество стойках с проемами
        /// </summary>
        public static int CountOfTrimmerManagers = 2;

        /// <summary>
        /// дочерние менеджеры
        /// </summary>
        private List<SingleTrimmerStudManager> _children;

        /// <summary>
        /// Children may stay null; every method here guards it with ?. or a null check before use.
        /// </summary>
        public List<SingleTrimmerStudManager> Children { get => _children; set => _children = value; }

        public MainTrimmerStudManager() : base()
        {
        }

        public MainTrimmerStudManager(int count) : base(count)
        {
        }

        /// <summary>
        /// Discards both the distance and the intersecting element, so only whether the top can
        /// pass through reaches the caller.
        /// </summary>
        public bool TopCanPassThrough(Document doc, StudType headerStudType, FrameSide side)
        {
            return GetPassThroughDistanceTop(doc, out var _, out var _, headerStudType, side);
        }

        public bool BottomCanPassThrough(Document doc, FrameSide side)
        {
            return GetPassThroughDistanceBottom(doc, out var _, out var _, side);
        }

        /// <summary>
        /// Dispatches on top. The top branch passes topStudType along, and the bottom branch
        /// ignores it.
        /// </summary>
        public bool PassThroughGetFirstIntersectingElement(Document doc, out FamilyInstance intersectingTrimmersElement, bool top, StudType topStudType, FrameSide side)
        {
            if (top)
            {
                return PassThroughTopGetFirstIntersectingElement(doc, out intersectingTrimmersElement, topStudType, side);
            }
            else
            {
                return PassThroughBottomGetFirstIntersectingElement(doc, out intersectingTrimmersElement, side);
            }
        }

        public bool PassThroughTopGetFirstIntersectingElement(Document doc, out FamilyInstance intersectingTrimmersElement, StudType topStudType, FrameSide side)
        {
            intersectingTrimmersElement = null;
            return GetPassThroughDistanceTop(doc, out var _, out intersectingTrimmersElement, topStudType, side);
        }

        public bool PassThroughBottomGetFirstIntersectingElement(Document doc, out FamilyInstance intersectingTrimmersElement, FrameSide side)
        {
            intersectingTrimmersElement = null;
            return GetPassThroughDistanceBottom(doc, out var _, out intersectingTrimmersElement, side);
        }

        /// <summary>
        /// Pairs every segment from GetAllSegments with this manager's AttachedToOpeningUid, so all
        /// pairs share one uid. As a side effect, each segment's TMP_TAG2 is set to
        /// GLOBAL_PARAMETERS.TMP_TRIMMER_TAG.
        /// </summary>
        internal List<Tuple<VerticalFrameSegment, string>> GetAllSegmentsWithOpeningUid()
        {
            List<Tuple<VerticalFrameSegment, string>> all = new List<Tuple<VerticalFrameSegment, string>>();
            try
            {
                foreach (VerticalFrameSegment s in this.GetAllSegments())
                {
                    s.TMP_TAG2 = GLOBAL_PARAMETERS.TMP_TRIMMER_TAG;
                    all.Add(new Tuple<VerticalFrameSegment, string>(s, this.AttachedToOpeningUid));
                }
            }
            catch
            {
            }
            // Any exception in the loop is swallowed. The list returned then holds only the
            // segments handled before the failure, or none.
            return all;
        }

        /// <summary>
        /// No trimmers on this side (a side cut-out opening): the side's count becomes 0 here and
        /// in every child trimmer manager, as ClearKingStudsOnSide does for the king studs.
        /// </summary>
        public void ClearStudCount(FrameSide side)
        {
            // Any side other than Left is treated as Right, both here and for the children.
            if (side == FrameSide.Left) CountLeft = 0; else CountRight = 0;
            Children?.ForEach(child => { if (side == FrameSide.Left) child.CountLeft = 0; else child.CountRight = 0; });
        }

        public bool HasTrimmers()
        {
            // True when this manager has trimmers of its own or at least one child does; a null
            // Children counts as having no children.
            bool has = base.HasTrimmers() || (this.Children != null && this.Children.Any(trimmerManager => trimmerManager.HasTrimmers()));
            return has;
        }

        public override List<FamilyInstance> GetAllBeams(Document doc, Predicate<TrimmerStudManager> filter = null)
        {
            List<FamilyInstance> allBeams = new List<FamilyInstance>();
            // Own beams come first, then each child's beams in list order; filter is passed
            // unchanged to every call.
            allBeams.AddRange(base.GetAllBeams(doc, filter));
            this.Children?.ForEach(singleTrimmerManager => allBeams.AddRange(singleTrimmerManager.GetAllBeams(doc, filter)));
            return allBeams;
        }

        public override List<VerticalFrameSegment> GetRightSegments()
        {
            List<VerticalFrameSegment> segments = new List<VerticalFrameSegment>();
            // Follows the same order as the beam getters: this manager's segments first, then the
            // children's.
            segments.AddRange(base.GetRightSegments());
            this.Children?.ForEach(singleTrimmerManager => segments.AddRange(singleTrimmerManager.GetRightSegments()));
            return segments;
        }

        public override List<VerticalFrameSegment> GetLeftSegments()
        {
            List<VerticalFrameSegment> segments = new List<VerticalFrameSegment>();
            segments.AddRange(base.GetLeftSegments());
            this.Children?.ForEach(singleTrimmerManager => segments.AddRange(singleTrimmerManager.GetLeftSegments()));
            return segments;
        }

        /// <summary>
        /// The left and right getters repeat one pattern per side, so a change to the merge order
        /// must be made in all of them to keep the results consistent.
        /// </summary>
        public override List<FamilyInstance> GetLeftBeams(Document doc, Predicate<TrimmerStudManager> filter = null)
        {
            List<FamilyInstance> leftBeams = new List<FamilyInstance>();
            leftBeams.AddRange(base.GetLeftBeams(doc, filter));
            this.Children?.ForEach(singleTrimmerManager => leftBeams.AddRange(singleTrimmerManager.GetLeftBeams(doc, filter)));
            return leftBeams;
        }


        public override List<FamilyInstance> GetRightBeams(Document doc, Predicate<TrimmerStudManager> filter = null)
        {
            List<FamilyInstance> rightBeams = new List<FamilyInstance>();
            rightBeams.AddRange(base.GetRightBeams(doc, filter));
            this.Children?.ForEach(singleTrimmerManager => rightBeams.AddRange(singleTrimmerManager.GetRightBeams(doc, filter)));
            return rightBeams;
        }
    }
}
