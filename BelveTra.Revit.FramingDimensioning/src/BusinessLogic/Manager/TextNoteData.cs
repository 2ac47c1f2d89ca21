/*
 * Pairs a text note's text with its main settings; the parameterless constructor leaves both null.
 */
using BelveTra.WorkshopDrawings.TextNote;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;
public class TextNoteData
{
    public TextNoteText TextNoteText { get; set; }
    public MainTextNoteSettings MainTextNoteSettings { get; set; }
    public TextNoteData(TextNoteText textNoteText, MainTextNoteSettings mainTextNoteSettings)
    {
        TextNoteText = textNoteText;
        MainTextNoteSettings = mainTextNoteSettings;
    }
    public TextNoteData()
    {

    }
}
