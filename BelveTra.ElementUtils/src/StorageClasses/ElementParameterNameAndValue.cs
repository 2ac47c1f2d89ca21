namespace BelveTra.ElementUtils.StorageClasses
{
    using Autodesk.Revit.DB;
    using System.Collections.Generic;

    /// <summary>
    /// Provides storage for storage type, element parameters and optionally values.
    /// </summary>
    public class ParameterAndValue
    {
        /// <summary>
        /// Param or ParamName may each be filled alone; the class does not keep them consistent.
        /// </summary>
        public Parameter Param { get; set; }
        public string ParamName { get; set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// Provides storage for element and its parameters with values.
    /// </summary>
    public class ElementAndParameters
    {
        #region Public fields

        public Element Element;
        public List<ParameterAndValue> Parameters;

        #endregion Public fields

        #region ctors

        /// <summary>
        /// Leaves Parameters null, unlike the one-argument constructor, so callers must check it
        /// before adding.
        /// </summary>
        public ElementAndParameters()
        { }

        /// <summary>
        /// Create an instance of ElementAndParameters class for the supplied element.
        /// </summary>
        /// <param name="element">Element.</param>
        public ElementAndParameters(Element element)
        {
            this.Element = element;
            this.Parameters = new List<ParameterAndValue>();
        }

        /// <summary>
        /// Create an instance of ElementAndParameters class for the supplied element, with the supplied parameters.
        /// </summary>
        /// <param name="element">Element.</param>
        /// <param name="elementParametersWithValues">List of ElementParametersNameAndValue.</param>
        public ElementAndParameters(Element element, List<ParameterAndValue> elementParametersWithValues)
        {
            this.Element = element;
            // The list is kept by reference and may be null.
            this.Parameters = elementParametersWithValues;
        }

        #endregion ctors
    }
}
