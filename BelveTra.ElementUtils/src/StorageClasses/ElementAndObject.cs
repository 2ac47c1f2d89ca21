/*
 * Holds a Revit element together with an arbitrary value in public fields; the empty constructor
 * leaves both null, and the other stores them unchanged.
 */
namespace BelveTra.ElementUtils.StorageClasses
{
    using Autodesk.Revit.DB;

    public class ElementAndObject
    {
        #region Public fields

        public Element Element;
        public object Value;

        #endregion Public fields

        #region ctors

        public ElementAndObject()
        {
        }

        public ElementAndObject(Element element, object value)
        {
            this.Element = element;
            this.Value = value;
        }

        #endregion ctors
    }
}
