/*
 * Pairs a Revit element with a text message; the constructor stores both values exactly as given,
 * without checks.
 */
namespace BelveTra.ElementUtils.StorageClasses
{
    using Autodesk.Revit.DB;

    public class ElementAndMessage
    {
        public string Message { get; set; }

        public Element oElement { get; set; }

        public ElementAndMessage(string message, Element element)
        {
            this.Message = message;
            this.oElement = element;
        }
    }
}
