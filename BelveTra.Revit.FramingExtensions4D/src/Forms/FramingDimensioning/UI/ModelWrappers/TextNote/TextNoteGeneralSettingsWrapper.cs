using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;
using BelveTra.WorkshopDrawings.TextNote;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ModelWrappers.TextNote
{
    /// <summary>
    /// Exposes a TextNoteGeneralSettings through ModelWrapper; displayFullTextNoteSetting is
    /// taken as MeasureConfigurationWrapper takes its displayFullTextNote.
    /// </summary>
    public class TextNoteGeneralSettingsWrapper : ModelWrapper<TextNoteGeneralSettings>
    {
        public TextNoteGeneralSettingsWrapper(TextNoteGeneralSettings model, bool displayFullTextNoteSetting) : base(model)
        {
        }
    }
}
