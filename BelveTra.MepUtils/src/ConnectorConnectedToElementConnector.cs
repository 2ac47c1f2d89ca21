/*
 * Records one branch connection on a parent curve so that, after the parent has been cut into
 * pieces, the branch can be reattached to whichever piece now holds its point.
 * OriginOnParentLocation is the point that Find matches against each candidate curve's location.
 * Reconnect runs Find for every record and creates takeoff fittings on the matched piece, removing
 * an intermediate fitting where one existed. Disconect passes the Parent and Child connector pair
 * on to ConnectorUtils.
 */
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using BelveTra.Geometry;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.MepUtils
{
    public class ConnectorConnectedToElementConnector
    {
        public XYZ Origin { get; set; }
        /// <summary>
        /// Point on the parent's location curve that Find tests against each candidate curve, so it
        /// must be set before Find or Reconnect runs.
        /// </summary>
        public XYZ OriginOnParentLocation { get; set; }
        public Connector Parent { get; set; }
        public Connector Child { get; set; }
        public Element ChildElement { get; set; }

        /// <summary>
        /// Returns whatever ConnectorUtils.DisconnectFrom reports for the Parent and Child pair.
        /// </summary>
        public bool Disconect()
        {
            return ConnectorUtils.DisconnectFrom(Parent, Child);
        }

        public MEPCurve Find(List<MEPCurve> mepCurves)
        {
            // A null or empty candidate list returns null without any geometry test.
            if (!mepCurves.IsNullOrEmptyIList())
            {
                foreach (var mepCurve in mepCurves)
                {
                    var location = LocationUtils.GetLocationCurveCurve(mepCurve);
                    // The first curve in list order that passes within 0.001 of the point wins, so
                    // a point lying exactly on the shared end of two pieces goes to the earlier
                    // piece.
                    if (CurveUtils.IsOnCurve(location, OriginOnParentLocation, 0.001))
                        return mepCurve;
                }
            }
            return null;
        }

        /// <summary>
        /// Rejoins each recorded branch to the split piece under its point by creating a takeoff
        /// fitting, then deletes the old child element when it is a fitting. Does nothing unless
        /// every split part is an MEPCurve.
        /// </summary>
        public static void Reconnect(List<ConnectorConnectedToElementConnector> connectedSideElements, List<Element> splitedParts)
        {
            if (!connectedSideElements.IsNullOrEmptyIList() && !splitedParts.IsNullOrEmptyIList())
            {
                // All or nothing: one part that is not an MEPCurve skips reconnection for every
                // record.
                var allPartsAreMepCurves = splitedParts.All(x => x is MEPCurve);
                if (allPartsAreMepCurves)
                {
                    List<MEPCurve> mepCurves = new List<MEPCurve>();
                    splitedParts.ForEach(x => mepCurves.Add(x as MEPCurve));
                    foreach (var item in connectedSideElements)
                    {
                        // Each record has its own try, so a failed takeoff or lookup only skips
                        // that branch and the loop goes on.
                        try
                        {
                            var splitPart = item.Find(mepCurves);
                            if (!(splitPart is null))
                            {
                                if (item.ChildElement is FamilyInstance fi)
                                {
                                    // The takeoff is built on the connector returned for the
                                    // fitting and its child connector, and the fitting is deleted
                                    // only after the takeoff succeeds. If creation throws, the
                                    // catch leaves the old fitting in place.
                                    var connector = MepCurveUtils.FindConnectedMepCurveInTransitionFitting(fi, item.Child);
                                    if (!(connector is null))
                                    {
                                        splitPart.Document.Create.NewTakeoffFitting(connector, splitPart);
                                        DocumentUtils.DeleteElement(item.ChildElement);
                                    }
                                }
                                else if (item.ChildElement is MEPCurve mepcurve)
                                {
                                    // A curve branch is tapped directly with its own connector,
                                    // and nothing is deleted.
                                    splitPart.Document.Create.NewTakeoffFitting(item.Child, splitPart);
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
        }
    }
}
