/*
 * Adds the chosen text note type, held as a DisplayModel, to the shared text note settings.
 */
using BelveTra.Common.Model;

namespace BelveTra.WorkshopDrawings.TextNote
{
    public class TextNoteGeneralSettings : TextNoteGeneralSettingsBase
    {
        public DisplayModel TextNoteType { get; set; } = new DisplayModel();

    }
}
