/*
 * Holds up to four trimmer stud managers (Left, Middle, Right, RotatedCenter) under a string
 * identifier and queries them as one group. GetAllBeams collects the beams each manager reports
 * for a Revit document. HasTrimmer gathers the vertical segments of every manager and asks their
 * framing-beam managers whether a given uid is present. Both methods leave out unset managers and
 * swallow exceptions, so a partly filled or failing group still gives a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Trimmer;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    public class InBetweenTrimmers
    {
        private string _uid;
        /// <summary>
        /// The first read creates a GUID string and keeps it, so later reads return the same value.
        /// Setting null makes the next read create a new one.
        /// </summary>
        public string Uid
        {
            get
            {
                if (_uid == null)
                {
                    _uid = System.Guid.NewGuid().ToString();
                }
                return _uid;
            }
            set
            {
                _uid = value;
            }
        }
        public SingleTrimmerStudManager Left { get; set; }
        public SingleTrimmerStudManager Middle { get; set; }
        public SingleTrimmerStudManager Right { get; set; }
        public SingleTrimmerStudManager RotatedCenter { get; set; }
        public InBetweenTrimmers()
        {
        }

        /// <summary>
        /// Beams are appended in the order Left, Middle, Right, RotatedCenter, and null is passed
        /// as the manager's second argument.
        /// </summary>
        public List<FamilyInstance> GetAllBeams(Document doc)
        {
            List<FamilyInstance> result = new List<FamilyInstance>();
            // Null managers are skipped. A manager that throws is skipped too, so the list holds
            // the beams of the other managers.
            foreach (SingleTrimmerStudManager mngr in new[] { Left, Middle, Right, RotatedCenter })
            {
                if (mngr == null)
                {
                    continue;
                }
                try
                {
                    result.AddRange(mngr.GetAllBeams(doc, null));
                }
                catch
                {
                }
            }
            return result;
        }

        public bool HasTrimmer(string trimmerUid)
        {
            // Null managers are skipped; any other failure is reported as false, meaning not present.
            try
            {
                List<VerticalFrameSegment> allSegments = new List<VerticalFrameSegment>();
                if (Left != null) allSegments.AddRange(Left.GetAllSegments());
                if (Middle != null) allSegments.AddRange(Middle.GetAllSegments());
                if (Right != null) allSegments.AddRange(Right.GetAllSegments());
                if (RotatedCenter != null) allSegments.AddRange(RotatedCenter.GetAllSegments());

                // Segments without framing beams are filtered out first, so
                // ProfileCurve.FramingBeamsMngr is only read where HasFramingBeams accepted the
                // segment. The result is true as soon as any remaining segment reports the uid.
                bool present = allSegments
                    .Where(x => VerticalFrameSegment.HasFramingBeams(x))
                    .FirstOrDefault(x => x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(trimmerUid)) != null;
                return present;
            }
            catch
            {
            }
            return false;
        }
    }
}
