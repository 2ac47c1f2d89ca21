namespace BelveTra.WorkshopDrawings.TextNote
{
    /// <summary>
    /// Text note settings of a measure rule: how notes or tags are placed, and the formula that
    /// gives the note its text.
    /// </summary>
    public class MainTextNoteSettings
    {
        public TextNoteGeneralSettings TextNoteSettings { get; set; } = new TextNoteGeneralSettings();

        public TextNoteFormula.TextNoteFormula Formula { get; set; } = new TextNoteFormula.TextNoteFormula();
    }
}
