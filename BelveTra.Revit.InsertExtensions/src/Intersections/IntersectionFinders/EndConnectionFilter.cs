/*
 * Drops end connections when a ConnectionFinderByRule reports a higher-priority connection.
 * FilterOutIfHasOtherConnections copies the input to a list and runs two passes. The first pass
 * removes entries when the finder reports a connection on the start or end direction set. The
 * second removes entries when it reports T or L connections on the matching Lt perspective set.
 * Each entry's set is chosen from its ConnectedEndIndex.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Model.DataObjects;

namespace BelveTra.Revit.InsertExtensions.Intersections.IntersectionFinders;

public class EndConnectionFilter
{
    private readonly ConnectionFinderByRule _connectionFinder;

    private readonly ConnectionDirection[] _higherPriorityStartConnections =
    {
        ConnectionDirection.ConnectionOnStart, ConnectionDirection.ConnectionOutsideStart
    };

    private readonly ConnectionDirection[] _higherPriorityEndConnections =
    {
        ConnectionDirection.ConnectionOnEnd, ConnectionDirection.ConnectionOutsideEnd
    };

    private readonly ConnectionDirection[] _higherPriorityLtStartConnections =
    {
        ConnectionDirection.ConnectionLtPerspectiveOnStart
    };

    private readonly ConnectionDirection[] _higherPriorityLtEndConnections =
    {
        ConnectionDirection.ConnectionLtPerspectiveOnEnd
    };

    public EndConnectionFilter(ConnectionFinderByRule connectionFinder)
    {
        _connectionFinder = connectionFinder;
    }

    public IEnumerable<EndConnectionData> FilterOutIfHasOtherConnections(IEnumerable<EndConnectionData> connections)
    {
        try
        {
            var list = connections.ToList();

            // Walking backwards lets RemoveAt run without shifting entries not yet visited;
            // removing index 2 of 3 leaves indices 1 and 0 in place.
            for (var i = list.Count - 1; i >= 0; i--)
            {
                var connection = list[i];
                var dirs = _higherPriorityStartConnections;

                // Index 1 selects the end set; any other index keeps the start set.
                if (connection.ConnectedEndIndex == 1)
                {
                    dirs = _higherPriorityEndConnections;
                }

                if (_connectionFinder.HasConnectionOnDirections(dirs))
                {
                    list.RemoveAt(i);
                }
            }

            for (var i = list.Count - 1; i >= 0; i--)
            {
                var connection = list[i];

                var dirs = _higherPriorityLtStartConnections;

                if (connection.ConnectedEndIndex == 1)
                {
                    dirs = _higherPriorityLtEndConnections;
                }

                if (_connectionFinder.HasTOrLConnections(dirs))
                {
                    list.RemoveAt(i);
                }
            }

            return list;
        }
        catch
        {
            // ignored
        }

        // This line is reached only after an exception, for example when connections is null and
        // ToList throws. The caller then gets the original sequence back, and removals already
        // made on the copy are discarded.
        return connections;
    }
}
