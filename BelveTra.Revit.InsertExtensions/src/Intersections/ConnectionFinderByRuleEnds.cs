/*
 * Chooses, for each connection direction, which pair of the finder's connection fields the
 * two-argument GetConnectionEnds overload is run with: the first is the butt or end test for the
 * host, the second the T, L or empty connection. Only the choice is made here; the search happens
 * in that overload.
 */
using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Model.DataObjects;

namespace BelveTra.Revit.InsertExtensions.Intersections
{
    public partial class ConnectionFinderByRule
    {
        /// <summary>
        /// The ends of the host that meet other elements in the direction's way: butting into
        /// their side (on), at their outside corner (outside), or in line with them (end); T and L
        /// connections of the others at those ends give the search direction.
        /// </summary>
        public IEnumerable<EndConnectionData> GetConnectionEnds(ConnectionDirection connection)
        {
            // Several directions share a branch, so a new direction must be placed in the right
            // group or it falls through to the default below.
            switch (connection)
            {
                case ConnectionDirection.ConnectionOnStart:
                    // The on and outside directions pair their end test with _emptyConnection, not
                    // with a T or L connection like the butt cases.
                    return GetConnectionEnds(_tButtStartConnection, _emptyConnection);
                case ConnectionDirection.ConnectionOnEnd:
                    return GetConnectionEnds(_tButtEndConnection, _emptyConnection);
                case ConnectionDirection.ConnectionOutsideStart:
                    return GetConnectionEnds(_lButtStartConnection, _emptyConnection);
                case ConnectionDirection.ConnectionOutsideEnd:
                    return GetConnectionEnds(_lButtEndConnection, _emptyConnection);
                case ConnectionDirection.TButtConnection:
                // Lean43 and Lean59 get exactly the TButtConnection search.
                case ConnectionDirection.Lean43:
                case ConnectionDirection.Lean59:
                    return GetConnectionEnds(_tButtConnection, _tConnection);
                case ConnectionDirection.TButtConnectionStart:
                    return GetConnectionEnds(_tButtStartConnection, _tConnection);
                case ConnectionDirection.TButtConnectionEnd:
                    return GetConnectionEnds(_tButtEndConnection, _tConnection);
                // LongL90 and ShortL90 get exactly the LButtConnection search.
                case ConnectionDirection.LongL90:
                case ConnectionDirection.ShortL90:
                case ConnectionDirection.LButtConnection:
                    return GetConnectionEnds(_lButtConnection, _lConnection);
                case ConnectionDirection.LButtStartConnection:
                    return GetConnectionEnds(_lButtStartConnection, _lConnection);
                case ConnectionDirection.LButtEndConnection:
                    return GetConnectionEnds(_lButtEndConnection, _lConnection);
                // Start, StartCut and EndConnectionStart share one search with _tConnection; the
                // End group below mirrors it.
                case ConnectionDirection.Start:
                case ConnectionDirection.StartCut:
                case ConnectionDirection.EndConnectionStart:
                    return GetConnectionEnds(_endConnectionStart, _tConnection);
                case ConnectionDirection.End:
                case ConnectionDirection.EndCut:
                case ConnectionDirection.EndConnectionEnd:
                    return GetConnectionEnds(_endConnectionEnd, _tConnection);
            }
            // Any value not listed lands here and uses _endConnection with _tConnection, so it
            // still searches instead of failing.
            return GetConnectionEnds(_endConnection, _tConnection);
        }
    }
}
