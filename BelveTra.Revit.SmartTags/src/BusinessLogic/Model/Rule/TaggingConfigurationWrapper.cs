/*
 * Wraps a TaggingConfiguration and exposes a Name property whose reads and writes both go through
 * the base ModelWrapper's GetValue and SetValue.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;

using Prism.Events;

namespace BelveTra.Revit.SmartTags.BusinessLogic.Model.Rule
{
    /// <summary>
    /// ChangeTaggingConfiguration reads Name to remember the last selected configuration.
    /// </summary>
    public class TaggingConfigurationWrapper : ModelWrapper<TaggingConfiguration>
    {
        public TaggingConfigurationWrapper(TaggingConfiguration m) : base(m)
        {
        }

        /// <summary>
        /// Neither GetValue nor SetValue is given a key here, so ModelWrapper decides which stored
        /// value Name maps to.
        /// </summary>
        public string Name
        {
            get => GetValue<string>();
            set => SetValue(value);
        }
    }
}
