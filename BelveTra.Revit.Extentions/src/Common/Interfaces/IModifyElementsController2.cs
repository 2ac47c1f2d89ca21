namespace BelveTra.Revit.Extentions.Common.Interfaces
{
    /// <summary>
    /// A controller of the Modify elements browser that adds its own grid commands; the browser
    /// hands itself to it once it is filled.
    /// </summary>
    public interface IModifyElementsController2
    {
        void InitController(ref Controls.ElementBrowserModify2 elementBrowser);
    }
}
