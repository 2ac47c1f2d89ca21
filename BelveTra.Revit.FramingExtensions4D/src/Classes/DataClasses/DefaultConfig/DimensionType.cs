namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    /// <summary>
    /// Where a type info's width or depth comes from (CommonTypeInfoBase.WidthDimensionType /
    /// DepthDimensionType, runtime only). Declared in this namespace so that inside it the name
    /// means this enum and not Revit's dimension style class. Only the value the code names is
    /// listed: the dimension of the element's own family type.
    /// </summary>
    public enum DimensionType
    {
        ByElement = 0
    }
}
