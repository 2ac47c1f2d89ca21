namespace BelveTra.Revit.FramingExtensions4D.Classes.Split.PlateSplit
{
    /// <summary>
    /// Names of the plate lengthening parameters that steel plate families carry.
    /// </summary>
    public static class BuiltInParameterEx
    {
        public static string VELTERO_PLATE_LENGTHEN_START => GLOBAL_PARAMETERS.BEAM_LENGTHEN_START_METAL;
        public static string VELTERO_PLATE_LENGTHEN_END => GLOBAL_PARAMETERS.BEAM_LENGTHEN_END_METAL;
    }
}
