namespace BelveTra.Revit.Extentions.InsertElements
{
    /// <summary>
    /// An entry of the VB insertion rules' list (ElementInserRules.Rules); nothing reads its members.
    /// </summary>
    public class Rule
    {
    }
}
