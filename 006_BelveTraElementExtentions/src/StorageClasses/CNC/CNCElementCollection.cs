using Autodesk.Revit.DB;

namespace BelveTra.ElementExtentions.StorageClasses.CNC
{
    /// <summary>
    /// CNC identification of framing elements: the "CNC Part Name"/"CNC Part Number" parameter, or the element id where it is blank.
    /// </summary>
    public static class CNCElementCollection
    {
        public static string GetCNCPartNameOrId(Element e) => ValueOrId(e, "CNC Part Name");

        public static string GetCNCPartNumberOrId(Element e) => ValueOrId(e, "CNC Part Number");

        private static string ValueOrId(Element e, string parameterName)
        {
            string value = ElementUtils.ParameterUtilsAc.GetParameterValueString(e, parameterName);
            return string.IsNullOrWhiteSpace(value) ? e.Id.IntegerValue.ToString() : value;
        }
    }
}
