/*
 * Carries everything TextNoteManager.CreateTextNote needs to place and record one note: origin,
 * underline start and direction, offset, text, alignment, rotation and simplified position.
 */
using Autodesk.Revit.DB;
using BelveTra.WorkshopDrawings.TextNote.TextNotePossition;

namespace BelveTra.WorkshopDrawings.TextNote
{
    public class TextNoteCreationData
    {
        public XYZ Possition { get; set; }
        public XYZ TextNodeUnderlineStartPossition { get; set; }
        public XYZ TextNodeUnderlineDirection { get; set; }
        public double Offset { get; set; }
        public string Text { get; set; }
        public TextAlignFlags Alignment { get; set; }
        public double Rotation { get; set; }
        public PositionType SimplifiedPosition { get; set; }
    }
}
