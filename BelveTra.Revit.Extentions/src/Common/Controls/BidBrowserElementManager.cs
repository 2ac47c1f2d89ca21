using System.Windows.Forms;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// Element manager of the older BidBrowser grid (BidBrowserElementManagerModify2 serves
    /// BidBrowserModify2). Holds the browser, the element column, the application and the panel
    /// it was made for.
    /// </summary>
    public class BidBrowserElementManager
    {
        protected BidBrowser _bidBrowser;
        protected string _objectColumnName;
        protected UIApplication _uiApp;
        protected Panel _panel;
        public bool _isLoaded = false;

        public BidBrowserElementManager(BidBrowser formBidBrowser, string elementObjectColumnName, UIApplication uiApp, Panel panel)
        {
            _bidBrowser = formBidBrowser;
            _objectColumnName = elementObjectColumnName;
            _uiApp = uiApp;
            _panel = panel;
        }
    }
}
