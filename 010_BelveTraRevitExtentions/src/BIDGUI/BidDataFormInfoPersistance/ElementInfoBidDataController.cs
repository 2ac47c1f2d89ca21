namespace BelveTra.Revit.Extentions.BIDGUI.BidDataFormInfoPersistance
{
    /// <summary>
    /// Controller of the bid data grid: the element info catalogue with the two settings files of
    /// the shown categories and the library folder of the default configurations.
    /// </summary>
    public class ElementInfoBidDataController : ElementInfoController
    {
        public string groupingFileName;
        public string selectedParametersFileName;
        public string LibraryLocation;
    }
}
