using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical
{
    /// <summary>
    /// The additional studs made together as one group, with the first of them (the one the
    /// others were laid out from).
    /// </summary>
    public class AdditionlStudGroup
    {
        public AdditionalVerticalCreateData FirstSegment { get; set; }
        public List<AdditionalVerticalCreateData> Segments { get; set; } = new List<AdditionalVerticalCreateData>();

        public AdditionlStudGroup()
        {
        }

        public AdditionlStudGroup(AdditionalVerticalCreateData firstSegment, IEnumerable<AdditionalVerticalCreateData> segments)
        {
            FirstSegment = firstSegment;
            Segments = segments?.ToList() ?? new List<AdditionalVerticalCreateData>();
        }
    }
}
