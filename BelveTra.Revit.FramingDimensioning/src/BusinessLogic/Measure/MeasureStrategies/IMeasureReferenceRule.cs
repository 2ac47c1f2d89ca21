/*
 * Declares how the Revit Reference of one ElementMeasure is chosen, given a measure direction and
 * an ordering direction.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    public interface IMeasureReferenceRule
    {
        Reference GetReference(ElementMeasure measurable, XYZ measureDirection, XYZ measureOrderDirection);
    }
}
