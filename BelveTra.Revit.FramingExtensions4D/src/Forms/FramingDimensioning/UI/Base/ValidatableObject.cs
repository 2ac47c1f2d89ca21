/*
 * Stores validation messages per property name and exposes them through INotifyDataErrorInfo so
 * WPF bindings can display them and react to changes. Derived classes fill _errors and call
 * OnErrorsChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base
{
    public class ValidatableObject : ObservableObject, INotifyDataErrorInfo
    {
        protected IDictionary<string, IEnumerable<string>> _errors;

        public ValidatableObject()
        {
            _errors = new Dictionary<string, IEnumerable<string>>();
        }

        public bool HasErrors
        {
            get
            {
                // True while any property has an entry, even if its list is empty.
                return _errors.Count > 0;
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // An unknown name returns an empty sequence, while a null name makes ContainsKey
            // throw.
            if (!_errors.ContainsKey(propertyName))
            {
                return Enumerable.Empty<string>();
            }

            return _errors[propertyName];
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public void OnErrorsChanged(string propertyName)
        {
            if (ErrorsChanged is not null)
            {
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }
    }
}
