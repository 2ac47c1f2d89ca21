using System;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ModelWrappers
{
    /// <summary>
    /// Exposes a MeasureConfiguration to the configuration tree through ModelWrapper, so a rename
    /// can be kept or undone.
    /// </summary>
    public class MeasureConfigurationWrapper : ModelWrapper<MeasureConfiguration>
    {
        public MeasureConfigurationWrapper(MeasureConfiguration model, bool displayFullTextNote) : base(model)
        {
        }

        public Guid ID
        {
            get => GetValue<Guid>();
            set => SetValue(value);
        }

        public string Name
        {
            get => GetValue<string>();
            set => SetValue(value);
        }
    }
}
