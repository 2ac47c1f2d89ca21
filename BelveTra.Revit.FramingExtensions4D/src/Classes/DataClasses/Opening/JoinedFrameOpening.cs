/*
 * Holds the framing of a group of adjacent wall openings that are framed as one: the member
 * openings, shared pools of sill, header and top-support segments, and the stud managers around
 * them. Outer trimmer and king managers serve only the first and last opening in OpeningsInJoin.
 * Each boundary between two openings gets an InBetweenTrimmers entry paired by Uid with a record
 * in InBetweens. Lookup and width methods resolve an opening's header, sill or side width through
 * these managers, and collector methods gather Revit FamilyInstance beams or VerticalFrameSegment
 * lists from them. Most methods swallow exceptions and return null, zero, or whatever was
 * collected before the failure, so a missing manager or pool gives partial or empty results
 * instead of an error.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.JoinedOpening;
using BelveTra.Revit.FramingExtensions4D.Frame;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Trimmer;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// Public read/write properties and the parameterless constructor suit XmlSerializer;
    /// properties without a default, such as the pools and manager lists, stay null until assigned.
    /// </summary>
    public class JoinedFrameOpening
    {
        /// <summary>
        /// When wall is updated via linked model,
        /// then opening too. If true, it will be changed
        /// to false in OpeningManager.RemoveBeamsFromOpening()
        /// </summary>
        [XmlIgnore]
        public bool UpdateOpeningByWallLink { get; set; } = false;

        private string _openingUid = null;
        /// <summary>
        /// Has unique value always
        /// </summary>
        public string OpeningUid 
        { 
            get 
            {
                // Lazy id: the first read after construction, or after the setter stores null,
                // creates a new GUID string, and later reads return that same value until the
                // setter replaces it.
                if (_openingUid == null)
                {
                    _openingUid = Guid.NewGuid().ToString();
                }
                return _openingUid;
            }
            set { _openingUid = value; }
        }

        /// <summary>
        /// Order matters: index 0 is treated as the leftmost opening and the last index as the
        /// rightmost by GetMostLeftOpening, GetMostRightOpening and
        /// GetLeftRightTrimmersOrKingsOfSingleOpening.
        /// </summary>
        public List<FrameOpening> OpeningsInJoin { get; set; }

        /// <summary>
        /// Searched by opening uid in GetSillSegmentByOpening, and its SharedSegments are read for
        /// sill beams; a null pool makes both return nothing.
        /// </summary>
        public SharedSills SillPool { get; set; }

        /// <summary>
        /// Searched by opening uid for header segments, and its SharedSegments' Header parts give
        /// the header beams.
        /// </summary>
        public SharedHeaders HeaderPool { get; set; }

        /// <summary>
        /// Only pool read with a null check, so the join may have no top support at all and
        /// GetTopSupportHeaderBeams still returns an empty list.
        /// </summary>
        public SharedHeadersSimple TopSupportPool { get; set; }

        /// <summary>
        /// Would be only one LEFT manager
        /// on opening that is most left, and
        /// one RIGHT manager on opening that is most right in the joind opening
        /// </summary>
        #region TRIMMERS
        public MainTrimmerStudManager LeftTrimmerManager { get; set; }
        public MainTrimmerStudManager RightTrimmerManager { get; set; }
        #endregion

        /// <summary>
        /// May be null; GetMostLeftKingManagerWhenKingsMightNotExist substitutes a default manager
        /// in that case without storing it here.
        /// </summary>
        public KingStudManagerWithCustomBlock LeftKingManager
        {
            get { return _leftKingManager; }
            set { _leftKingManager = value; }
        }

        public KingStudManagerWithCustomBlock RightKingManager
        {
            get { return _rightKingManager; }
            set { _rightKingManager = value; }
        }

        /// <summary>
        /// Inside of wall exist three different joined layers
        /// each of those layers needs one managers per opening in joins
        /// </summary>
        #region CUSTOM BLOCKS BOTTOM/TOP TRIMMER MANAGERS
        public List<BottomTrimmerStudManagerWithCustomBlock> BottomTrimmerManagers { get; set; }
        /// <summary>
        /// One entry per opening per wall layer, per the region comment; when the list is null, the
        /// top trimmer collectors catch the failure and return empty lists.
        /// </summary>
        public List<TopTrimmerStudManagerWithCustomBlock> TopTrimmerManagers { get; set; }
        #endregion

        #region BOTTOM TOP CRIPPLE MANAGERS

        /// <summary>
        /// Read only by the cripple collectors, which return an empty list when this is null.
        /// </summary>
        public List<CrippleStudManager> BottomCrippleManagers { get; set; }

        public List<CrippleStudManager> TopCrippleManagers { get; set; }
        #endregion

        /// <summary>
        /// Its InBetweens list holds one record per boundary, naming the openings on each side
        /// through InBetween.Left.Item and InBetween.Right.Item and carrying InsertFromRight; a
        /// record's Uid matches the Uid of the InBetweenTrimmers at that boundary.
        /// </summary>
        public JoinedOpeningInBetweens InBetweens { get; set; }

        /// <summary>
        /// If joined opening has > 1 4D openings within
        /// only outer trimmers will be taken to LeftTrimmerManager
        /// and RightTrimmerManager
        /// So this exists for additional trimmers
        /// </summary>
        public List<InBetweenTrimmers> OtherTrimmerManagers { get; set; } = new List<InBetweenTrimmers>();

        /// <summary>
        /// Starts as an empty instance, so callers can read it without a null check unless it is
        /// set to null.
        /// </summary>
        public OpeningExtensionInfo ExtensionInfo { get; set; } = new OpeningExtensionInfo();

        public JoinedFrameOpening()
        {

        }

        /// <summary>
        /// Returns the first opening whose IsEqualOpenings accepts the uid, or null when none
        /// matches; a null OpeningsInJoin throws inside the try and also ends in null.
        /// </summary>
        public FrameOpening FindFrameOpening(string leftInJoinUid)
        {
            try
            {
                return OpeningsInJoin.Find(x => x.IsEqualOpenings(leftInJoinUid));
            }
            catch { }

            return null;
        }

        /// <summary>
        /// No try here, so an empty list throws InvalidOperationException and a null list throws
        /// NullReferenceException.
        /// </summary>
        public FrameOpening GetMostLeftOpening()
        { 
            return OpeningsInJoin.First();
        }

        public FrameOpening GetMostRightOpening() 
        { 
            return OpeningsInJoin.Last(); 
        }

        /// <summary>
        /// TRIMMER + KING WIDTH
        /// Left Trimmer + Left King
        /// OR
        /// Right Trimmer + Right King
        /// </summary>
        /// <param name="side">Side</param>
        /// <returns></returns>
        internal double GetSideWidth(Document doc, FrameSide side, TotalFrame frame)
        {
            try
            {
                // Any side other than Right takes the left branch; each branch adds the outer
                // trimmer's offset to that of a king wrapper built fresh by
                // GetMostRightKingManager or GetMostLeftKingManager, e.g. a trimmer offset of 1.5
                // plus a king offset of 3.0 gives 4.5.
                if (side == FrameSide.Right) return RightTrimmerManager.GetOffsetWidth(side) + GetMostRightKingManager(doc, frame).GetOffsetWidth(side);
                return LeftTrimmerManager.GetOffsetWidth(side) + GetMostLeftKingManager(doc, frame).GetOffsetWidth(side);
            }
            catch { }

            // Reached when a trimmer manager, king manager or frame member is null and the sum
            // throws, so callers cannot tell a failure from a true zero width.
            return 0;
        }

        internal SharedSegmentAndHeader GetHeaderByOpening(string openingUid)
        {
            try
            {
                //HEADER ALWAYS ABOVE OPENING
                var header = GetHeaderSegmentByOpening(openingUid);
                if (header != null) return header;
            }
            catch { }

            return null;
        }

        internal SharedSegmentAndHeader GetHeaderSegmentByOpening(string openingUid)
        {
            try
            {
                //HEADER ALWAYS ABOVE OPENING
                var header = HeaderPool.FindSegmentByOpeningUid(openingUid);
                if (header != null) return header;
            }
            catch { }

            return null;
        }

        internal SharedSegmentAndSill GetSillByOpening(string openingUid)
        {
            try
            {
                //Sill always below opening
                var sill = GetSillSegmentByOpening(openingUid);
                if (sill != null) return sill;
            }
            catch { }

            return null;
        }

        internal SharedSegmentAndSill GetSillSegmentByOpening(string openingUid)
        {
            try
            {
                //Sill always below opening
                var sill = SillPool.FindSegmentByOpeningUid(openingUid);
                if (sill != null) return sill;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Idea is to take header from the biggest opening
        /// in the joined opening and for other openings while generating
        /// header instead of generating frame segment based of the header
        /// take another reference for existing header solid from biggest opening
        /// or for sill take another reference for existing sill solid
        /// 
        /// As it is know that frame header from biggest opening will be
        /// used for the smaller openings too
        /// 
        /// This also helps remove additional transaction (alwys delete non necessary frame from Header pool)
        /// and create new segment based on existing Header or Sill
        /// </summary>
        /// <param name="openingUids"></param>
        /// <returns></returns>
        internal FrameOpening FindBiggestOpening(List<string> openingUids)
        {
            // Each uid is resolved through FindFrameOpening, so an unknown uid adds a null entry
            // and the ordering lambda then throws; an empty uid list makes First throw. Neither is
            // caught here.
            List<FrameOpening> openings = new List<FrameOpening>();

            foreach (var item in openingUids)
            {
                openings.Add(FindFrameOpening(item));
            }

            // OrderByDescending is stable, so widths 900, 1200 and 1200 return the opening of the
            // second uid, the first of the tied widest.
            var getBiggest = openings.OrderByDescending(x => x.OpeningInfo.Width).First();

            return getBiggest;
        }

        internal FrameOpening GetBiggestOpening()
        {
            // Returns null for a null or empty OpeningsInJoin; on a tie the earliest, i.e.
            // leftmost, opening wins because the sort is stable.
            return OpeningsInJoin?.OrderByDescending(x => x.OpeningInfo.Width)?.FirstOrDefault();
        }

        #region DATA

        internal double GetOpeningSideWidth(string openingUid, Document doc, FrameSide frameSide, TotalFrame frame)
        {
            // Stays 0 whenever no trimmer is found for the opening or any lookup below throws.
            double width = 0;

            try
            {
                if (frameSide == FrameSide.Left)
                {
                    // Only the opening that owns the outer left trimmer includes a king width;
                    // inner sides use a single boundary trimmer's offset and add no king.
                    if (LeftTrimmerManager.AttachedToOpeningUid == openingUid)
                    {
                        //Width of the most left side trimmer + width of most left king
                        width = LeftTrimmerManager.GetOffsetWidth(FrameSide.Left);
                        width += GetMostLeftKingManager(doc, frame).GetOffsetWidth(FrameSide.Left);
                    }
                    else
                    {
                        // A manager whose Left trimmer belongs to the opening is tried before one
                        // whose Right trimmer does, and the first hit in list order is used.
                        var middle = OtherTrimmerManagers.Find(x => x.Left.AttachedToOpeningUid == openingUid);

                        if (middle == null)
                            middle = OtherTrimmerManagers.Find(x => x.Right.AttachedToOpeningUid == openingUid);

                        if (middle != null)
                        {
                            // Takes the first boundary record that names the opening on either
                            // side; if none exists, reading InsertFromRight throws and the width
                            // stays 0.
                            var inBetween = InBetweens.InBetweens.Find(
                                x => x.InBetween.Left.Item == openingUid || x.InBetween.Right.Item == openingUid);

                            // For the left side, InsertFromRight picks the boundary's Right
                            // trimmer measured on the right; otherwise its Left trimmer measured
                            // on the left.
                            if (inBetween.InsertFromRight)
                                width = middle.Right.GetOffsetWidth(FrameSide.Right);
                            else
                                width = middle.Left.GetOffsetWidth(FrameSide.Left);
                        }
                    }
                }
                else
                {
                    // Mirrors the left branch: the outer right trimmer plus the rightmost king,
                    // measured on the right side.
                    if (RightTrimmerManager.AttachedToOpeningUid == openingUid)
                    {
                        width = RightTrimmerManager.GetOffsetWidth(FrameSide.Right);
                        width += GetMostRightKingManager(doc, frame).GetOffsetWidth(FrameSide.Right);
                    }
                    else
                    {
                        var middle = OtherTrimmerManagers.Find(x => x.Left.AttachedToOpeningUid == openingUid);

                        if (middle == null)
                            middle = OtherTrimmerManagers.Find(x => x.Right.AttachedToOpeningUid == openingUid);

                        if (middle != null)
                        {
                            var inBetween = InBetweens.InBetweens.Find(
                                x => x.InBetween.Left.Item == openingUid || x.InBetween.Right.Item == openingUid);

                            // The choice is the reverse of the left side: InsertFromRight uses the
                            // boundary's Left trimmer, otherwise its Right trimmer.
                            if (inBetween.InsertFromRight)
                                width = middle.Left.GetOffsetWidth(FrameSide.Left);
                            else
                                width = middle.Right.GetOffsetWidth(FrameSide.Right);
                        }
                    }
                }
            }
            catch { }

            return width;
        }

        internal OpeningInJoinSideTrimmersKings GetLeftRightTrimmersOrKingsOfSingleOpening(
            int indexOfOpeningInJoin,
            Action<InBetweenTrimmers, JoinedFrameOpening> actionForNotMostLeftOrRight,
            Document doc,
            TotalFrame frame)
        {

            // Returned even on failure, so the caller gets whichever sides were filled before an
            // exception and null for the rest.
            var pair = new OpeningInJoinSideTrimmersKings();

            try
            {
                // An index outside OpeningsInJoin throws here and returns an empty pair.
                var openingUid = OpeningsInJoin[indexOfOpeningInJoin].OpeningInfo.OpeningUID;

                if (indexOfOpeningInJoin == 0)
                {
                    // Only the leftmost opening gets a king; the wrapper uses that opening's own
                    // OpeningSettings.CustomKingType, whereas GetMostLeftKingManager uses the
                    // stored king manager's type.
                    pair.LeftKingManager = new CustomJoinKingStudManager(LeftKingManager, OpeningsInJoin[indexOfOpeningInJoin].OpeningSettings.CustomKingType, doc, frame.GetCurrentLayerWidth(), frame.CommonWallFrameInfo.FrameV, frame);

                    pair.LeftMainTrimmerStudsManager = LeftTrimmerManager;
                    // For the outer opening the main trimmer manager fills both the main slot and
                    // the general trimmer slot.
                    pair.LeftTrimmerManager = pair.LeftMainTrimmerStudsManager;
                }
                else
                {
                    //FIND RIGHT TRIMMER MIDDLE LEFT MANAGER FOR SIDE
                    var middleTrimmer = OtherTrimmerManagers.Find(x => x.Right.AttachedToOpeningUid == openingUid);
                    pair.LeftTrimmerManager = middleTrimmer.Right;

                    // For a middle opening the callback runs twice, once per boundary; a join with
                    // one opening is both first and last, so it gets both kings and no callback.
                    actionForNotMostLeftOrRight?.Invoke(middleTrimmer, this);
                }

                if (indexOfOpeningInJoin == OpeningsInJoin.Count - 1)
                {
                    // Only the rightmost opening gets a king, again typed from that opening's
                    // CustomKingType.
                    pair.RightKingManager = new CustomJoinKingStudManager(RightKingManager, OpeningsInJoin[indexOfOpeningInJoin].OpeningSettings.CustomKingType, doc, frame.GetCurrentLayerWidth(), frame.CommonWallFrameInfo.FrameV, frame);

                    pair.RightMainTrimmerStudsManager = RightTrimmerManager;
                    pair.RightTrimmerManager = pair.RightMainTrimmerStudsManager;
                }
                else
                {
                    //FIND RIGHT TRIMMER MIDDLE LEFT MANAGER FOR SIDE
                    var middleTrimmer = OtherTrimmerManagers.Find(x => x.Left.AttachedToOpeningUid == openingUid);
                    pair.RightTrimmerManager = middleTrimmer.Left;

                    actionForNotMostLeftOrRight?.Invoke(middleTrimmer, this);
                }
            }
            catch { }

            return pair;
        }

        public InBetweenVerticalOpeningJoin GetInbetweenByTrimmer(Element trimmer)
        {
            InBetweenVerticalOpeningJoin inbetween = null;

            // Only boundary managers are searched by the element's UniqueId, so a trimmer of the
            // outer left or right managers yields null; there is no try, so a null trimmer, or a
            // match with InBetweens null, throws.
            var trimmerManager = OtherTrimmerManagers
                ?.Find(x => x.HasTrimmer(trimmer.UniqueId));

            if (trimmerManager != null)
            {
                // The boundary record is paired to its trimmer manager by equal Uid, and stays
                // null if no record has it.
                inbetween = InBetweens.InBetweens
                    .Find(x => x.Uid == trimmerManager.Uid);
            }

            return inbetween;
        }

        public CustomJoinKingStudManager GetMostLeftKingManager(Document doc, TotalFrame frame)
        {
            // Each call builds a new wrapper from the stored left king, passing a null king type
            // when no manager is set, with the layer width and FrameV taken from the frame.
            return new CustomJoinKingStudManager(LeftKingManager, LeftKingManager?.CustomKingType, doc, frame.GetCurrentLayerWidth(), frame.CommonWallFrameInfo.FrameV, frame);
        }

        public CustomJoinKingStudManager GetMostRightKingManager(Document doc, TotalFrame frame)
        {
            return new CustomJoinKingStudManager(RightKingManager, RightKingManager?.CustomKingType, doc, frame.GetCurrentLayerWidth(), frame.CommonWallFrameInfo.FrameV, frame);
        }

        public CustomJoinKingStudManager GetMostLeftKingManagerWhenKingsMightNotExist(Document doc, TotalFrame frame, FramingHost frameHost)
        {
            // Settings come from GetKingSettings for the left side, so the wrapper can be built
            // even when no king manager is stored.
            var kingSettings = this.GetKingSettings(FrameSide.Left, frame, frameHost);

            // The substitute manager is local to this call; LeftKingManager stays null.
            var manager = LeftKingManager ?? new KingStudManagerWithCustomBlock(1, kingSettings);

            return new CustomJoinKingStudManager(manager, kingSettings, doc, frame.GetCurrentLayerWidth(), frame.CommonWallFrameInfo.FrameV, frame);
        }

        public CustomJoinKingStudManager GetMostRightKingManagerWhenKingsMightNotExist(Document doc, TotalFrame frame, FramingHost frameHost)
        {
            var kingSettings = this.GetKingSettings(FrameSide.Right, frame, frameHost);

            // Same fallback for the right side: a temporary manager built from the right-side king
            // settings, never stored in RightKingManager.
            var manager = RightKingManager ?? new KingStudManagerWithCustomBlock(1, kingSettings);

            return new CustomJoinKingStudManager(manager, kingSettings, doc, frame.GetCurrentLayerWidth(), frame.CommonWallFrameInfo.FrameV, frame);
        }

        public bool HasKingBeams()
        {
            // True when either king manager's custom type reports a count on either side; null
            // managers or types count as false through the null-conditional chain compared with
            // true.
            return LeftKingManager?.CustomKingType?.HasCount(FrameSide.Left) == true ||
                        LeftKingManager?.CustomKingType?.HasCount(FrameSide.Right) == true ||
                        RightKingManager?.CustomKingType?.HasCount(FrameSide.Left) == true ||
                        RightKingManager?.CustomKingType?.HasCount(FrameSide.Right) == true;
        }

        internal List<FamilyInstance> GetAllBeams(Document doc, bool onlyVertical = false, bool excludeKingsTrimmers = false)
        {
            var family = new List<FamilyInstance>();

            try
            {
                // Excluding kings and trimmers drops the outer and boundary trimmers but keeps the
                // bottom and top trimmer beams added next.
                if (excludeKingsTrimmers == false)
                {
                    family.AddRange(GetKingBeams(doc));
                    family.AddRange(GetTrimerBeams(doc));
                }

                // Each sub-getter catches its own errors, so a null list in one group does not
                // stop the later groups from being added.
                family.AddRange(GetBottomTrimerBeams(doc));
                family.AddRange(GetBottomCrippleBeams(doc));
                family.AddRange(GetTopTrimerBeams(doc));
                family.AddRange(GetTopCrippleBeams(doc));

                // Vertical-only results skip headers, top-support headers and sills; no step
                // removes duplicates across groups.
                if (onlyVertical == false)
                {
                    family.AddRange(GetHeaderBeams(doc));
                    family.AddRange(GetTopSupportHeaderBeams(doc));

                    family.AddRange(GetSillBeams(doc));
                }
            }
            catch { }

            return family;
        }

        internal List<FamilyInstance> GetHeaderBeams(Document doc, bool getHeaderBraceBeams = true)
        {
            List<FamilyInstance> allBeams = new List<FamilyInstance>();

            try
            {
                // A segment with a null Header throws inside ForEach, keeping the beams of earlier
                // segments and losing the rest.
                HeaderPool.SharedSegments
                    .ForEach(x => allBeams.AddRange(x.Header.GetAllBeams(doc, getHeaderBraceBeams)));
            }
            catch { }

            return allBeams;
        }

        internal List<FamilyInstance> GetTopSupportHeaderBeams(Document doc, bool getHeaderBraceBeams = true)
        {
            List<FamilyInstance> allBeams = new List<FamilyInstance>();

            try
            {
                TopSupportPool?.SharedSegments
                    .ForEach(x => 
                    {
                        // Unlike headers and sills, null segments and null headers are skipped, so
                        // one missing entry does not cut the list short.
                        if(x != null && x.Header != null)
                            allBeams.AddRange(x.Header.GetAllBeams(doc, getHeaderBraceBeams)); 
                    });
            }
            catch { }

            return allBeams;
        }

        internal List<FamilyInstance> GetSillBeams(Document doc, bool getHeaderBraceBeams = true)
        {
            List<FamilyInstance> allBeams = new List<FamilyInstance>();

            try
            {
                // The brace flag is passed straight to each segment's Sill.GetAllBeams.
                SillPool.SharedSegments
                    .ForEach(x => allBeams.AddRange(x.Sill.GetAllBeams(doc, getHeaderBraceBeams)));
            }
            catch { }

            return allBeams;
        }

        internal IEnumerable<FamilyInstance> GetTrimerBeams(Document doc)
        {
            List<FamilyInstance> allBeams = new List<FamilyInstance>();

            try
            {
                // The outer left trimmer goes first; a null LeftTrimmerManager returns nothing,
                // and a null right one returns only the left beams.
                allBeams.AddRange(LeftTrimmerManager.GetAllBeams(doc));
                allBeams.AddRange(RightTrimmerManager.GetAllBeams(doc));

                // Boundary beams come from each InBetweenTrimmers as a whole, after both outer
                // trimmers.
                OtherTrimmerManagers
                    .ForEach(x => allBeams.AddRange(x.GetAllBeams(doc)));
            }
            catch { }

            return allBeams;
        }

        internal IEnumerable<FamilyInstance> GetBottomCrippleBeams(Document doc)
        {
            List<FamilyInstance> allBeams = new List<FamilyInstance>();

            try
            {
                BottomCrippleManagers
                    .ForEach(x => allBeams.AddRange(x.GetAllBeams(doc)));
            }
            catch { }

            return allBeams;
        }

        internal IEnumerable<FamilyInstance> GetBottomTrimerBeams(Document doc)
        {
            List<FamilyInstance> allBeams = new List<FamilyInstance>();

            try
            {
                BottomTrimmerManagers
                    .ForEach(x => allBeams.AddRange(x.GetAllBeams(doc)));
            }
            catch { }

            return allBeams;
        }

        internal IEnumerable<FamilyInstance> GetKingBeams(Document doc)
        {
            List<FamilyInstance> beams = new List<FamilyInstance>();

            try
            {
                // A null LeftKingManager throws before the right king is read, so the result is
                // empty even when the right king exists.
                beams.AddRange(LeftKingManager.GetAllBeams(doc));
                beams.AddRange(RightKingManager.GetAllBeams(doc));
            }
            catch { }

            return beams;
        }

        internal IEnumerable<FamilyInstance> GetTopCrippleBeams(Document doc)
        {
            List<FamilyInstance> allBeams = new List<FamilyInstance>();

            try
            {
                TopCrippleManagers
                    .ForEach(x => allBeams.AddRange(x.GetAllBeams(doc)));
            }
            catch { }

            return allBeams;
        }

        internal IEnumerable<FamilyInstance> GetTopTrimerBeams(Document doc)
        {
            List<FamilyInstance> allBeams = new List<FamilyInstance>();

            try
            {
                TopTrimmerManagers
                    .ForEach(x => allBeams.AddRange(x.GetAllBeams(doc)));
            }
            catch { }

            return allBeams;
        }

        #endregion

        #region SEGMENTS

        internal IEnumerable<VerticalFrameSegment> GetAllKingStudSegments()
        {
            List<VerticalFrameSegment> segments = new List<VerticalFrameSegment>();

            try
            {
                // Same order rule as GetKingBeams: a missing left king leaves the list empty.
                segments.AddRange(LeftKingManager.GetAllSegments());
                segments.AddRange(RightKingManager.GetAllSegments());
            }
            catch { }

            return segments;
        }

        internal List<VerticalFrameSegment> GetAllTrimmerStudSegments(bool includeMostLeftRightTrimmerManagers = true)
        {
            List<VerticalFrameSegment> segments = new List<VerticalFrameSegment>();

            try
            {
                if (includeMostLeftRightTrimmerManagers)
                {
                    // The outer managers can be left out so callers get only boundary segments.
                    segments.AddRange(LeftTrimmerManager.GetAllSegments());
                    segments.AddRange(RightTrimmerManager.GetAllSegments());
                }

                OtherTrimmerManagers
                    .ForEach(x =>
                    {
                        // All four parts of each boundary are read; a null part throws and ends
                        // collection with the segments gathered so far.
                        segments.AddRange(x.Left.GetAllSegments());
                        segments.AddRange(x.Middle.GetAllSegments());
                        segments.AddRange(x.Right.GetAllSegments());
                        segments.AddRange(x.RotatedCenter.GetAllSegments());
                    });
            }
            catch { }

            return segments;
        }

        internal List<SingleTrimmerStudManager> GetAllTrimmerManagers(bool includeMostLeftRightTrimmerManagers = true)
        {
            List<SingleTrimmerStudManager> segments = new List<SingleTrimmerStudManager>();

            try
            {
                if (includeMostLeftRightTrimmerManagers)
                {
                    // Outer managers are typed MainTrimmerStudManager but stored here as
                    // SingleTrimmerStudManager, alongside the boundary parts.
                    segments.Add(LeftTrimmerManager);
                    segments.Add(RightTrimmerManager);
                }

                OtherTrimmerManagers
                    .ForEach(x =>
                    {
                        segments.Add(x.Left);
                        segments.Add(x.Middle);
                        segments.Add(x.Right);
                        segments.Add(x.RotatedCenter);
                    });

                // Nulls are dropped only when no exception occurred before this line; if
                // OtherTrimmerManagers is null, the outer managers are returned as added, null
                // ones included.
                segments.RemoveAll(x => x == null);
            }
            catch { }

            return segments;
        }

        internal List<VerticalFrameSegment> GetAllBottomTrimmerSegments()
        {
            List<VerticalFrameSegment> segments = new List<VerticalFrameSegment>();

            try
            {
                BottomTrimmerManagers
                    .ForEach(x => segments.AddRange(x.GetAllSegments()));
            }
            catch { }

            return segments;
        }

        internal List<VerticalFrameSegment> GetAllBottomTrimmerLeftSegments()
        {
            List<VerticalFrameSegment> segments = new List<VerticalFrameSegment>();

            try
            {
                // Each manager's GetLeftSegments is gathered, one manager per opening and layer,
                // into a flat list.
                BottomTrimmerManagers
                    .ForEach(x => segments.AddRange(x.GetLeftSegments()));
            }
            catch { }

            return segments;
        }

        internal List<VerticalFrameSegment> GetAllBottomTrimmerRightSegments()
        {
            List<VerticalFrameSegment> segments = new List<VerticalFrameSegment>();

            try
            {
                // Right-side counterpart of the bottom trimmer left segments.
                BottomTrimmerManagers
                    .ForEach(x => segments.AddRange(x.GetRightSegments()));
            }
            catch { }

            return segments;
        }

        internal List<VerticalFrameSegment> GetAllTopTrimmerSegments()
        {
            List<VerticalFrameSegment> segments = new List<VerticalFrameSegment>();

            try
            {
                TopTrimmerManagers
                    .ForEach(x => segments.AddRange(x.GetAllSegments()));
            }
            catch { }

            return segments;
        }

        internal List<VerticalFrameSegment> GetAllTopTrimmerLeftSegments()
        {
            List<VerticalFrameSegment> segments = new List<VerticalFrameSegment>();

            try
            {
                // Left segments from the top trimmer managers, flattened in list order.
                TopTrimmerManagers
                    .ForEach(x => segments.AddRange(x.GetLeftSegments()));
            }
            catch { }

            return segments;
        }

        internal List<VerticalFrameSegment> GetAllTopTrimmerRightSegments()
        {
            List<VerticalFrameSegment> segments = new List<VerticalFrameSegment>();

            try
            {
                // Right segments from the top trimmer managers, flattened in list order.
                TopTrimmerManagers
                    .ForEach(x => segments.AddRange(x.GetRightSegments()));
            }
            catch { }

            return segments;
        }

        internal List<VerticalFrameSegment> GetAllBottomCrippleSegments()
        {
            List<VerticalFrameSegment> segments = new List<VerticalFrameSegment>();

            try
            {
                BottomCrippleManagers
                    .ForEach(x => segments.AddRange(x.GetAllSegments()));
            }
            catch { }

            return segments;
        }

        internal List<VerticalFrameSegment> GetAllTopCrippleSegments()
        {
            List<VerticalFrameSegment> segments = new List<VerticalFrameSegment>();

            try
            {
                TopCrippleManagers
                    .ForEach(x => segments.AddRange(x.GetAllSegments()));
            }
            catch { }

            return segments;
        }

        internal IEnumerable<Tuple<VerticalFrameSegment, string>> GetAllTrimmerSegmentsWithOpeningUid(bool takeJoinedMiddleTrimmer = true)
        {
            var segs = new List<Tuple<VerticalFrameSegment, string>>();

            try
            {
                // Each tuple pairs a segment with an opening uid; the outer trimmers are included
                // whichever way the flag is set.
                segs.AddRange(LeftTrimmerManager.GetAllSegmentsWithOpeningUid());
                segs.AddRange(RightTrimmerManager.GetAllSegmentsWithOpeningUid());

                if (takeJoinedMiddleTrimmer)
                {
                    OtherTrimmerManagers
                    .ForEach(x =>
                    {
                        segs.AddRange(x.Left.GetAllSegmentsWithOpeningUid());
                        segs.AddRange(x.Middle.GetAllSegmentsWithOpeningUid());
                        segs.AddRange(x.Right.GetAllSegmentsWithOpeningUid());
                        segs.AddRange(x.RotatedCenter.GetAllSegmentsWithOpeningUid());
                    });
                }
                else
                {
                    // Without the joined middle trimmer, only each boundary's Left and Right parts
                    // are taken, leaving out Middle and RotatedCenter.
                    OtherTrimmerManagers
                    .ForEach(x =>
                    {
                        segs.AddRange(x.Left.GetAllSegmentsWithOpeningUid());
                        segs.AddRange(x.Right.GetAllSegmentsWithOpeningUid());
                    });
                }
            }
            catch { }

            return segs;
        }

        internal IEnumerable<Tuple<VerticalFrameSegment, string>> GetAllKingSegmentsWithOpeningUid()
        {
            List<Tuple<VerticalFrameSegment, string>> segments = new List<Tuple<VerticalFrameSegment, string>>();

            try
            {
                // A null LeftKingManager throws before the right king is reached, giving an empty
                // list.
                segments.AddRange(LeftKingManager.GetAllSegmentsWithOpeningUid());
                segments.AddRange(RightKingManager.GetAllSegmentsWithOpeningUid());
            }
            catch { }

            return segments;
        }

        #endregion

        #region STUD MANAGERS

        internal List<FamilyInstance> GetTrimmerAndKingBeamsFromInsideOfOpeningToOutside(Document doc, FrameSide side, bool onlyKings = false)
        {
            var beams = new List<FamilyInstance>();

            try
            {
                // Beams are added trimmer first, then king, which gives the inside-to-outside
                // order in the name; null managers are skipped instead of throwing.
                if (side == FrameSide.Left)
                {
                    if (LeftTrimmerManager != null)
                        beams.AddRange(LeftTrimmerManager.GetAllBeams(doc));

                    if (LeftKingManager != null)
                        beams.AddRange(LeftKingManager.GetLeftBeams(doc));
                }
                else
                {
                    if (RightTrimmerManager != null)
                        beams.AddRange(RightTrimmerManager.GetAllBeams(doc));

                    if (RightKingManager != null)
                        beams.AddRange(RightKingManager.GetLeftBeams(doc));
                }
            }
            catch { }

            return beams;

        }

        #endregion

        /// <summary>
        /// Backing fields for LeftKingManager and RightKingManager; the property accessors add no
        /// logic.
        /// </summary>
        private KingStudManagerWithCustomBlock _leftKingManager;
        private KingStudManagerWithCustomBlock _rightKingManager;
    }
}
