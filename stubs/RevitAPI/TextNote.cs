// Stand-in for the Revit host (RevitAPI): text notes and their types. TextNote.Create adds a note
// with its text, position and type to a view; the alignment flags are the legacy (pre-2021) ones.
using System;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Text notes and their types. Create only copies its arguments onto a new note. Unlike Revit,
    /// which throws in both cases, it accepts an invalid TypeId and runs with no open transaction.
    /// </summary>
    [Flags]
    public enum TextAlignFlags
    {
        TEF_ALIGN_TOP = 0,
        TEF_ALIGN_LEFT = 1,
        TEF_ALIGN_RIGHT = 2,
        TEF_ALIGN_CENTER = 4,
        TEF_ALIGN_MIDDLE = 8,
        TEF_ALIGN_BOTTOM = 16
    }

    public class TextNoteType : ElementType
    {
        public TextNoteType(Document document) : base(document) { }
    }

    public enum HorizontalTextAlignment { Left = 0, Center = 1, Right = 2 }

    public class TextNoteOptions
    {
        public HorizontalTextAlignment HorizontalAlignment { get; set; }
        public double Rotation { get; set; }
        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;
    }

    public class TextNote : Element
    {
        private TextNote(Document document, ElementId viewId, XYZ position, string text, TextNoteOptions options) : base(document)
        {
            OwnerViewId = viewId;
            Category = Category.GetCategory(document, BuiltInCategory.OST_TextNotes);
            Coord = position;
            Text = text;
            TypeId = options.TypeId;
            HorizontalAlignment = options.HorizontalAlignment;
            Rotation = options.Rotation;
        }

        public static TextNote Create(Document document, ElementId viewId, XYZ position, string text, TextNoteOptions options) =>
            new TextNote(document, viewId, position, text, options);

        public XYZ Coord { get; set; }
        public HorizontalTextAlignment HorizontalAlignment { get; set; }
        public double Rotation { get; }
        public string Text { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public TextNoteType TextNoteType => Document.GetElement(TypeId) as TextNoteType;
    }
}
