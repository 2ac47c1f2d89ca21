/*
 * Carries the data of one connection between elements: the connect-to element id, the point, end
 * indexes, direction vectors, a Location and a ConnectionDirection value. It holds no logic, and
 * every member is a public get/set auto property.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using Location = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.Location;

namespace BelveTra.Revit.InsertExtensions.Model.DataObjects
{
    public class ConnectionData
    {
        public Location? ConnectionDirection { get; set; }

        public int ConnectToElementId { get; set; }

        public XYZ Point { get; set; }

        public int ConnectedEndIndex { get; set; }

        public int ConnectedEndIndexForWritingStartEnd { get; set; }

        public int OtherConnectedElementEndIndex { get; set; }

        public XYZ ConnectedElementDirectionFromConnection { get; set; }

        public XYZ DirectionFromIntersectionToConnectedElementByMainElementVectors { get; set; }

        public ConnectionDirection ConnectionType { get; set; }
    }
}
