/*
 * Holds wall-hosting settings: a flag, a host element and a reference plane, each exposed as a
 * plain get/set property over a private field.
 */
using Autodesk.Revit.DB;
namespace BelveTra.Revit.Extentions.InsertElements.VirtualGrid
{
    public class WallBasedInsertSubManager
    {
        #region . Properties .
        public bool WallBased { get => _wallBased; set => _wallBased = value; }
        private bool _wallBased = false;
        public Element Host { get => _host; set => _host = value; }
        private Element _host;
        public ReferencePlane RPlane { get => rPlane; set => rPlane = value; }
        private ReferencePlane rPlane;
        #endregion
        public WallBasedInsertSubManager()
        {
        }
    }
}
