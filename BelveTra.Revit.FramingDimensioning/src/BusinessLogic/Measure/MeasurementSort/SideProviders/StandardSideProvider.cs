/*
 * Returns one fixed point for every measurement, so measurements stacked with it in
 * MeasurementSorter share a single counter.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasurementSort.SideProviders;

using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasurementSort.SideProviders
{
    public class StandardSideProvider : IMeasurementSideProvider
    {
        private XYZ _sidePoint;

        public StandardSideProvider(XYZ sidePoint)
        {
            this._sidePoint = sidePoint;
        }

        public XYZ Provide(Measurement measurement)
        {
            return _sidePoint;
        }
    }
}
