using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Model.DataObjects;

namespace BelveTra.Revit.InsertExtensions.Intersections
{
    /// <summary>
    /// Finds the elements joined to a host in a connection direction, and the connected ends.
    /// </summary>
    public interface IConnectionFinder
    {
        IEnumerable<ConnectionData> GetConnectedElements(ConnectionDirection connection);

        IEnumerable<EndConnectionData> GetConnectionEnds(ConnectionDirection connection);

        bool HasConnectionOnDirections(params ConnectionDirection[] connectionDirections);

        bool HasTOrLConnections(ConnectionDirection[] connectionDirections);
    }
}
