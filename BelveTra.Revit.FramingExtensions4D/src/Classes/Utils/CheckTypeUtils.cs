/*
 * Writes a resolved FamilySymbol back into stored type descriptions.
 * GLOBAL_SETTINGS.TEMPORARY_FIND_TYPES_BY_ID decides whether the match is recorded by family and
 * type name or by the symbol's UniqueId, and a found flag is set with it. When the symbol is
 * missing or was found outside the current project, an OriginalTypeInfoNotFoundInCurrentProject
 * snapshot is attached once. The SerializedType and CommonTypeInfoBase overloads share this logic,
 * and the connection overloads feed each item of a custom connection definition through it.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public static class CheckTypeUtils
    {
        /// <summary>
        /// When foundFs is null, nothing is overwritten and only the snapshot is added; a null
        /// commonTypeInfo is then left alone.
        /// </summary>
        public static void SetType(SerializedType commonTypeInfo, FamilySymbol foundFs, bool foundInCurrentProject = true)
        {
            if (foundFs != null)
            {
                if (!foundInCurrentProject)
                {
                    // The snapshot is created before the name or UID fields below change, so its
                    // constructor sees the values held before this call. Only the first such call
                    // creates it, and later calls keep it.
                    if (commonTypeInfo.OriginallyNotFoundInProject == null)
                    {
                        commonTypeInfo.OriginallyNotFoundInProject =
                            new OriginalTypeInfoNotFoundInCurrentProject(commonTypeInfo);
                    }
                }

                // Only one of the two identifications is written on each call; the other keeps
                // whatever value it already had.
                if (GLOBAL_SETTINGS.TEMPORARY_FIND_TYPES_BY_ID)
                {
                    commonTypeInfo.TypeFamilyName = foundFs.Family.Name;
                    commonTypeInfo.TypeName = foundFs.Name;
                }
                else
                {
                    commonTypeInfo.TypeUID = foundFs.UniqueId;
                }

                commonTypeInfo.FoundInCurrentProject = foundInCurrentProject;
            }
            else if (commonTypeInfo != null)
            {
                if (commonTypeInfo.OriginallyNotFoundInProject == null)
                {
                    commonTypeInfo.OriginallyNotFoundInProject =
                        new OriginalTypeInfoNotFoundInCurrentProject(commonTypeInfo);
                }
            }
        }

        /// <summary>
        /// Follows the same steps as the SerializedType overload, but sets the flag named
        /// IsTypeFoundInCurrentProject.
        /// </summary>
        public static void SetType(CommonTypeInfoBase commonTypeInfo, FamilySymbol foundFs, bool foundInCurrentProject = true)
        {
            if (foundFs != null)
            {
                if (!foundInCurrentProject)
                {
                    if (commonTypeInfo.OriginallyNotFoundInProject == null)
                    {
                        commonTypeInfo.OriginallyNotFoundInProject =
                            new OriginalTypeInfoNotFoundInCurrentProject(commonTypeInfo);
                    }
                }

                if (GLOBAL_SETTINGS.TEMPORARY_FIND_TYPES_BY_ID)
                {
                    commonTypeInfo.TypeFamilyName = foundFs.Family.Name;
                    commonTypeInfo.TypeName = foundFs.Name;
                }
                else
                {
                    commonTypeInfo.TypeUID = foundFs.UniqueId;
                }

                commonTypeInfo.IsTypeFoundInCurrentProject = foundInCurrentProject;
            }
            else if (commonTypeInfo != null)
            {
                if (commonTypeInfo.OriginallyNotFoundInProject == null)
                {
                    commonTypeInfo.OriginallyNotFoundInProject =
                        new OriginalTypeInfoNotFoundInCurrentProject(commonTypeInfo);
                }
            }
        }

        /// <summary>
        /// Forwards to the custom-connection overload only when a symbol was found, and does so
        /// without passing its own found flag.
        /// </summary>
        public static void SetTypeConnection(RotatableConnectionBase commonTypeInfo, FamilySymbol foundFs, bool foundInCurrentProject = true)
        {
            if (foundFs != null)
            {
                SetType(commonTypeInfo.CustomConnection, foundFs);
            }
        }

        /// <summary>
        /// Each item's TypeDefinition is set inside its own try, so a failing item does not stop
        /// the rest. The outer try swallows failures from reading Definition.Items itself, and
        /// nothing is reported to the caller.
        /// </summary>
        public static void SetType(CustomConnectionBase customConnection, FamilySymbol foundFs, bool foundInCurrentProject = true)
        {
            try
            {
                foreach (var customJoinItemTrimmerWithTypes in customConnection.Definition.Items)
                {
                    try
                    {
                        // Every item is passed true as its found flag.
                        SetType(customJoinItemTrimmerWithTypes.TypeDefinition, foundFs, true);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }
    }
}
