/*
 * Builds the list behind a WPF markup extension that turns an enum type into value/description
 * pairs sorted by description. The constructor checks the type through the private EnumType
 * setter. ProvideValue then goes through every value, and GetDescription picks each label from a
 * DescriptionAttribute, then from LocalizedEnum, then from the member name.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions
{
  public class EnumerationExtension : MarkupExtension
  {
        private Type _enumType;

        public EnumerationExtension(Type enumType)
        {
            if (enumType == null) {
                throw new ArgumentNullException("enumType");
            }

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
                // Skips the check when the same type is set again; on construction the field is
                // still null, so the check below always runs there.
                if (this._enumType == value) {
                    return;
                }

                // A Nullable of an enum passes this test through its underlying type, but the type
                // is stored as passed.
                Type enumType = Nullable.GetUnderlyingType(value) ?? value;

                if (enumType.IsEnum == false) {
                    throw new ArgumentException("Type must be an Enum.");
                }

                this._enumType = value;
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            Array enumValues = Enum.GetValues(EnumType);

            EnumerationMember[] result = (from object enumValue in enumValues
                                          select new EnumerationMember {
                Value = enumValue,
                Description = GetDescription(enumValue),
            }).OrderBy(x => x.Description).ToArray();

            return result;
        }

        private string GetDescription(object enumValue)
        {
            DescriptionAttribute descriptionAttribute = EnumType
                .GetField(enumValue.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;

            if (descriptionAttribute != null) {
                return descriptionAttribute.Description;
            } else {
                // Reached only when there is no DescriptionAttribute. An empty or null result
                // falls through to the member name, so a plain member Left is shown as "Left".
                var localizedEnum = new LocalizedEnum((enumValue.GetType()));
                var description = localizedEnum.GetMultilanguageString(enumValue);
                if(!string.IsNullOrEmpty(description))
                {
                    return description;
                }
            }
            return enumValue.ToString();
        }

        public class EnumerationMember {

            public string Description { get; set; }

            public object Value { get; set; }
        }
    }
}
