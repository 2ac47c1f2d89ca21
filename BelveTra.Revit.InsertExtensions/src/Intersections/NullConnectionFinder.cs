/*
 * Answers every query with an empty sequence or false, so callers can hold it like any
 * IConnectionFinder and skip null checks.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Model.DataObjects;

namespace BelveTra.Revit.InsertExtensions.Intersections
{
    /// <summary>
    /// The finder for connection directions that have no connections to find: it finds none.
    /// </summary>
    public class NullConnectionFinder : IConnectionFinder
    {
        /// <summary>
        /// It holds no state, so this one shared instance serves every caller.
        /// </summary>
        public static readonly NullConnectionFinder Instance = new NullConnectionFinder();

        /// <summary>
        /// The private constructor keeps Instance the only instance.
        /// </summary>
        private NullConnectionFinder() { }

        public IEnumerable<ConnectionData> GetConnectedElements(ConnectionDirection connection) => Enumerable.Empty<ConnectionData>();

        public IEnumerable<EndConnectionData> GetConnectionEnds(ConnectionDirection connection) => Enumerable.Empty<EndConnectionData>();

        public bool HasConnectionOnDirections(params ConnectionDirection[] connectionDirections) => false;

        public bool HasTOrLConnections(ConnectionDirection[] connectionDirections) => false;
    }
}
