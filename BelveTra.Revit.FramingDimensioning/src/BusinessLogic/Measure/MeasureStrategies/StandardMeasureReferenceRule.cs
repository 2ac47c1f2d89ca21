/*
 * Default reference rule: asks the element for its farthest reference, passing the order direction
 * first and the measure direction second.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    public class StandardMeasureReferenceRule : IMeasureReferenceRule
    {
        public Reference GetReference(ElementMeasure measurable, XYZ measureDirection, XYZ measureOrderDirection) 
        {
            return measurable.GetFarestReference(measureOrderDirection, measureDirection);
        }
    }
}
