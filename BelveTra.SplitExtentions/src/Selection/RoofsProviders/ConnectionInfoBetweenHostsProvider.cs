/*
 * Takes a pair of host split models and compares every top face of the first host with every top
 * face of the second. It records one ConnectedHostSplitModels for each face pair that shares a
 * curve. A connection edge found by FaceInfo.GetConnectionEdge is recorded as MULTIPLE. Otherwise,
 * edges of one face that lie on edges of the other are searched, and the longest is recorded as
 * LATERAL. A null input gives an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.SplitExtentions.Persistance.Schemas;
using BelveTra.SplitExtentions.Utilities;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.SplitExtentions.Selection.RoofsProviders
{
    class ConnectionInfoBetweenHostsProvider : IValueProvider<ConnectedHostSplitModels, List<ConnectedHostSplitModels>>
    {
        private DocumentContainer _docH;
        public ConnectionInfoBetweenHostsProvider(DocumentContainer docH)
        {
            _docH = docH;
        }

        public List<ConnectedHostSplitModels> Provide(ConnectedHostSplitModels item)
        {
            var chmRet = new List<ConnectedHostSplitModels>();

            if (item != null)
            {
                foreach (var fim1 in item.HostSplitM1.HostModel.TopFaces)
                {
                    foreach (var fim2 in item.HostSplitM2.HostModel.TopFaces)
                    {
                        // The type stays MULTIPLE only when the connection edge lookup produced a
                        // curve.
                        var connType = CurvesConnectionType.MULTIPLE;

                        var connectionEdgePair = FaceInfo.GetConnectionEdge(fim1.FaceI, fim2.FaceI);

                        var connectionCurve = connectionEdgePair?.AsCurve();
                        if (connectionCurve == null)
                        {
                            // The first try keeps edges of the first face that lie on some edge of
                            // the second within a tolerance of 0.001. If none do, the roles are
                            // swapped and edges of the second face lying on edges of the first are
                            // tried.
                            var edges1 = fim1.FaceI.EdgesAllAsCurves.FindAll(e1 => fim2.FaceI.EdgesAllAsCurves.Any(e2 => e1.IsOnCurve(e2, 0.001)));
                            if(edges1.IsNullOrEmptyIList()) edges1 = fim2.FaceI.EdgesAllAsCurves.FindAll(e1 => fim1.FaceI.EdgesAllAsCurves.Any(e2 => e1.IsOnCurve(e2, 0.001)));
                            // Of the matching edges, the longest by approximate length wins. If
                            // none match, the curve stays null and this face pair is skipped.
                            connectionCurve = edges1?.OrderBy(c => c.ApproximateLength).LastOrDefault();

                            if (connectionCurve != null)
                            {
                                connType = CurvesConnectionType.LATERAL;
                            }
                        }

                        // Each matching face pair becomes its own entry, so two hosts touching
                        // along several faces produce several entries sharing the same pair of
                        // host models.
                        if (connectionCurve != null)
                        {
                            //фиксируем общую грань между исходными элементами
                            chmRet.Add(new ConnectedHostSplitModels()
                            {
                                ConnectionType = connType,
                                ConnectionCurve = connectionCurve,
                                ConnectionFace1 = fim1,
                                ConnectionFace2 = fim2,
                                HostSplitM1 = item.HostSplitM1,
                                HostSplitM2 = item.HostSplitM2,
                            });
                        }
                    }
                }
            }
            return chmRet;
        }
    }
}
