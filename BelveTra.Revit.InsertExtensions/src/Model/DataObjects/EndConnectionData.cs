/*
 * Carries the data of a connection at an element end: which end, its index, search direction,
 * connect-to id, an offset and a direction vector. It holds no logic.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;

namespace BelveTra.Revit.InsertExtensions.Model.DataObjects
{
    public class EndConnectionData
    {
        public LayoutDirection? ConnectionEnd { get; set; }

        public int ConnectedEndIndex { get; set; }

        public XYZ SearchingDirection { get; set; }

        public int ConnectToElementId { get; set; }

        public double Offset { get; set; }

        public XYZ DirectionFromIntersectionToConnectedElement { get; set; }
    }
}
