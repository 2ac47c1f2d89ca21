namespace BelveTra.Revit.Extentions.InsertElements.ByCategory.Interfaces
{
    /// <summary>
    /// An insertion rule made by RulesMain for the rule of a family type: Execute places the type
    /// at the related elements and tells whether it succeeded.
    /// </summary>
    public interface IRule
    {
        bool Execute();
    }
}
