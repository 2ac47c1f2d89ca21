/*
 * A DescriptionAttribute whose text is looked up by key through Ac.Mui localization each time it
 * is read.
 */
using System.ComponentModel;
using Ac.Mui;

namespace BelveTra.CommonControls.HelperClasses
{
    public class LocalizedAttribute : DescriptionAttribute
    {
        private string _defaultValue;
        
        public LocalizedAttribute(string displayNameKey, string defaultValue) 
            : base(displayNameKey)
        {
            _defaultValue = defaultValue;
        }

        /// <summary>
        /// DescriptionValue holds the key that was given to the base constructor.
        /// </summary>
        public override string Description => Ac.Mui.Localization.GetString(DescriptionValue, _defaultValue);
    }
}
