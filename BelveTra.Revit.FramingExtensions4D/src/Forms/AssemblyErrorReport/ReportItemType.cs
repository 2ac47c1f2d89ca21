/*
 * Names the kinds of entry the assembly create and update report can show. No member has an
 * explicit value, so each is numbered by its place, from 0 for AssemblyCreated upward.
 */
namespace BelveTra.Revit.FramingExtensions4D.Forms.AssemblyErrorReport
{
    /// <summary>
    /// What a line of the Smart Assemblies create/update report tells (AssemblyErrorLogItem.TypeOfLogItem).
    /// </summary>
    public enum ReportItemType
    {
        /// <summary>
        /// A member inserted above others renumbers every member after it.
        /// </summary>
        AssemblyCreated,
        AssemblyNameAlreadyExisted,
        AssemblyTypeNameWasNotUnque,
        AssemblyViewCreationNotAllowed,
        CalculateAssemblyWeightFailed,
        CannotFindViewConfigurationInAssemblyConfig,
        DimensonTypeNotFoundnCurrentProject,
        MainElementHasNoMaterial,
        MainElementMaterialDoesNotMatchAnyFaceMaterial,
        NoAssemblyRotationTransformSet,
        SettingAssemblyViewNameFailed,
        SheetNumberWasNotUnique,
        SheetTemplatesContainsSameView,
        TagElementsFailed,
        TextNoteTypeNotFoundInCurrentProject,
        TitleBlockNotFoundInCurentProject,
        ViewTemplateIsInvalidForView,
        ViewTemplateNotFoundInCurrentProject,
    }
}
