namespace BelveTra.WorkshopDrawings.TextNote
{
    /// <summary>
    /// Where a text note sits against its underline: AboveLine moves the text onto the line,
    /// CenterToLine keeps the note centred on it.
    /// </summary>
    public enum TextNotePosition
    {
        CenterToLine,
        AboveLine
    }
}
