using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.CalculateValue
{
    /// <summary>
    /// The parameter list picker with a caption of its own.
    /// </summary>
    public class SelectParameterListForm2 : SelectParameterListForm
    {
        public SelectParameterListForm2(List<string> items, string caption) : base(items)
        {
            Text = caption;
        }
    }
}
