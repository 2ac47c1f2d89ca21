/*
 * Keeps the English texts of the Smart Assemblies warnings as constants and looks up their
 * translation at run time, with each constant serving as its own lookup key.
 */
namespace BelveTra.Revit.FramingExtensions4D.Resources.ML
{
    /// <summary>
    /// Neutral (English) texts of the Smart Assemblies warnings; SmartAssembliesML gives them in
    /// the chosen language.
    /// </summary>
    public static class SmartAssemblies
    {
        public const string warnAssemblyViewCreationNotAllowed = "Assembly views cannot be created for this assembly.";
        public const string warnCalculateAssemblyWeightFailed = "The weight of the assembly could not be calculated.";
        /// <summary>
        /// Texts containing {0} expect one argument. The lookup key is the text with the
        /// placeholder still in it, so a constant is translated before it is formatted, e.g.
        /// GetString(warnTagElementsFailed) first, then the category name inserted.
        /// </summary>
        public const string warnDimensonTypeNotFoundnCurrentProject = "Dimension type \"{0}\" was not found in the current project.";
        public const string warnMainElementHasNoMaterial = "The main element of the assembly has no material.";
        public const string warnMainElementMaterialDoesNotMatchAnyFaceMaterial = "The material of the main element does not match the material of any of its faces.";
        public const string warnNoAssemblyRotationTransformSet = "No rotation is set for the assembly.";
        public const string warnSettingAssemblyViewNameFailed = "The view could not be named \"{0}\".";
        public const string warnTagElementsFailed = "Elements of category \"{0}\" could not be tagged.";
        public const string warnTextNoteTypeNotFoundInCurrentProject = "Text note type \"{0}\" was not found in the current project.";
        public const string warnTitleBlockNotFoundInCurentProject = "Title block \"{0}\" was not found in the current project.";
        public const string warnViewTemplateIsInvalidForView = "View template \"{0}\" cannot be applied to this view.";
        public const string warnViewTemplateNotFoundInCurrentProject = "View template \"{0}\" was not found in the current project.";
    }

    /// <summary>
    /// Multi-language lookup of the Smart Assemblies texts: the translation stored under the
    /// neutral text, or the neutral text itself.
    /// </summary>
    public static class SmartAssembliesML
    {
        public static string GetString(string text)
        {
            // The text is passed as the key, so editing a constant's English wording also changes
            // the key its translation is found under; the lookup is tied to this class's assembly.
            return Ac.Mui.Localization.GetString(typeof(SmartAssembliesML).Assembly, text, text, null, false, false);
        }
    }
}
