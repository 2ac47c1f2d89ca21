/*
 * Holds a snapshot of one Revit element's placement: its id, insertion point and host element,
 * plus optional facing and hand orientation vectors and a rotation value. All values can be
 * changed later through their properties, and nothing is checked or computed here.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Forms
{
    public class SelectedElementsInfo
    {
        ElementId _id;
        XYZ _insertionPoint;
        Element _host;

        XYZ _facingOrientation;
        XYZ _handOrientation;
        double _rotation;

        public XYZ HandOrientation
        {
            get { return _handOrientation; }
            set { _handOrientation = value; }
        }

        public XYZ FacingOrientation
        {
            get { return _facingOrientation; }
            set { _facingOrientation = value; }
        }

        public double Rotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }

        public Element Host
        {
            get { return _host; }
            set { _host = value; }
        }

        /// <summary>
        /// Orientation vectors stay null and rotation stays 0 here, so a zero rotation cannot be
        /// told apart from one that was never captured.
        /// </summary>
        public SelectedElementsInfo(ElementId id, XYZ insertionPoint, Element host)
        {
            _id = id;
            _insertionPoint = insertionPoint;

            _host = host;
        }

        /// <summary>
        /// Rotation comes between facing and hand orientation in this parameter list, so positional
        /// arguments must follow this order.
        /// </summary>
        public SelectedElementsInfo(ElementId id, XYZ insertionPoint, Element host, XYZ facing, double rotation, XYZ handOrientation)
        {
            _id = id;
            _insertionPoint = insertionPoint;

            _host = host;
            
            _facingOrientation = facing;
            _rotation = rotation;
            _handOrientation = handOrientation;
        }

        public XYZ InsertionPoint
        {
            get { return _insertionPoint; }
            set { _insertionPoint = value; }
        }

        public ElementId Id
        {
            get { return _id; }
            set { _id = value; }
        }
    }
}
