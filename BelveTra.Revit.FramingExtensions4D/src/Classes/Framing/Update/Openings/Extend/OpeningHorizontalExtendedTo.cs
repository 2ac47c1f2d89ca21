/*
 * Holds the result of extending an opening horizontally: the opening, its new start and end, each
 * paired with an element, and the related line beam with its segment identifier.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.ElementUtils.StorageClasses;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Extend
{
    public class OpeningHorizontalExtendedTo  
    {
        public FrameOpening FOpening { get; set; }
        public PointAndElement NewStart { get; set; }
        public PointAndElement NewEnd { get; set; }

        public LineBeamAndSegmentUID Element { get; set; }


        public OpeningHorizontalExtendedTo()
        {
        }


        /// <summary>
        /// Each argument is stored as given, with no checks.
        /// </summary>
        public OpeningHorizontalExtendedTo(FrameOpening fOpening, PointAndElement newStart, PointAndElement newEnd, LineBeamAndSegmentUID element)
        {
            this.FOpening = fOpening;
            this.NewEnd = newEnd;
            this.NewStart = newStart;
            this.Element = element;
        }

    }
}
