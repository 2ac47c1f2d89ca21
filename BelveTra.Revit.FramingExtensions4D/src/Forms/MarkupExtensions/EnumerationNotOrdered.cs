/*
 * Works like the sorted enum-to-list markup extension, but keeps the order in which Enum.GetValues
 * yields the values. Labels come only from a DescriptionAttribute, with the member name as
 * fallback and no localization lookup.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions
{
  public class EnumerationNotOrdered : MarkupExtension
  {
    private Type _enumType;

    public EnumerationNotOrdered(Type enumType)
    {
      if (enumType == null)
        throw new ArgumentNullException(nameof (enumType));
      this.EnumType = enumType;
    }

    public Type EnumType
    {
      get
      {
        return this._enumType;
      }
      private set
      {
        if (this._enumType == value)
          return;
        // A Nullable enum passes through its underlying type; the original type is what gets
        // stored.
        Type underlyingType = Nullable.GetUnderlyingType(value) ?? value;
        if (!underlyingType.IsEnum)
          throw new ArgumentException("Type must be an Enum.");
        this._enumType = value;
      }
    }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var enumValues = Enum.GetValues(EnumType);

            // There is no OrderBy, so items follow the order of their underlying values rather
            // than their labels.
            return (from object enumValue in enumValues
                    select new EnumerationMember
                    {
                        Value = enumValue,
                        Description = GetDescription(enumValue)
                    }).ToArray();
        }

        private string GetDescription(object enumValue)
        {
            var descriptionAttribute = EnumType
              .GetField(enumValue.ToString())
              .GetCustomAttributes (typeof (DescriptionAttribute), false)
              .FirstOrDefault() as DescriptionAttribute;

            // Members without the attribute show their declared name.
            return descriptionAttribute != null
                ? descriptionAttribute.Description
                : enumValue.ToString();
        }

        public class EnumerationMember
    {
      public string Description { get; set; }

      public object Value { get; set; }
    }
  }
}
