/*
 * A plain holder for an original MEP curve and the curves split from it, without location data;
 * the part list is created on first read.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.MepUtils.StorageClasses
{
    public class MepCurveSplitData
    {
        private List<MEPCurve> _splitParts;


        public MEPCurve OriginalCurve { get; set; }
        public List<MEPCurve> SplitParts
        {
            get
            {
                if (_splitParts == null)
                    _splitParts = new List<MEPCurve>();
                return _splitParts;
            }
            set { _splitParts = value; }
        }
    }
}
