/*
 * Wraps a model for editing. Derived properties read and write through GetValue and SetValue,
 * which reach the model's same-named property by reflection, record the value each property had
 * before its first change, revalidate the whole wrapper and raise property notifications. Nested
 * wrappers added through RegisterComplex count toward IsValid and HasChanges, follow AcceptChanges
 * and RejectChanges, and have their error changes forwarded. Any error change on this wrapper also
 * raises a notification for IsValid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Tracking;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;

public abstract class ModelWrapper<ModelT> : ValidatableObject, IValidatableObject, IRevertibleChangeTracking
{
    private Type _modelType;
    /// <summary>
    /// Keyed by property name, this holds the value each modified property had before its first
    /// change. An entry is removed once the property is set back to that value.
    /// </summary>
    private IDictionary<string, object> _oldValues;
    private List<ValidatableObject> _validatables;
    private List<IRevertibleChangeTracking> _changeTrackings;

    public ModelWrapper(ModelT model)
    {
        if (model is null)
            throw new ArgumentNullException(nameof(model));

        Model = model;
        Initialize();
    }

    public ModelT Model { get; private set; }

    public bool IsValid
    {
        get
        {
            return !HasErrors && !_validatables.Any(w => w.HasErrors);
        }
    }

    public bool HasChanges
    {
        get
        {
            return _oldValues.Count > 0 || _changeTrackings.Any(c => c.HasChanges);
        }
    }

    public void AcceptChanges()
    {
        // Original values are discarded only when this wrapper and its nested wrappers are valid,
        // but nested wrappers are always told to accept.
        if (IsValid)
        {
            _oldValues.Clear();
        }

        foreach (IRevertibleChangeTracking changeTracking in _changeTrackings)
        {
            changeTracking.AcceptChanges();
        }
    }

    public void RejectChanges()
    {
        // Iterates over a copy because SetValue edits _oldValues. Each restore removes its own
        // entry, since the new value then equals the recorded original, and it also revalidates
        // and notifies.
        foreach (var pair in _oldValues.ToList())
            SetValue(pair.Value, pair.Key);

        foreach (IRevertibleChangeTracking changeTracking in _changeTrackings)
            changeTracking.RejectChanges();
    }

    public virtual IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        yield break;
    }

    /// <summary>
    /// A nested error change is re-raised here with an empty property name, which in turn raises
    /// the IsValid notification through the handler added in Initialize.
    /// </summary>
    protected void RegisterComplex<T>(ModelWrapper<T> wrapper)
    {
        _validatables.Add(wrapper);
        _changeTrackings.Add(wrapper);
        wrapper.ErrorsChanged += (s, e) => OnErrorsChanged("");
    }

    /// <summary>
    /// CallerMemberName supplies the calling property's name, so ModelT must have a public property
    /// with that name. Otherwise GetProperty returns null and the next line throws.
    /// </summary>
    protected void SetValue<T>(T value, [CallerMemberName] string propertyName = "")
    {
        PropertyInfo property = _modelType.GetProperty(propertyName);
        T oldValue = (T)property.GetValue(Model);

        // Setting an equal value changes nothing, so no validation or notification follows.
        if (!Equals(value, oldValue))
        {
            SetValue(value, oldValue, property);
            ValidateObject();
            OnPropertyChanged(propertyName);
        }
    }

    private void SetValue(object value, object oldValue, PropertyInfo property)
    {
        property.SetValue(Model, value);

        // Example: Width goes from 10 to 12 and 10 is recorded. Setting 15 keeps 10. Setting 10
        // again removes the entry, so HasChanges can become false.
        if (_oldValues.ContainsKey(property.Name))
        {
            if (Equals(_oldValues[property.Name], value))
            {
                _oldValues.Remove(property.Name);
            }
        }
        else
        {
            _oldValues[property.Name] = oldValue;
        }
    }

    protected T GetValue<T>([CallerMemberName] string propertyName = "")
    {
        PropertyInfo property = _modelType.GetProperty(propertyName);
        return (T)property.GetValue(Model);
    }

    private void ValidateObject()
    {
        // Every set clears all errors and rebuilds them from this wrapper's annotations and
        // Validate. Passing true validates every property, not only the one just changed.
        ClearErrors();
        List<ValidationResult> results = new List<ValidationResult>();
        ValidationContext context = new ValidationContext(this);

        Validator.TryValidateObject(this, context, results, true);

        if (results.Any())
        {
            IEnumerable<string> propertyNames = results.SelectMany(r => r.MemberNames).Distinct();
            foreach (string propertyName in propertyNames)
            {
                // Only results that name members become keys, so results without member names are
                // never stored.
                _errors[propertyName] = results.Where(r => r.MemberNames.Contains(propertyName))
                    .Select(r => r.ErrorMessage)
                    .Distinct()
                    .ToList();
                
                OnErrorsChanged(propertyName);
            }
        }
    }

    private void ClearErrors()
    {
        foreach (string propName in _errors.Keys.ToList())
        {
            _errors.Remove(propName);
            OnErrorsChanged(propName);
        }
    }

    private void Initialize()
    {
        _oldValues = new Dictionary<string, object>();
        _modelType = typeof(ModelT);
        _validatables = new List<ValidatableObject>();
        _changeTrackings = new List<IRevertibleChangeTracking>();
        // Any error change, including ones forwarded from nested wrappers, also tells bindings
        // that IsValid may have changed.
        ErrorsChanged += (s, e) => OnPropertyChanged(nameof(IsValid));
    }
}
