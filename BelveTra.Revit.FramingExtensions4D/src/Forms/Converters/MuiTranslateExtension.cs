/*
 * XAML markup extension that returns a localized string from Localization, looked up by Key, with
 * an optional DefaultValue passed to the lookup and Postfix appended to the result.
 */
using System;
using System.Windows.Markup;
using Ac.Mui;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters;

public class MuiTranslateExtension : MarkupExtension
{
    private string _key;
    private string _defaultValue;
    [ConstructorArgument("defaultValue")]
    public string DefaultValue
    {
        get => _defaultValue;
        set => _defaultValue = value;
    }

    /// <summary>
    /// Starts empty, so appending it adds nothing when Postfix is not set.
    /// </summary>
    private string _postfix = "";

    public MuiTranslateExtension()
    {
    }

    public MuiTranslateExtension(string key, string defaultValue)
    {
        _key = key;
        _defaultValue = defaultValue;
    }

    [ConstructorArgument("key")]
    public string Key
    {
        get => _key;
        set => _key = value;
    }

    [ConstructorArgument("postfix")]
    public string Postfix
    {
        get => _postfix;
        set => _postfix = value;
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        // The two-argument overload is used when a default value exists; otherwise only the key is
        // passed.
        return _defaultValue is not null 
            ? (Localization.GetString(_key, _defaultValue) + _postfix) 
            : (Localization.GetString(_key) + _postfix);
    }
}
