using BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands.OrientationForm;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions {
    /// <summary>
    /// Builds dropdown items sorted by their displayed text, so list order follows the label, not
    /// the enum values.
    /// </summary>
    public class MultilangEnumerationExtensionOrdered : MarkupExtension
    {
        private Type _enumType;

        /// <summary>
        /// Конструктор расширения разметки
        /// </summary>
        /// <param name="enumType">Тип перечисления</param>
        public MultilangEnumerationExtensionOrdered( Type enumType )
        {
            if ( enumType == null )
                throw new ArgumentNullException( "enumType" );

            EnumType = enumType;
        }


        /// <summary>
        /// Тип перечисления
        /// </summary>
        public Type EnumType
        {
            get { return _enumType; }
            private set
            {
                if (_enumType == value)
                    return;

                var enumType = Nullable.GetUnderlyingType(value) ?? value;

                if (enumType.IsEnum == false)
                    throw new ArgumentException("Type must be an Enum.");

                _enumType = value;
            }
        }


        public string GetMultilanguageString(object enumValue)
        {
            if (enumValue != null)
            {
                FieldInfo field = enumValue.GetType().GetField(enumValue.ToString());
                if (field != null)
                {
                    LocalizedAttribute[] attributes = (LocalizedAttribute[])field.GetCustomAttributes(typeof(LocalizedAttribute), false);
                    // Falls back to the member name when the Localized attribute is absent or its
                    // description is empty.
                    return attributes.Length > 0 && !string.IsNullOrEmpty(attributes[0].Description) ? attributes[0].Description : enumValue.ToString();
                }
            }
            // Reached only for null input or a value with no matching field, such as a combined
            // flags value.
            return string.Empty;
        }

        /// <summary>
        /// При реализации в производном классе возвращает объект, установленный в качестве целевого
        /// значения свойства для этого расширения разметки.
        /// </summary>
        /// <returns>
        /// Значение, которое следует присвоить свойству, в котором установлено расширение разметки.
        /// </returns>
        /// <param name="serviceProvider">Поставщик служб, способных предоставить контекстные службы для этого расширения.</param>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            Array enumValues = Enum.GetValues(EnumType);

            return (from object enumValue in enumValues
                    select
                        new EnumerationMember
                        {
                            Value = enumValue,
                            Description = GetMultilanguageString(enumValue)
                        }).
                OrderBy(x => x.Description).ToArray();
        }

        /// <summary>
        /// Класс описывает один элемент списка с двумя атрибутами - значение и описание
        /// </summary>
        public class EnumerationMember
        {
            /// <summary>
            /// Описание элемента
            /// </summary>
            public string Description { get; set; }

            /// <summary>
            /// Собственно значение
            /// </summary>
            public object Value { get; set; }
        }
    }
}
