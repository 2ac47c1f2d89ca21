/*
 * Tells whether an element is a rotated section element, and if so whether it is measured by
 * element or by view.
 */
namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure
{
    public enum SectionElementRotatedStatus
    {
        NonSectionElement,
        SectionElementRotatedMeasureByElement,
        SectionElementRotatedButMeasureByView
    }
}
