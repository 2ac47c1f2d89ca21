namespace BelveTra.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// The element browser of the older tools (grouping by parameters, U-values): the Modify
    /// elements browser under its former name.
    /// </summary>
    public class ElementBrowser : ElementBrowserModify2
    {
    }
}
