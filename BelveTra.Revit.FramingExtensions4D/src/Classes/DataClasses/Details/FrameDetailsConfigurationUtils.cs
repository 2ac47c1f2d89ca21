/*
 * Checks a details configuration against the types available in the project, and builds a
 * configuration from an existing frame. IsAllTypesValid first clears earlier missing-type log
 * entries for the configuration's GUID. It then looks up types for wood, steel and undefined
 * material in that order, logs each of the three settings still not found, and returns true only
 * when all three are found. The additional details take part in the lookup but not in the result.
 * GetDetailsConfigurationFromFrameConfiguration copies a frame's identity and its managers'
 * settings into a new configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes;
using Autodesk.Revit.DB.Structure;
using Ac.Mui;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details
{
    public static class FrameDetailsConfigurationUtils
    {
        public static bool IsAllTypesValid(this FrameDetailsConfiguration configuration, BeamTypesCahce beamCache)
        {
            try
            {
                // Clearing first keeps repeated checks from stacking messages for the same
                // configuration; a failure here is ignored.
                FramingMissingTypesErrorLoger.LogItems.RemoveAll(x => x.FramingUid == configuration.GUID);
            }
            catch
            {
            }

            //try to find and set for every type of material
            FindAndSetType(configuration, beamCache, StructuralMaterialType.Wood);
            FindAndSetType(configuration, beamCache, StructuralMaterialType.Steel);
            FindAndSetType(configuration, beamCache, StructuralMaterialType.Undefined);

            // The getters used here create default settings when none are set, so the list holds
            // no null entries.
            List<CommonTypeInfoBase> allItems = new List<CommonTypeInfoBase>
                { configuration.DetailsOnPlates, configuration.DetailsOnStud, configuration.HolesOnPlates };
            foreach (var item in allItems)
            {
                if (!item.IsTypeFoundInCurrentProject)
                {
                    Log(item, configuration.GUID);
                }
            }

            return allItems.All(x => x.IsTypeFoundInCurrentProject);
        }

        private static void FindAndSetType(FrameDetailsConfiguration configuration, BeamTypesCahce beamCache,
            StructuralMaterialType materialType)
        {
            if (configuration != null)
            {
                // A new checker with an empty types filter is built for each material type.
                var typesChecker = new TypesChecker(DefaultFrameInfoWPF.GetEmptyTypesFilter());
                typesChecker.FindAndSetType(configuration.DetailsOnPlates, beamCache, materialType);
                typesChecker.FindAndSetType(configuration.DetailsOnStud, beamCache, materialType);
                typesChecker.FindAndSetType(configuration.HolesOnPlates, beamCache, materialType);
                typesChecker.FindAndSetType(configuration.AdditionalDetails, beamCache, materialType);
            }
        }

        private static void Log(CommonTypeInfoBase commonTypeInfo, string configurationGuid)
        {
            try
            {
                if (commonTypeInfo != null)
                {
                    // The message reads as 'family: type ' followed by the localized not-found
                    // text, with the English fallback given.
                    string msg = "'" + commonTypeInfo.TypeFamilyName + ": " + commonTypeInfo.TypeName + "' " +
                                 Localization.GetString("warningNotFoundInCurrentProject", "not found in current project.");
                    FramingMissingTypesErrorLoger.Log(commonTypeInfo, configurationGuid, msg);
                }
            }
            catch
            {
            }
        }

        internal static FrameDetailsConfiguration GetDetailsConfigurationFromFrameConfiguration(TotalFrame frame)
        {
            FrameDetailsConfiguration cfg = new FrameDetailsConfiguration();
            // A frame with a stored details identity keeps its name, GUID and update flag;
            // otherwise it takes the frame's initial configuration name and a new GUID.
            if (!string.IsNullOrWhiteSpace(frame.FrameDetailsId.ConfigurationName))
            {
                cfg.ConfigurationName = frame.FrameDetailsId.ConfigurationName;
                cfg.GUID = frame.FrameDetailsId.GUID;
                cfg.UpdateDetailsWithFrameUpdate = frame.FrameDetailsId.UpdateDetailsWithFrameUpdate;
            }
            else
            {
                cfg.ConfigurationName = frame.CommonWallFrameInfo.InitialConfigurationName;
                cfg.GUID = Guid.NewGuid().ToString();
            }

            // These are the managers' own settings objects, so the configuration and the frame
            // share them, and changes made through one show in the other.
            cfg.DetailsOnPlates = frame.DetailsOnHorizontalManager.VertHoleSettings;
            cfg.DetailsOnStud = frame.DetailsOnStudsJoistsManager.VertHoleSettings;
            cfg.HolesOnPlates = frame.VerticalHoleManager.VertHoleSettings;

            try
            {
                // If reading the additional details fails, the configuration keeps the default
                // that its getter creates.
                cfg.AdditionalDetails = frame.AdditionalDetailsManager.Settings;
            }
            catch
            {
            }

            return cfg;
        }
    }
}
