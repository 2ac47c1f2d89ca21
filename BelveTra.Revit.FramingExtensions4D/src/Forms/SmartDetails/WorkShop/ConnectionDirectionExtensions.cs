/*
 * Groups ConnectionDirection values into families with extension predicates, so callers can test a
 * family instead of listing values. Larger families are built by combining smaller predicates; for
 * example, end connections are butt, End180 and free connections together. Four private helpers
 * recognise the separate start and end variants, which the conversion method at the bottom
 * collapses back into their single form. ConnectionEnumUtils uses these predicates to decide which
 * directions a rule may take, and the migrator uses them to find directions it has to rewrite.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop
{
    public static class ConnectionDirectionExtensions
    {
        public static bool IsTopSimple(this ConnectionDirection enu)
        {
            return enu == ConnectionDirection.Top;
        }

        public static bool IsBottomSimple(this ConnectionDirection enu)
        {
            return enu == ConnectionDirection.Bottom;
        }

        public static bool IsTopAndBottomSimple(this ConnectionDirection enu)
        {
            return enu == ConnectionDirection.TopAndBottom;
        }

        /// <summary>
        /// Only plain Left, Right and LeftAndRight; the intersection-point-based left and right
        /// values are separate members and return false here.
        /// </summary>
        public static bool IsLeftRightFull(this ConnectionDirection enu)
        {
            return enu == ConnectionDirection.Left ||
                   enu == ConnectionDirection.Right ||
                   enu == ConnectionDirection.LeftAndRight;
        }

        /// <summary>
        /// True for Top, Bottom and TopAndBottom only; TopAndBottom is also counted by
        /// IsFacesConnection.
        /// </summary>
        public static bool IsTopBottomFull(this ConnectionDirection enu)
        {
            return IsTopSimple(enu) || IsBottomSimple(enu) || IsTopAndBottomSimple(enu);
        }

        public static bool IsStartEndFull(this ConnectionDirection enu)
        {
            return enu == ConnectionDirection.Start ||
                   enu == ConnectionDirection.End ||
                   enu == ConnectionDirection.StartAndEnd;
        }

        /// <summary>
        /// Only the three left/right intersection-point-based values that are not own-hosted; the
        /// own-hosted ones are matched by IsConnectedByIntersectionPointBasedOwnHostedHorizontal.
        /// </summary>
        public static bool IsConnectedByIntersectionPointBasedHorizontal(this ConnectionDirection enu)
        {
            return enu == ConnectionDirection.LeftByIntersectionPointBased ||
                   enu == ConnectionDirection.RightByIntersectionPointBased ||
                   enu == ConnectionDirection.LeftAndRightByIntersectionPointBased;
        }

        public static bool IsConnectedByIntersectionPointBasedVertical(this ConnectionDirection enu)
        {
            return enu == ConnectionDirection.BottomByIntersectionPointBased ||
                   enu == ConnectionDirection.TopByIntersectionPointBased ||
                   enu == ConnectionDirection.TopAndBottomByIntersectionPointBased;
        }

        public static bool IsConnectedByIntersectionPointBasedOwnHostedVertical(this ConnectionDirection enu)
        {
            return enu == ConnectionDirection.BottomByIntersectionPointBasedOwnHosted ||
                   enu == ConnectionDirection.TopByIntersectionPointBasedOwnHosted ||
                   enu == ConnectionDirection.TopAndBottomByIntersectionPointBasedOwnHosted;
        }

        public static bool IsConnectedByIntersectionPointBasedOwnHostedHorizontal(this ConnectionDirection enu)
        {
            return enu == ConnectionDirection.LeftByIntersectionPointBasedOwnHosted ||
                   enu == ConnectionDirection.RightByIntersectionPointBasedOwnHosted ||
                   enu == ConnectionDirection.LeftAndRightByIntersectionPointBasedOwnHosted;
        }

        /// <summary>
        /// Covers the six intersection-point-based top/bottom values, own-hosted or not, but not
        /// plain Top, Bottom or TopAndBottom.
        /// </summary>
        public static bool IsTopBottomPointConnectedFull(this ConnectionDirection enu)
        {
            return IsConnectedByIntersectionPointBasedOwnHostedVertical(enu) || IsConnectedByIntersectionPointBasedVertical(enu);
        }

        /// <summary>
        /// Union of butt, End180 and free connections, including their start and end variants. For
        /// example, FreeStart, TButtConnectionEnd and EndConnection all return true, while
        /// TConnection, XConnection and LConnection return false and are covered by IsConnection
        /// instead.
        /// </summary>
        public static bool IsEndConnection(this ConnectionDirection connection)
        {
            return IsButtConnection(connection) || IsEnd180Connection(connection) || IsFreeConnection(connection);
        }

        public static bool IsFreeConnection(this ConnectionDirection connection)
        {
            return IsFreeConnnectionStartOrEnd(connection) || (connection == ConnectionDirection.FreeEndPoint);
        }

        public static bool IsEnd180Connection(this ConnectionDirection connection)
        {
            return IsEndConnnectionStartOrEnd(connection) || (connection == ConnectionDirection.EndConnection);
        }

        public static bool IsFreeOrEnd180Connection(this ConnectionDirection connection)
        {
            return IsFreeConnection(connection) || IsEnd180Connection(connection);
        }

        public static bool IsButtConnection(this ConnectionDirection connection)
        {
            // TButt has its start and end values listed inline, while LButt goes through a private
            // helper; both sets count as butt connections.
            return IsTButtConnection(connection) || IsLButtConnection(connection);
        }

        public static bool IsLButtConnection(this ConnectionDirection connection)
        {
            return IsLButtConnnectionStartOrEnd(connection) || (connection == ConnectionDirection.LButtConnection);
        }

        public static bool IsTButtConnection(this ConnectionDirection connection)
        {
            return connection == ConnectionDirection.TButtConnection
                || connection == ConnectionDirection.TButtConnectionStart
                || connection == ConnectionDirection.TButtConnectionEnd;
        }

        /// <summary>
        /// True for any value in IsConnection or IsEndConnection; the migrator uses it to give a
        /// rule the LT-join type of its host category.
        /// </summary>
        public static bool IsAnyLTConnection(this ConnectionDirection connection)
        {
            return IsConnection(connection) || IsEndConnection(connection);
        }

        public static bool IsConnection(this ConnectionDirection connection)
        {
            return connection == ConnectionDirection.TConnection
                || connection == ConnectionDirection.XConnection
                || connection == ConnectionDirection.LConnection
                || IsLConnnectionStartOrEnd(connection);
        }

        /// <summary>
        /// Same set as IsAnyLTConnection minus the free connections: TConnection passes, but
        /// FreeEndPoint and FreeStart do not.
        /// </summary>
        public static bool IsLTOrLTButtConnection(this ConnectionDirection connection)
        {
            return (IsConnection(connection) || IsButtConnection(connection) || IsEnd180Connection(connection));
        }

        public static bool IsFacesConnection(this ConnectionDirection connection)
        {
            // TopAndBottom counts as a faces connection as well as a plain top/bottom value, so it
            // passes both this and IsTopBottomFull.
            return IsFacesStrict(connection) || (connection == ConnectionDirection.TopAndBottom);
        }

        public static bool IsFacesStrict(this ConnectionDirection connection)
        {
            return connection == ConnectionDirection.BottomOwnFaces ||
                   connection == ConnectionDirection.TopOtherFaces ||
                   connection == ConnectionDirection.BottomOtherFaces ||
                   connection == ConnectionDirection.TopOwnFaces;
        }

        /// <summary>
        /// Covers the Free, LButt and L start/end variants. EndConnectionStart/End and
        /// TButtConnectionStart/End are not included, so ConnectionEnumUtils does not reject those
        /// as start/end variants.
        /// </summary>
        public static bool IsStartOrEndConnectionVariation(this ConnectionDirection connection)
        {
            return IsFreeConnnectionStartOrEnd(connection) ||
                   IsLButtConnnectionStartOrEnd(connection) ||
                   IsLConnnectionStartOrEnd(connection);
        }

        /// <summary>
        /// Each of the four private helpers matches exactly two values, the start and end variants
        /// of one connection family.
        /// </summary>
        private static bool IsEndConnnectionStartOrEnd(this ConnectionDirection connection)
        {
            return (connection == ConnectionDirection.EndConnectionStart) || (connection == ConnectionDirection.EndConnectionEnd);
        }

        private static bool IsFreeConnnectionStartOrEnd(this ConnectionDirection connection)
        {
            return (connection == ConnectionDirection.FreeStart) || (connection == ConnectionDirection.FreeEnd);
        }

        private static bool IsLButtConnnectionStartOrEnd(this ConnectionDirection connection)
        {
            return (connection == ConnectionDirection.LButtStartConnection) || (connection == ConnectionDirection.LButtEndConnection);
        }

        private static bool IsLConnnectionStartOrEnd(this ConnectionDirection connection)
        {
            return (connection == ConnectionDirection.LConnectionStart) || (connection == ConnectionDirection.LConnectionEnd);
        }

        /// <summary>
        /// Collapses a start or end variant to its family's single value; for example,
        /// LButtEndConnection becomes LButtConnection and FreeStart becomes FreeEndPoint.
        /// TButtConnectionStart/End and every other value are returned unchanged, because none of
        /// the four helpers matches them.
        /// </summary>
        public static ConnectionDirection ConvertToSimpleConnectionFromStartOrEndConnection(this ConnectionDirection connection)
        {
            if (IsEndConnnectionStartOrEnd(connection))
            {
                return ConnectionDirection.EndConnection;
            }
            else if (IsFreeConnnectionStartOrEnd(connection))
            {
                return ConnectionDirection.FreeEndPoint;
            }
            else if (IsLButtConnnectionStartOrEnd(connection))
            {
                return ConnectionDirection.LButtConnection;
            }
            else if (IsLConnnectionStartOrEnd(connection))
            {
                return ConnectionDirection.LConnection;
            }

            return connection;
        }
    }
}
