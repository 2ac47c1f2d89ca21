/*
 * Exposes text note general settings to the UI through its wrapper base class, declaring no
 * members of its own.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ModelWrappers.TextNote;
using BelveTra.WorkshopDrawings.TextNote;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels.TextNotes
{
    public class TextNoteGeneralSettingsViewModel : TextNoteGeneralSettingsWrapper
    {
        /// <summary>
        /// Both arguments go unchanged to the base constructor.
        /// </summary>
        public TextNoteGeneralSettingsViewModel(TextNoteGeneralSettings model, bool displayFullTextNoteSetting)
            :base(model, displayFullTextNoteSetting)
        {
        }
    }
}
