/*
 * Mutable bag of data about one host element for splitting: its parent host, inserts, end points,
 * reference planes, profile curve with both of its directions, and the length, spacing and gap
 * values used in splitting. Only Inserts starts non-null, as an empty list; every other reference
 * property starts null, and PanelOrSheatLength may stay null.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.ValueObjects;

namespace BelveTra.SplitExtentions.Models
{
    public class ElementInfo
    {
        #region Public properties region

        public List<HostInsert> Inserts { get; set; } = new List<HostInsert>();
        public XYZ FirstPoint { get; set; }
        public XYZ LastPoint { get; set; }
        public HostObject Parent { get; set; }
        public FrameVectorBase Planes { get; set; }
        public double MinElementLength { get; set; }
        public Plane FrontPlane { get; set; }
        public Plane BottomPlane { get; set; }
        public Curve ProfileCurve { get; set; }
        public XYZ ProfileCurveDirection { get; set; }
        public XYZ ProfileCurveDirectionNegate { get; set; }
        public double? PanelOrSheatLength { get; set; }
        public double Spacing { get; set; }
        public double SplitGap { get; set; }
        public Curve ProfileCurveByLocationLineParam { get; set; }
        public bool FitOpeningsInSplitSegments { get; set; }

        #endregion
    }
}
