namespace BelveTra.Revit.WPFStyles.Base
{
    /// <summary>
    /// Base of the view models behind the suite's windows; callers use only its ViewModelBase part.
    /// </summary>
    public class ViewModelBaseWithUIValidation : ViewModelBase
    {
    }
}
