/*
 * Exposes a TextNoteText model to the dialog through the ModelWrapper base, so its parameter
 * choice and its text are read and written only through the base GetValue and SetValue calls, with
 * no fields of its own.
 */
using BelveTra.Common.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;
using BelveTra.WorkshopDrawings.TextNote;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ModelWrappers.TextNote
{
    public class TextNoteTextWrapper : ModelWrapper<TextNoteText>
    {
        public TextNoteTextWrapper(TextNoteText model) : base(model)
        {
        }

        public DisplayModel Parameter
        {
            get => GetValue<DisplayModel>();
            set => SetValue(value);
        }

        public string Text
        {
            get => GetValue<string>();
            set => SetValue(value);
        }
    }
}
