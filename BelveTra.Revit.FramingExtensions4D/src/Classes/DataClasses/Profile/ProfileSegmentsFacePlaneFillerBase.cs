/*
 * Gives profile segments a face plane through the start of their curve and leaves the normal to
 * subclasses through GetNormal. Fill<T> walks a segment list, and for each segment with a curve it
 * builds an EndLengthen of type AutoCalculatedFromProfile, then marks FM_END for top segments or
 * FM_START for bottom segments.
 */
using System.Collections.Generic;

using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Utilities;

using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.Analyzers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    public class ProfileSegmentsFacePlaneFillerBase
    {
        protected TotalFrame _frame;

        protected ProfileSegmentsFacePlaneFillerBase(TotalFrame frame)
        {
            _frame = frame;
        }

        /// <summary>
        /// A null list is skipped; segments are handled in list order, and an exception stops the
        /// ones after it.
        /// </summary>
        protected void Fill<T>(List<T> segments) where T : ProfileSegment
        {
            segments?.ForEach(Fill);
        }

        private void Fill(ProfileSegment segment)
        {
            if (segment?.ProfileCurve != null)
            {
                XYZ normal = GetNormal(segment);
                XYZ position = segment.ProfileCurve.GetStartPoint();

                // The new EndLengthen replaces any face plane the segment already had.
                segment.CurveFacePlane = new EndLengthen(normal, position, EndLengthenType.AutoCalculatedFromProfile);

                if (segment is TopProfileSegment)
                {
                    segment.CurveFacePlane.SetSetting(GLOBAL_PARAMETERS.FM_END, true);
                }
                else if (segment is BottomProfileSegment)
                {
                    segment.CurveFacePlane.SetSetting(GLOBAL_PARAMETERS.FM_START, true);
                }
            }
        }

        /// <summary>
        /// Returns null here; only overrides supply a usable normal.
        /// </summary>
        public virtual XYZ GetNormal(ProfileSegment segment)
        {
            return null;
        }
    }
}
