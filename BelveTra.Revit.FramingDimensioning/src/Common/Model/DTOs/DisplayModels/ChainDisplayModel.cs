/*
 * A ChainElement whose constructor takes the next ChainDisplayModel and passes it to the base.
 */
using BelveTra.Revit.FramingDimensioning.Common.Structures;

namespace BelveTra.Revit.FramingDimensioning.Common.Model.DTOs.DisplayModels
{
    public class ChainDisplayModel : ChainElement
    {
        public ChainDisplayModel(ChainDisplayModel next)
            : base(next)
        {
        }
    }
}
