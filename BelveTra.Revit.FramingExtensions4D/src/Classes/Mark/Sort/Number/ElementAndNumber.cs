using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort.Number
{
    /// <summary>
    /// A frame element and the sequence number it gets.
    /// </summary>
    public class ElementAndNumber
    {
        public Element Element { get; }

        public int Number { get; }

        public ElementAndNumber(Element element, int number)
        {
            Element = element;
            Number = number;
        }
    }
}
