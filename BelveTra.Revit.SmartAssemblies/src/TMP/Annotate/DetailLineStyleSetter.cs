using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.SmartAssemblies.TMP.Annotate
{
    /// <summary>
    /// Gives the detail lines drawn for dimension notes a line style of the document, by name;
    /// a line whose style is not in the document keeps its own.
    /// </summary>
    public class DetailLineStyleSetter
    {
        private readonly string _lineStyleName;

        public DetailLineStyleSetter(string lineStyleName)
        {
            _lineStyleName = lineStyleName;
        }

        public void SetLineStyle(CurveElement line)
        {
            var style = line.GetLineStyleIds().Select(line.Document.GetElement).FirstOrDefault(x => x?.Name == _lineStyleName);
            if (style != null)
            {
                line.LineStyle = style;
            }
        }
    }
}
