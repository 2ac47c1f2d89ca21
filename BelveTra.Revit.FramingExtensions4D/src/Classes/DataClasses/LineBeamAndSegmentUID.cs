/*
 * Remembers which framing beam and segment a picked line refers to by Revit unique ids, which XML
 * serialization keeps, while the live Line, FamilyInstance, picked point, stud type and Tag are
 * marked XmlIgnore. After loading, GetSegmentBeamAndRefreshInfo rebuilds the live fields, first
 * from the beam id, then from the segment id within a TotalFrame. The vertical and horizontal
 * segment getters search the frame by those same ids.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using Autodesk.Revit.DB;
using System.Linq;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    public class LineBeamAndSegmentUID
    {
        Line _segmentLine = null;
        string _segmentUid = null;
        FamilyInstance _segmentBeam = null;

        string _segmentBeamUid = null;

        [XmlIgnore]
        public XYZ PickedSegmentPoint;

        [XmlIgnore]
        public Line SegmentLine
        {
            get { return _segmentLine; }
            set { _segmentLine = value; }
        }
        [XmlIgnore]
        public FamilyInstance SegmentBeam
        {
            get { return _segmentBeam; }
            set { _segmentBeam = value; }
        }

        /// <summary>
        /// Stays INVALID when the constructor is not given a stud type.
        /// </summary>
        [XmlIgnore]
        public StudType TypeOfStud = StudType.INVALID;
        public string SegmentUID
        {
            get { return _segmentUid; }
            set { _segmentUid = value; }
        }

        public string SegmentBeamUID
        {
            get { return _segmentBeamUid; }
            set { _segmentBeamUid = value; }
        }

        public string BeamIndexInSegment { get; set; }

        [XmlIgnore]
        public string Tag { get; set; }

        public LineBeamAndSegmentUID(Line segmentLine, string segmentUid, FamilyInstance segmentBeam, StudType typeOStud = StudType.INVALID)
        {
            TypeOfStud = typeOStud;
            this._segmentLine = segmentLine;
            this._segmentUid = segmentUid;
            this._segmentBeam = segmentBeam;
            // Any exception from reading UniqueId is swallowed and leaves SegmentBeamUID null, as
            // does a null beam.
            try
            {
                SegmentBeamUID = segmentBeam?.UniqueId;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Parameterless constructor required by XmlSerializer; it leaves every field at its
        /// default.
        /// </summary>
        public LineBeamAndSegmentUID()
        {
        }
        /// <summary>
        /// Resolves through the manager's frame; with no manager the frame is null and only the
        /// beam-id lookup can succeed.
        /// </summary>
        public Element GetSegmentBeamAndRefreshInfo(
            Document doc,
            WallFramingManager frameManager = null)
        {
            return GetSegmentBeamAndRefreshInfo(doc, frameManager?.Frame);
        }

        public Element GetSegmentBeamAndRefreshInfo(
            Document doc,
            TotalFrame frame,
            bool useVirtualSegmentLine = false)
        {
            // The beam id is tried first; when it resolves to a FamilyInstance, its location line
            // is copied, the ids refreshed and the segment path skipped, which is also skipped for
            // a blank or "-1-" segment id or when no frame is given.
            FamilyInstance beam = CollectorUtils.GetElement(doc, SegmentBeamUID) as
                FamilyInstance;
            if (beam != null)
            {
                SegmentLine = LocationUtils.GetLocationCurveLineAsCopy(beam);
                SegmentBeam = beam;
                SegmentBeamUID = beam.UniqueId;
            }
            else if (!string.IsNullOrWhiteSpace(SegmentUID) && SegmentUID != "-1-" && frame != null)
            {
                VerticalFrameSegment verticalFrameSegment = SearchInFrameUtils.FindVerticalSegmentBySegmentUid(frame, doc, SegmentUID, true, true, BeamIndexInSegment, null);
                if (verticalFrameSegment == null)
                {
                    // If the segment id finds nothing, any segment holding the stored beam id is
                    // tried instead.
                    verticalFrameSegment = frame.FindAnySegmentByBeamUid(SegmentBeamUID, out var _);
                }

                if (verticalFrameSegment != null)
                {
                    // Prefers the segment's first framing beam and takes any of its beams
                    // otherwise.
                    beam = verticalFrameSegment.GetFirstFramingBeam(doc);
                    if (beam == null)
                    {
                        beam = verticalFrameSegment.GetAllBeams(doc).FirstOrDefault();
                    }

                    if (beam != null)
                    {
                        SegmentLine = LocationUtils.GetLocationCurveLineAsCopy(beam);
                        SegmentBeam = beam;
                        SegmentBeamUID = beam.UniqueId;
                    }
                    else if (useVirtualSegmentLine)
                    {
                        // With no beam at all, the profile curve's line stands in only when the
                        // caller asks for it; SegmentBeam and its id are then left as they were.
                        SegmentLine = verticalFrameSegment.ProfileCurve.GetLine();
                    }
                }
            }

            // Returns null whenever no beam was found, even when a virtual line was set, so a null
            // result does not mean SegmentLine is unchanged.
            return beam;
        }

        public VerticalFrameSegment GetVerticalSegment(TotalFrame frame, Document doc)
        {
            // Runs the same search as the refresh path but returns the segment without touching
            // any cached field.
            return SearchInFrameUtils.FindVerticalSegmentBySegmentUid(frame, doc, SegmentUID, true, true, BeamIndexInSegment, null);
        }
        public Profile.ProfileSegment GetHorizontalSegment(TotalFrame frame, Document doc)
        {
            // Looks up a plate segment by the beam id, not SegmentUID, and does not use doc.
            return frame.SearchAnyPlateSegment(SegmentBeamUID);
        }
    }
}
