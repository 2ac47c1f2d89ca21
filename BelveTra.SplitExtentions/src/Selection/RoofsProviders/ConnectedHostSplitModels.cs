/*
 * Holds two host split models meeting along one connection curve: the curve, each side's split
 * model and face, and how the curves connect, defaulting to ByVariantPoints.
 */
using BelveTra.GeometryAnalyzer.HostModel;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.SplitExtentions.Models;
using Autodesk.Revit.DB;

namespace BelveTra.SplitExtentions.Selection.RoofsProviders;

public class ConnectedHostSplitModels
{
    public Curve ConnectionCurve { get; set; }

    public HostSplitM HostSplitM1 { get; set; }

    public HostSplitM HostSplitM2 { get; set; }

    public HostFaceM ConnectionFace1 { get; set; }

    public HostFaceM ConnectionFace2 { get; set; }

    public CurvesConnectionType ConnectionType { get; set; } =
        CurvesConnectionType.ByVariantPoints;
}
