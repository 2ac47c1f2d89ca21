namespace BelveTra.Revit.Extentions.Forms
{
    /// <summary>
    /// Names of the window assemblies: the prefix of their family and type names and the
    /// parameter that holds the id of a window's assembly type.
    /// </summary>
    public static class WindowsAssemblyName
    {
        public const string AssemblyNameConst = "WindowAssembly";
        public const string AssemblyParameterName = "WindowAssemblyId";
    }

    /// <summary>The same for door assemblies.</summary>
    public static class DoorAssemblyName
    {
        public const string AssemblyNameConst = "DoorAssembly";
        public const string AssemblyParameterName = "DoorAssemblyId";
    }
}
