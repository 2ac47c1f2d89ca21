/*
 * Groups curves, points and lines under abbreviated names, and exposes list properties that
 * collect them in a fixed order, building a new list on every read and keeping null members as
 * null entries.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.FrontSlotCuts
{
    public class SlotCutFacePlaneIntersectionsInfo
    {
        public Curve Cfpcpil { get; set; }        
        public Curve Cfpocpil { get; set; }
        public Curve Lfpcpil { get; set; }
        public Curve Lfpocpil { get; set; }
        public Curve Rfpcpil { get; set; }
        public Curve Rfpocpil { get; set; }

        public XYZ Cplsp { get; set; }
        public XYZ Cplep { get; set; }
        public XYZ Ocplsp { get; set; }
        public XYZ Ocplep { get; set; }

        public Line LfcplToEnd { get; set; }
        public Line LfocplToEnd { get; set; }
        public Line RfcplToEnd { get; set; }
        public Line RfocplToEnd { get; set; }
        /// <summary>
        /// The order is always left pair first, then right pair.
        /// </summary>
        public List<Line> LinesToEndSide { get { return new List<Line>() { LfcplToEnd, LfocplToEnd, RfcplToEnd, RfocplToEnd }; } }

        public Curve Lpfcpil { get; set; }        
        public Curve Rpfcpil { get; set; }        

        public XYZ CplspOnEnd { get; set; }
        public XYZ CplepOnEnd { get; set; }
        public XYZ OcplspOnEnd { get; set; }
        public XYZ OcplepOnEnd { get; set; }

        public List<XYZ> PointsOnFaceCenterPlane { get { return new List<XYZ>() { Cplsp, Cplep, Ocplsp, Ocplep }; } }

        public List<XYZ> PointsOnBeamEndPlane { get { return new List<XYZ>() { CplspOnEnd, CplepOnEnd, OcplspOnEnd, OcplepOnEnd }; } }
        /// <summary>
        /// PointsOnFaceCenterPlane returns a new list on each call, so AddRange changes only this
        /// result. The result holds eight points: the four face-center-plane points first, then the
        /// four end-plane points.
        /// </summary>
        public List<XYZ> AllPoints { get {
                var l = PointsOnFaceCenterPlane;
                l.AddRange(PointsOnBeamEndPlane);
                return l;
            } 
        }
    }

}
