using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical
{
    /// <summary>
    /// The support studs made together as one group, with the first of them (the one the others
    /// were laid out from).
    /// </summary>
    public class SupportStudGroup
    {
        public AdditionalVerticalAdditionalStudCreateData FirstSegment { get; set; }
        public List<AdditionalVerticalAdditionalStudCreateData> Segments { get; set; } = new List<AdditionalVerticalAdditionalStudCreateData>();

        public SupportStudGroup()
        {
        }

        public SupportStudGroup(AdditionalVerticalAdditionalStudCreateData firstSegment, IEnumerable<AdditionalVerticalAdditionalStudCreateData> segments)
        {
            FirstSegment = firstSegment;
            Segments = segments?.ToList() ?? new List<AdditionalVerticalAdditionalStudCreateData>();
        }
    }
}
