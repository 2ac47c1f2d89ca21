using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;

namespace BelveTra.Revit.FramingExtensions4D.BIM
{
    /// <summary>
    /// The parameters a dimension note can show: a few built-in element parameters (named as in
    /// BuiltInParameter), the family and type names, a custom width and height, or none (INVALID).
    /// </summary>
    public enum CustomBuiltInParameters
    {
        INVALID,
        UNIFORMAT_CODE,
        UNIFORMAT_DESCRIPTION,
        ALL_MODEL_DESCRIPTION,
        KEYNOTE_PARAM,
        ALL_MODEL_MODEL,
        ALL_MODEL_TYPE_COMMENTS,
        ALL_MODEL_TYPE_MARK,
        DOOR_COST,
        ALL_MODEL_MANUFACTURER,
        ALL_MODEL_URL,
        FamilyName,
        FamilyNameAndType,
        Type,
        CustomWidthAndHeight
    }

    /// <summary>
    /// One choice of parameter for a dimension note: one of CustomBuiltInParameters, or a shared
    /// parameter of the document by its name.
    /// </summary>
    public class CustomBuiltinParameterItem
    {
        public CustomBuiltInParameters CustomBuiltinParameter { get; set; } = CustomBuiltInParameters.INVALID;

        public string SharedParameterName { get; set; }

        public CustomBuiltinParameterItem()
        {
        }

        public CustomBuiltinParameterItem(CustomBuiltInParameters customBuiltinParameter)
        {
            CustomBuiltinParameter = customBuiltinParameter;
        }

        public CustomBuiltinParameterItem(string sharedParameterName)
        {
            SharedParameterName = sharedParameterName;
        }

        public string DisplayName => string.IsNullOrEmpty(SharedParameterName)
            ? MultilangEnumerationConv.GetMultilanguageString(CustomBuiltinParameter)
            : SharedParameterName;

        /// <summary>
        /// No parameter chosen: INVALID and no shared parameter name.
        /// </summary>
        public bool IsNone()
        {
            return CustomBuiltinParameter == CustomBuiltInParameters.INVALID && string.IsNullOrEmpty(SharedParameterName);
        }

        public CustomBuiltinParameterItem GetCopy()
        {
            return (CustomBuiltinParameterItem)MemberwiseClone();
        }
    }
}
