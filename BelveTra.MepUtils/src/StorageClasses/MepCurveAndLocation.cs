/*
 * Holds an MEP curve together with a location curve. The location is either read from the element
 * through LocationUtils or supplied by the caller, so the stored geometry can differ from the
 * element's current location.
 */
using BelveTra.Geometry;
using Autodesk.Revit.DB;

namespace BelveTra.MepUtils.StorageClasses
{
    public class MepCurveAndLocation
    {
        public MEPCurve MepCurve { get; set; }
        public Curve MepCurveLocation { get; set; }

        /// <summary>
        /// The resulting location may be null, which MepCurvesAndLocationSplidDataDictionary checks
        /// before registering a curve.
        /// </summary>
        public MepCurveAndLocation(MEPCurve mepCurve)
        {
            this.MepCurve = mepCurve;
            this.MepCurveLocation = LocationUtils.GetLocationCurveCurve(mepCurve);
        }

        public MepCurveAndLocation(MEPCurve mepCurve, Curve mepCurveLocation)
        {
            this.MepCurve = mepCurve;
            this.MepCurveLocation = mepCurveLocation;
        }
    }
}
