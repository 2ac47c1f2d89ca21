/*
 * Holds a point together with the Revit reference it belongs to, an optional tag, and an
 * identifier that each new instance fills with a fresh GUID string, which callers may overwrite.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Geometry.DataClasses
{
    public class PointAndReference
    {
        private XYZ _point;
        public XYZ Point
        {
            get { return _point; }
            set { _point = value; }
        }

        private Reference _referenceAPI;
        public Reference ReferenceAPI
        {
            get { return _referenceAPI; }
            set { _referenceAPI = value; }
        }

        /// <summary>
        /// Generated at construction, so two instances made from the same point and reference still
        /// get different values.
        /// </summary>
        private string _UID = System.Guid.NewGuid().ToString();
        public string UID
        {
            get { return _UID; }
            set { _UID = value; }
        }

        private string _tag;
        public string Tag {
            get { return _tag; }
            set { _tag = value; }
        }

        public PointAndReference(XYZ p, Reference r)
        {
            this._point = p;
            this._referenceAPI = r;
        }

        public PointAndReference(XYZ p, Reference r, string tag) : this(p, r)
        {
           this._tag = tag;
        }
    }
}
