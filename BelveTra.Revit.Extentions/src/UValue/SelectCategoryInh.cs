using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Common.Forms;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.UValue
{
    /// <summary>
    /// Category picker of the U-value form, opened over the given owner.
    /// </summary>
    public class SelectCategoryInh : SelectCategoryModify2
    {
        public SelectCategoryInh(UIApplication uiApp, Form owner) : base(uiApp)
        {
            Owner = owner;
        }
    }
}
