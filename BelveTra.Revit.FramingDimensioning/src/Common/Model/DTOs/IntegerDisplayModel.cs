/*
 * DisplayModel with an integer value; the three-argument constructor passes id, name and value to
 * the base.
 */
using BelveTra.Common.Model;

namespace BelveTra.Revit.FramingDimensioning.Common.Model.DTOs
{
    public class IntegerDisplayModel : DisplayModel<int>
    {
        public IntegerDisplayModel()
        {
        }

        public IntegerDisplayModel(string id, string name, int value)
            : base(id, name, value)
        {
        }
    }
}
