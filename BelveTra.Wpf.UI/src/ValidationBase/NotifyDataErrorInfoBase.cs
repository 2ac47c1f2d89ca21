/*
 * Base for view models that report validation errors. Derived classes fill Errors, a list of
 * messages per property name, and raise OnErrorsChanged so that bindings query GetErrors again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BelveTra.Wpf.UI.Base;

namespace BelveTra.Wpf.UI.ValidationBase
{
  public class NotifyDataErrorInfoBase : BindableBase, INotifyDataErrorInfo
  {
    protected readonly Dictionary<string, List<string>> Errors;

    protected NotifyDataErrorInfoBase()
    {
      this.Errors = new Dictionary<string, List<string>>();
    }

    public bool HasErrors
    {
      // True whenever any key exists, even if its message list is empty.
      get => this.Errors.Any();
    }

    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

    public IEnumerable GetErrors(string propertyName)
    {
      return null != propertyName && Errors.ContainsKey(propertyName)
        ? Errors[propertyName]
        : Enumerable.Empty<string>();
    }

    protected virtual void OnErrorsChanged(string propertyName)
    {
      ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
    }

    protected void ClearErrors()
    {
      // The keys are copied first because removing entries while enumerating the dictionary would
      // throw. One ErrorsChanged fires for each cleared property.
      foreach (var propName in this.Errors.Keys.ToList())
      {
        this.Errors.Remove(propName);
        OnErrorsChanged(propName);
      }
    }
  }
}
