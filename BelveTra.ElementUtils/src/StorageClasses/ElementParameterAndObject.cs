namespace BelveTra.ElementUtils.StorageClasses
{
    using Autodesk.Revit.DB;

    /// <summary>
    /// Provides storage for element, parameter and object.
    /// </summary>
    public class ElementParameterAndObject
    {
        #region Public fields

        /// <summary>
        /// Public fields hold references as given; nothing checks that Param belongs to Element.
        /// </summary>
        public Element Element;
        public Parameter Param;
        public object Value;

        #endregion Public fields

        #region ctors

        /// <summary>
        /// Leaves every field null.
        /// </summary>
        public ElementParameterAndObject()
        {
        }

        /// <summary>
        ///  Create an instance of ElementParameterAndObject class for pair element/parameter with the supplied object.
        /// </summary>
        /// <param name="element">Element to store.</param>
        /// <param name="param">Parameter to store.</param>
        /// <param name="value">Object to store.</param>
        public ElementParameterAndObject(Element element, Parameter param, object value)
        {
            this.Element = element;
            this.Param = param;
            this.Value = value;
        }

        #endregion ctors
    }
}
