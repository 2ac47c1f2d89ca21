/*
 * Pairs a parameter, held as a DisplayModel that starts empty, with a text string.
 */
using BelveTra.Common.Model;

namespace BelveTra.WorkshopDrawings.TextNote
{
    public class TextNoteText
    {
        public DisplayModel Parameter { get; set; } = new DisplayModel();

        public TextNoteText()
        {
        }

        public string Text { get; set; }
    }
}
