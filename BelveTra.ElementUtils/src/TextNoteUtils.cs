/*
 * Creates Revit text notes and reads text note types, including turning a type's font parameters
 * into a GDI Font for measuring rendered text size. NewTextNote maps legacy TextAlignFlags to a
 * horizontal alignment and falls back to the document's default text note type when none is given.
 * GetFont and GetTextWidth are meant to be used together: build a Font from a type, then measure a
 * string with it. Failures are swallowed and surface as null or empty results.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;

using Element = Autodesk.Revit.DB.Element;
using View = Autodesk.Revit.DB.View;

namespace BelveTra.ElementUtils
{
    public class TextNoteUtils
    {
        public static bool InsertTextNotesBy2016Methods = true;

        /// <summary>
        /// Creates and inserts TextNote
        /// </summary>
        public static TextNote NewTextNote(Document doc, View view, XYZ origin, TextAlignFlags textAlign, string strText, TextNoteType textNoteType, double rotation = 0.0)
        {
            // Returns null when creation fails, for example on a null view or an invalid type id.
            TextNote result = null;

            try
            {
                TextNoteOptions opts = new TextNoteOptions()
                {
                    HorizontalAlignment = ConverToHorizontalTextAlignment(textAlign),
                    Rotation = rotation,
                };

                if (textNoteType != null)
                {
                    opts.TypeId = textNoteType.Id;
                }
                else
                {
                    opts.TypeId = doc.GetDefaultElementTypeId(ElementTypeGroup.TextNoteType);
                }

                result = TextNote.Create(doc, view.Id, origin, strText, opts);
            }
            catch { }

            return result;

        }

        private static HorizontalTextAlignment ConverToHorizontalTextAlignment(TextAlignFlags textAlign)
        {
            HorizontalTextAlignment result = HorizontalTextAlignment.Left;

            try
            {
                // Only the horizontal flags are considered; vertical flags (top, bottom, middle) are
                // ignored. Values with no horizontal flag fall to the default and stay Left.
                switch (textAlign & (TextAlignFlags.TEF_ALIGN_LEFT | TextAlignFlags.TEF_ALIGN_CENTER | TextAlignFlags.TEF_ALIGN_RIGHT))
                {
                    case TextAlignFlags.TEF_ALIGN_RIGHT:
                        result = HorizontalTextAlignment.Right;
                        break;
                    case TextAlignFlags.TEF_ALIGN_LEFT:
                        result = HorizontalTextAlignment.Left;
                        break;
                    case TextAlignFlags.TEF_ALIGN_CENTER:
                        result = HorizontalTextAlignment.Center;
                        break;
                    default:
                        break;
                }
            }
            catch
            {
                result = HorizontalTextAlignment.Left;
            }

            return result;
        }

        /// <summary>
        /// Extract a GDI font object from the specified font element
        /// </summary>
        /// <returns></returns>
        public static Font GetFont(Element tnt)
        {
            Font font = null;

            try
            {

                string font_name = ParameterUtilsAc.GetParameterValueString(tnt, BuiltInParameter.TEXT_FONT);
                double text_size = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(tnt, BuiltInParameter.TEXT_SIZE);
                // Revit stores text size in feet, so multiplying by 12 gives inches to match
                // GraphicsUnit.Inch below. For example, a size of 0.0078125 ft becomes 0.09375 in.
                double em_height = text_size * 12.0;

                // A blank font name or the literal "Revittext" is replaced with Arial, so the GDI
                // Font is built from a named face rather than a blank one.
                if (string.IsNullOrWhiteSpace(font_name) || font_name == "Revittext")
                {
                    font_name = "Arial";
                }


                FontStyle fontStyle = FontStyle.Regular;

                bool isBold = ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(tnt, BuiltInParameter.TEXT_STYLE_BOLD);
                bool isItalic = ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(tnt, BuiltInParameter.TEXT_STYLE_ITALIC);
                bool isUnderlined = ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(tnt, BuiltInParameter.TEXT_STYLE_UNDERLINE);

                // Style flags are OR-ed together, so a bold italic type yields FontStyle.Bold |
                // FontStyle.Italic.
                if (isBold)
                {
                    fontStyle |= FontStyle.Bold;
                }
                if (isItalic)
                {
                    fontStyle |= FontStyle.Italic;
                }
                if (isUnderlined)
                {
                    fontStyle |= FontStyle.Underline;
                }

                font = new Font(font_name, (float)em_height, fontStyle, GraphicsUnit.Inch);
            }
            catch { }



            // Null if any parameter read or the Font constructor throws.
            return font;
        }


        public static SizeF GetTextWidth(Font font, string text)
        {
            // TextRenderer.MeasureText returns an integer Size in pixels, which converts to SizeF.
            // It gives both width and height, not only width.
            return TextRenderer.MeasureText(text, font);
        }


        public static List<TextNoteType> GetAllTextNoteTypes(Document doc)
        {
            List<Element> el = CollectorUtils.GetElementTypesOfClass(doc, typeof(TextNoteType));
            List<TextNoteType> tnts = new List<TextNoteType>();

            if (el != null && el.Count > 0)
            {
                try
                {
                    // If any collected element fails the cast, the exception is swallowed and the
                    // empty list from above is returned.
                    tnts = el.Cast<TextNoteType>().ToList();
                }
                catch { }
            }

            return tnts;

        }


        /// <summary>
        /// Despite the name, returns text note types, not fonts. The foreach casts each collected
        /// element to TextNoteType, and Contains skips entries equal to one already added.
        /// </summary>
        public static List<TextNoteType> CollectAllFonts(Document document)
        {
            List<TextNoteType> result = new List<TextNoteType>();

            try
            {
                FilteredElementCollector collector = new FilteredElementCollector(document);
                IList<Element> fonts = collector.OfClass(typeof(TextNoteType)).ToElements();

                foreach (TextNoteType type in fonts)
                {
                    if (!result.Contains(type))
                    {
                        result.Add(type);
                    }
                }
            }
            catch { }

            return result;
        }
    }
}
