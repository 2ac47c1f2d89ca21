namespace BelveTra.ElementUtils.StorageClasses
{
    using Autodesk.Revit.DB;

    /// <summary>
    /// Storage for parameter binding information.
    /// </summary>
    public class ParameterBindingInformation
    {
        #region Auto properties

        /// <summary>
        /// Binding type.
        /// </summary>
        public Binding BindingType { get; set; }

        /// <summary>
        /// Parameter information.
        /// </summary>
        public Definition DefinitionInfo { get; set; }

        #endregion Auto properties

        #region ctors

        /// <summary>
        /// Leaves both values null.
        /// </summary>
        public ParameterBindingInformation()
        {
        }

        /// <summary>
        /// Create an instance of ParameterBindingInformation class with the supplied binding type and parameter information.
        /// </summary>
        /// <param name="bindingType">Binding type.</param>
        /// <param name="definitionInfo">Parameter information.</param>
        public ParameterBindingInformation(Binding bindingType, Definition definitionInfo)
        {
            this.BindingType = bindingType;
            this.DefinitionInfo = definitionInfo;
        }

        #endregion ctors
    }
}
