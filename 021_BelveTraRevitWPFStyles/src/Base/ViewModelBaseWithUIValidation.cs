namespace BelveTra.Revit.WPFStyles.Base
{
    /// <summary>
    /// Base of the view models behind the suite's windows; callers use only its BindableBase part.
    /// </summary>
    public class ViewModelBaseWithUIValidation : BindableBase
    {
    }
}
