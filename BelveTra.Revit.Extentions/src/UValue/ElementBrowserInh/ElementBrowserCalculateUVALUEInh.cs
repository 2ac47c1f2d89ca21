using BelveTra.Revit.Extentions.Common.Controls;

namespace BelveTra.Revit.Extentions.UValue.ElementBrowserInh
{
    /// <summary>
    /// Element browser of the U-value form: the element browser reading its columns from the
    /// given selected-parameters file.
    /// </summary>
    public class ElementBrowserCalculateUVALUEInh : ElementBrowser
    {
        public ElementBrowserCalculateUVALUEInh(string selectedParameterFileName)
        {
            Init(selectedParameterFileName);
        }
    }
}
