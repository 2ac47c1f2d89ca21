using System.Collections.Generic;

namespace BelveTra.Revit.WPFStyles.Base
{
    /// <summary>
    /// Base of the view models behind the suite's windows, keeping the validation error shown for
    /// each property (read by IDataErrorInfo implementations).
    /// </summary>
    public class ViewModelBaseWithUIValidation : ViewModelBase
    {
        protected readonly Dictionary<string, string> _uiErrors = new Dictionary<string, string>();

        public void AddUIValidationError(string propertyName, string error) => _uiErrors[propertyName] = error;

        public void RemoveUIValidationError(string propertyName) => _uiErrors.Remove(propertyName);
    }
}
