/*
 * A markup extension that produces, for an enum type, an array of EnumerationMember pairs of value
 * and display text, for binding as an items source. The text comes from the virtual
 * GetMultilanguageString, which MultilangEnumerationExtensionSecondary overrides to read
 * LocalizedAttributeSecondary instead. Members with blank text can be skipped, and the result can
 * be sorted by text. The item list is built fresh on each ProvideValue call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Markup;
using System.Reflection;
using System.Linq;
using BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands.OrientationForm;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.WPFStyles.Attributes;

namespace BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions
{
    public class MultilangEnumerationExtension : MarkupExtension
    {
        public bool SkipItemsWithNoTranslation { get; set; }
        public bool TryToGetLocalTranslation { get; set; } = true;
        /// <summary>
        /// isOrdered is fixed at construction. A null enumType throws before any type check runs.
        /// </summary>
        public MultilangEnumerationExtension(Type enumType, bool isOrdered = false)
        {
            if (enumType == null)
            {
                throw new ArgumentNullException("enumType");
            }

            this.EnumType = enumType;
            this._isOrdered = isOrdered;
        }

        public Type EnumType
        {
            get
            {
                return this._enumType;
            }

            // Accepts nullable enums: Nullable.GetUnderlyingType unwraps a type such as Side? to
            // Side for the IsEnum check. The stored type is still the value as given.
            private set
            {
                if (this._enumType == value)
                {
                    return;
                }

                var enumType = Nullable.GetUnderlyingType(value) ?? value;

                if (enumType.IsEnum == false)
                {
                    throw new ArgumentException("Type must be an Enum.");
                }

                this._enumType = value;
            }
        }

        /// <summary>
        /// Returns the Ac.Mui translation of the first LocalizedAttribute's key when
        /// TryToGetLocalTranslation is set and that translation is not blank. Otherwise it returns
        /// that attribute's Description, or an empty string. Unlike MultilangEnumerationConv, it
        /// never falls back to the member name.
        /// </summary>
        public virtual string GetMultilanguageString(object enumValue)
        {
            if (enumValue != null)
            {
                var field = enumValue.GetType().GetField(enumValue.ToString());
                if (field != null)
                {
                    var attributes = (LocalizedAttribute[])field.GetCustomAttributes(typeof(LocalizedAttribute), false);
                    if(attributes.Length != 0 && TryToGetLocalTranslation && !string.IsNullOrWhiteSpace(Ac.Mui.Localization.GetString(attributes[0].Key)))
                    {
                        return Ac.Mui.Localization.GetString(attributes[0].Key);
                    }    
                    return attributes.Length > 0 && !string.IsNullOrEmpty(attributes[0].Description) ? attributes[0].Description : string.Empty;
                }
            }

            return string.Empty;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            Array enumValues = Enum.GetValues(this.EnumType);
            List<EnumerationMember> enumerationMembers = new List<EnumerationMember>();
            string translation;
            foreach(var item in enumValues)
            {
                translation = GetMultilanguageString(item);
                // With SkipItemsWithNoTranslation set, members whose text is empty or whitespace
                // are left out. Otherwise they are listed with that text, which may be empty.
                if(SkipItemsWithNoTranslation && string.IsNullOrWhiteSpace(translation))
                {

                }
                else
                    enumerationMembers.Add(new EnumerationMember()
                    {
                        Value = item,
                        Description = GetMultilanguageString(item)
                    });
            }
                

            // Unordered output keeps the order of Enum.GetValues, which is sorted by underlying
            // value rather than by declaration order.
            if(!_isOrdered)
            return enumerationMembers.ToArray();

            // Sorts by display text using the current culture's string comparison. For example,
            // "Beam" and "Alpha" come out as "Alpha", "Beam".
            return enumerationMembers.OrderBy(x => x.Description).ToArray();

        }

        private Type _enumType;
        private readonly bool _isOrdered;
        /// <summary>
        /// Value holds the boxed enum member, and Description holds the text chosen for it.
        /// </summary>
        public class EnumerationMember
        {
            public string Description { get; set; }

            public object Value { get; set; }
        }
    }

    /// <summary>
    /// Reads only the Description of LocalizedAttributeSecondary, so TryToGetLocalTranslation has
    /// no effect here. Its constructor passes no isOrdered, so the result keeps value order.
    /// </summary>
    public class MultilangEnumerationExtensionSecondary : MultilangEnumerationExtension
    {
        public MultilangEnumerationExtensionSecondary(Type enumType): base(enumType) { }
        public override string GetMultilanguageString(object enumValue)
        {
            if (enumValue != null)
            {
                var field = enumValue.GetType().GetField(enumValue.ToString());
                if (field != null)
                {
                    var attributes = (LocalizedAttributeSecondary[])field.GetCustomAttributes(typeof(LocalizedAttributeSecondary), false);
                    return attributes.Length > 0 && !string.IsNullOrEmpty(attributes[0].Description) ? attributes[0].Description : string.Empty;
                }
            }

            return string.Empty;
        }
    }
}
