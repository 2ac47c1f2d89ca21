/*
 * Holds the lengthening values and planes of a plate end at a V join, and measures a solid
 * lengthening from those planes. Every member except IsFreeEnd carries XmlIgnore, so XmlSerializer
 * writes only the free-end flag and the rest stays at its defaults after loading.
 */
using System.Xml.Serialization;

using BelveTra.Geometry;

using Autodesk.Revit.DB;

using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.VJoin
{
    public class VJoinsData
    {
        [XmlIgnore]
        public double LengthenV { get; set; }

        [XmlIgnore]
        public double LengthenSolidV { get; set; }

        [XmlIgnore]
        public double LengthenPlateVOpposite = 0;

        [XmlIgnore]
        public XYZ MiterNormal { get; set; }

        [XmlIgnore]
        public Plane MiterPlane;

        [XmlIgnore]
        public Plane OppositeJoinClosestOuterPlane;
        [XmlIgnore]
        public Plane OppositeJoinFartherOuterPlane;
        
        /// <summary>
        /// Chooses which outer plane GetLengthenVSolidValue uses when no flag is passed.
        /// </summary>
        public bool IsFreeEnd;

        public VJoinsData() { }
        /// <summary>
        /// Copies every member from other; XYZ and Plane are reference types, so the copy shares
        /// those objects with the source. A null other leaves all defaults.
        /// </summary>
        public VJoinsData(VJoinsData other)
        {
            if (other != null)
            {
                LengthenV = other.LengthenV;
                LengthenSolidV = other.LengthenSolidV;
                LengthenPlateVOpposite = other.LengthenPlateVOpposite;
                MiterNormal = other.MiterNormal;
                MiterPlane = other.MiterPlane;
                OppositeJoinClosestOuterPlane = other.OppositeJoinClosestOuterPlane;
                OppositeJoinFartherOuterPlane = other.OppositeJoinFartherOuterPlane;
                IsFreeEnd = other.IsFreeEnd;
            }
        }

        public double GetLengthenVSolidValue(Curve plateLc, XYZ vecToToConnection)
        {
            return GetLengthenVSolidValue(plateLc, vecToToConnection, IsFreeEnd);
        }

        /// <summary>
        /// Returns the distance, measured by GetDistanceByVector along vecToToConnection, between
        /// the points where the unbounded plate curve crosses MiterPlane and the outer plane (the
        /// closest one for a free end, the farther one otherwise). It returns 0 when the curve,
        /// MiterPlane or OppositeJoinClosestOuterPlane is null, or when anything inside throws.
        /// </summary>
        public double GetLengthenVSolidValue(Curve plateLc, XYZ vecToToConnection, bool asFreeEnd)
        {
            try
            {
                if (plateLc != null && MiterPlane != null && OppositeJoinClosestOuterPlane != null)
                {
                    // The curve is made unbound so that planes beyond its ends are still
                    // intersected.
                    Curve plateLcUnBound = CurveUtils.MakeUnbound(plateLc);
                    XYZ closestOuterPlanePt = IntersectionUtils.CurvePlaneIntersection(plateLcUnBound, OppositeJoinClosestOuterPlane, true);
                    if (!asFreeEnd)
                    {
                        closestOuterPlanePt = IntersectionUtils.CurvePlaneIntersection(plateLcUnBound, OppositeJoinFartherOuterPlane, true);
                    }
                    XYZ pltPlaneIntersection = IntersectionUtils.CurvePlaneIntersection(plateLcUnBound, MiterPlane, true);
                    double result = VectorUtils.GetDistanceByVector(pltPlaneIntersection, closestOuterPlanePt,
                        vecToToConnection, 0);
                    return result;
                }
            }
            catch
            {
            }

            return 0;
        }
    }
}
