using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.UniformatClasificationReader.Controls
{
    /// <summary>
    /// The search box over a browser's tree; the element browser keeps a place for one.
    /// </summary>
    public class TreeSearchText : UserControl
    {
    }
}
