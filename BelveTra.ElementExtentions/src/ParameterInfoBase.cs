using Autodesk.Revit.DB;

namespace BelveTra.ElementExtentions
{
    /// <summary>
    /// What is needed to find or create a parameter: its name, data type and group, whether it sits on
    /// instances or types, and for a shared parameter its GUID, group and shared parameter file.
    /// </summary>
    public class ParameterInfoBase
    {
        public string Name { get; set; }
        public ForgeTypeId ParameterType { get; set; }
        public ForgeTypeId ParameterGroup { get; set; }
        public bool Instance { get; set; }
        public string SharedGUID { get; set; }
        public string SharedGroupOwner { get; set; }
        public string SharedParametersFilePath { get; set; }

        public string GetName() => Name;
    }
}
