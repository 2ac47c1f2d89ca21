/*
 * Stores one split-stud record as serialized key-value settings: the UID of the original unsplit
 * segment, the beam index within it, and a flag saying the offset must be recalculated.
 * GetSegmentToSplit uses the stored UID and index to find the original vertical segment in a
 * frame. If none is found, it falls back to a vertical free nogging with that UID and wraps the
 * nogging's first beam in a new segment. Getters return defaults when a key is missing: an empty
 * UID, index "0" and a false flag.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Split.StudSplit
{
    using BelveTra.Geometry;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
    using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
    using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
    using BelveTra.Revit.FramingExtensions4D.Frame;
    using Autodesk.Revit.DB;
    using System.Linq;

    public class StudSplitInstance : AdditionalSerializableSettingsBase
    {
        public StudSplitInstance()
        {
        }

        public StudSplitSettings SplitSettings { get; set; }

        public VerticalFrameSegment GetSegmentToSplit(TotalFrame frame, Document doc)
        {
            try
            {
                var origSegmentUid = GetOriginalSegmentUid();

                var vSegment = SearchInFrameUtils.FindVerticalSegmentBySegmentUid(frame, doc, origSegmentUid,
                    true, true, GetOriginalBeamNumberInOriginalSegment());

                // Fallback when no vertical segment matches: the UID is looked up among the
                // frame's vertical free noggings.
                if (vSegment == null)
                {
                    var hSegment = frame.VerticalFreeNoggingManager.Noggings2.Find(x => x.UID == origSegmentUid);
                    if (hSegment != null)
                    {
                        var b = hSegment.GetAllBeams(doc).FirstOrDefault();
                        if (b != null)
                        {
                            // Builds a segment from the nogging's first beam with index 0 on the
                            // Left side. TMP_TAG3 keeps the original UID, and the beam manager
                            // holds only that one beam.
                            var newSegment = new VerticalFrameSegment(b.GetLocationCurveCurve(), 0, FrameSide.Left);
                            newSegment.TMP_TAG2 = "0";
                            newSegment.TMP_TAG3 = origSegmentUid;
                            newSegment.ProfileCurve.FramingBeamsMngr = new FramingBeamsManager(new FramingBeam(b, ""));
                            return newSegment;
                        }
                    }
                }
                return vSegment;
            }
            catch
            {
            }
            // Reached only after an exception, which is reported the same way as not found.
            return null;
        }

        public string GetOriginalSegmentUid()
        {
            if (GetSerializedSetting<string>("OriginalUnsplitedSegmentUid", out string origSegmentUid))
                return origSegmentUid;
            else return string.Empty; 
        }

        public void SetOriginalSegmentUid(string originalUnsplitedSegmentUid)
        {
            SetSerializedSetting("OriginalUnsplitedSegmentUid", originalUnsplitedSegmentUid);
        }

        public string GetOriginalBeamNumberInOriginalSegment()
        {
            // The "0" default means a record with no stored index compares equal to index "0" in
            // the repository.
            if (GetSerializedSetting<string>("OriginalBeamNumberInOriginalSegment", out string origNoggingNumberInOriginalFromStud))
                return origNoggingNumberInOriginalFromStud;
            else return "0";
        }

        public void SetOriginalBeamNumberInOriginalSegment(string originalBeamNumberInOriginalSegment)
        {
            // A blank index is ignored, leaving any earlier stored index or the "0" default in
            // place.
            if (!string.IsNullOrWhiteSpace(originalBeamNumberInOriginalSegment))
            {
                SetSerializedSetting("OriginalBeamNumberInOriginalSegment", originalBeamNumberInOriginalSegment);
            }
        }

        /// <summary>
        /// Stores true under the key; the remove method below deletes the key, so the getter then
        /// falls back to false.
        /// </summary>
        public void SetNeedsToRecalculateOffsetWhenCreating()
        {
            SetSerializedSetting("NeedsToRecalculateOffsetFromOriginalSegment", true);
        }

        public void RemoveNeedsToRecalculateOffsetWhenCreating()
        {
            RemoveSerializedSetting("NeedsToRecalculateOffsetFromOriginalSegment");
        }

        public bool NeedsToRecalculateOffsetWhenCreating()
        {
            if (GetSerializedSetting<bool>("NeedsToRecalculateOffsetFromOriginalSegment", out bool needsToRecalculateOffsetWhenCreating))
            {
                return needsToRecalculateOffsetWhenCreating;
            }
            return false;
        }
    }
}
