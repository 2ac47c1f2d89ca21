/*
 * Members take implicit integer values in declaration order, starting at 0 (CustomHeaderType is
 * 4), so inserting or reordering members shifts the values of all members after them.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// Kind of Opening header (members as the framing code uses them).
    /// </summary>
    public enum OpeningHeaderType
    {
        L0Y0X0Y1Z,
        L1Y0X0Y1Z,
        L2Y0X0Y1Z,
        L3Y0X0Y1Z,
        CustomHeaderType,
        L1Y2XS1Y3Z,
        L0Y2XS0Y3Z,
        L0Y1XL0Y3Z,
        L0Y2XL0Y3Z,
        L0Y3XL0Y3Z,
        L0Y4XL0Y3Z,
        L0Y1XR0Y3Z,
        L0Y2XR0Y3Z,
        L0Y3XR0Y3Z,
        L0Y4XR0Y3Z,
        L0Y3XS0Y3ZSpecial,
        L1Y3XS1Y3ZSpecial,
        L1Y2XC0Y3Z,
        L1Y2XS0Y3Z,
        L1Y2XC1Y3Z,
        L1Y1XL0Y0Z,
        L3XSL1Y0X2Y3Z,
        L3XSL1Y0X1Y3Z,
        L3XSL1Y0X0Y3Z,
        L0Y3XS0Y3Z,
        L1Y2XR1Y3Z,
        L1Y2XL1Y3Z
    }
}
