/*
 * Tracks one original MEP curve and the parts it has been split into, each with its location
 * curve, and finds which part lies under a given point. Split parts are kept unique by element id
 * and are searched before the original. Once a curve has been split, a point therefore resolves to
 * the part that covers it.
 */
using BelveTra.Geometry;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.MepUtils.StorageClasses
{
    public class MepCurveAndLocationSplidData
    {
        private List<MepCurveAndLocation> _splitParts;

        public MepCurveAndLocation OriginalMepCurve { get; set; }
        /// <summary>
        /// Created on first read, so callers get null only if null is assigned through the setter.
        /// </summary>
        public List<MepCurveAndLocation> SplitParts
        {
            get
            {
                if (_splitParts == null)
                    _splitParts = new List<MepCurveAndLocation>();
                return _splitParts;
            }
            set { _splitParts = value; }
        }

        public MepCurveAndLocationSplidData(MepCurveAndLocation mepCurve)
        {
            this.OriginalMepCurve = mepCurve;
        }

        public MepCurveAndLocationSplidData(MEPCurve mepCurve)
        {
            this.OriginalMepCurve = new MepCurveAndLocation(mepCurve);
        }

        /// <summary>
        /// A part whose element id is already listed is ignored. This overload reads the location
        /// from the element now, while the other overload keeps the caller's curve.
        /// </summary>
        public void AddSplit(MEPCurve splitPart)
        {
            if (!SplitParts.Any(x => x.MepCurve.Id == splitPart.Id))
                SplitParts.Add(new MepCurveAndLocation(splitPart));
        }
        public void AddSplit(MepCurveAndLocation splitPart)
        {
            if (!SplitParts.Any(x => x.MepCurve.Id == splitPart.MepCurve.Id))
                SplitParts.Add(splitPart);
        }

        /// <summary>
        /// Checks parts in insertion order and returns the first whose location passes IsOnCurve
        /// with tolerance 0.001. It then falls back to the original curve, then to null. A point at
        /// the shared end of two parts matches whichever part was added first.
        /// </summary>
        public MepCurveAndLocation GetByPointOnLocationCurve(XYZ point)
        {
            foreach (var item in SplitParts)
            {
                if (CurveUtils.IsOnCurve(item.MepCurveLocation, point, 0.001))
                    return item;
            }
            if (CurveUtils.IsOnCurve(this.OriginalMepCurve.MepCurveLocation, point, 0.001))
                return this.OriginalMepCurve;
            return null;
        }
    }
}
