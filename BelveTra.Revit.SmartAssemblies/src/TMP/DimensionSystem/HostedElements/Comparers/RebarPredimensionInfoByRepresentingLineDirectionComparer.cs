using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.SmartAssemblies.TMP.Rebars;

namespace BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem.HostedElements.Comparers
{
    /// <summary>
    /// Orders bar sets along a direction by the nearer end of their priority line.
    /// </summary>
    public class RebarPredimensionInfoByRepresentingLineDirectionComparer : IComparer<RebarPredimensionInfo>
    {
        private readonly XYZ _direction;

        public RebarPredimensionInfoByRepresentingLineDirectionComparer(XYZ direction, Document doc)
        {
            _direction = direction;
        }

        public int Compare(RebarPredimensionInfo x, RebarPredimensionInfo y)
        {
            return Start(x).CompareTo(Start(y));
        }

        private double Start(RebarPredimensionInfo r)
        {
            Line l = r.OverlapInfo.LineRepresentingForPriority;
            return l == null ? double.MaxValue : System.Math.Min(l.GetEndPoint(0).DotProduct(_direction), l.GetEndPoint(1).DotProduct(_direction));
        }
    }
}
