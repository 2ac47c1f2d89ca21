/*
 * Pairs a display name with a CommonMeasureDetailsWrapper so a list can show the name while
 * keeping the wrapped details; both values are fixed at construction because the setters are
 * private.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ModelWrappers;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Models
{
    public class CommonMeasureDetailsDisplay
    {
        public CommonMeasureDetailsDisplay(string name, CommonMeasureDetailsWrapper commonMeasureDetails)
        {
            Name = name;
            CommonMeasureDetails = commonMeasureDetails;
        }

        public string Name { get; private set; }

        public CommonMeasureDetailsWrapper CommonMeasureDetails { get; private set; }
    }
}
