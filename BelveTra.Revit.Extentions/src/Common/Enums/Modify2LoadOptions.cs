namespace BelveTra.Revit.Extentions.Common.Enums
{
    // How the Modify elements browser loads its elements; Partial is checked by MODIFY2_TEST.
    public enum Modify2LoadOptions
    {
        Undefined,
        Partial
    }
}
