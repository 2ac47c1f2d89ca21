namespace BelveTra.Revit.Extentions.Common.InterferenceCheck.WithTable
{
    /// <summary>
    /// An interference check whose clashes are shown in the element browser's table (the runs of
    /// this namespace); the same check as the one of the interference check form.
    /// </summary>
    public interface IInterferenceRun : Utilities.InterferenceCheckInterferenceRun.IInterferenceRun
    {
    }
}
