using Autodesk.Revit.DB;

namespace BelveTra.WorkshopDrawings.TextNote.TextNotePossition;

/// <summary>
/// Tells where and how the note of a dimension is placed for a simple position.
/// </summary>
public interface ITextNotePossitionStrategy
{
    XYZ GetTextNotePositionOrigin(Dimension dimension, PositionType simplifiedPosition);
    XYZ TextNodeUnderlineStartPossition(Dimension dimension, PositionType simplifiedPosition);
    TextAlignFlags GetTextNoteTextAlignment(PositionType simplifiedPosition);
    XYZ GetTextNoteLineDirection(PositionType simplifiedPosition);
}
