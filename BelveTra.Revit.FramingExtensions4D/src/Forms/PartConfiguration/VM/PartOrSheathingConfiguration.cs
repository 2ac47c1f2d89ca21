/*
 * Wraps one layer's configuration, which holds either a sheathing configuration or a part
 * configuration, and answers layout, split, opening-offset, dimension, mark and end-connection
 * queries from whichever one is present. Every getter checks PanelingConfiguration first, so when
 * it is non-null it wins even if SheathingConfiguration is also set. Part settings for layout,
 * opening offsets and marks are returned as stored. The sheathing equivalents are resolved through
 * SheatingSettingsByJoin using the PartJoinInfo. End connections go through SheatingSettingsByJoin
 * for both kinds. FramingLayerType is carried along only to convert marks into stud mark
 * parameters.
 */
using BelveTra.Repository.Configuration;
using BelveTra.Revit.FramingExtensions4D.Classes;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Sheathing;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.SheetingDimensions;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.SplitExtentions;
using BelveTra.Utilities;
using System;
using System.Data;
using System.Linq;
using System.Text;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM
{
    public class PartOrSheathingConfiguration
    {


        public SheathingConfigurationVM SheathingConfiguration { get; set; }
        public PartConfigurationVM PanelingConfiguration { get; set; }
        public FrameLayerType FramingLayerType { get; set; }

        public PartOrSheathingConfiguration(SheathingConfigurationVM sheathingConfiguration, PartConfigurationVM partConfiguration, FrameLayerType framingLayerType)
        {

            SheathingConfiguration = sheathingConfiguration;
            PanelingConfiguration = partConfiguration;
            FramingLayerType = framingLayerType;
        }

        /// <summary>
        /// Leaves all three properties at their defaults, so HasConfig returns false until a
        /// configuration is assigned.
        /// </summary>
        public PartOrSheathingConfiguration()
        {
        }

        /// <summary>
        /// partJoinInfo is used only on the sheathing path; a part configuration returns its single
        /// SheatingLayoutSettings whatever the join.
        /// </summary>
        public SheathingLayout GetSheathingLayout(PartJoinInfo partJoinInfo)
        {
            if (PanelingConfiguration != null)
            {

                return PanelingConfiguration.SheatingLayoutSettings;
            }
            return SheatingSettingsByJoin.GetSheathingLayout(SheathingConfiguration, partJoinInfo);


        }


        /// <summary>
        /// Takes no join info: both kinds read SplitS from their SplitSettings. Precondition: at
        /// least one configuration is set (see HasConfig), because the fallback reads
        /// SheathingConfiguration directly.
        /// </summary>
        public SplitSettings GetSplitSettings()
        {
            if (PanelingConfiguration != null)
            {
                return PanelingConfiguration.SplitSettings.SplitS;


            }
            return SheathingConfiguration.SplitSettings.SplitS;


        }

        public SheathingOpeningOffset GetSheathingOpeningOffsetAdditional(PartJoinInfo partJoinInfo)
        {
            if (PanelingConfiguration != null)
            {

                return PanelingConfiguration.AdditionalOpeningOffsets;
            }
            return SheatingSettingsByJoin.GetSheathingOpeningOffsetAdditional(SheathingConfiguration, partJoinInfo);


        }

        public SheatingDimensions GetSheathingDimensions()
        {
            if (PanelingConfiguration != null)
            {
                return PanelingConfiguration.SheatingDimensionSettings;
            }
            return SheathingConfiguration.SheatingDimensionSettings;



        }

        /// <summary>
        /// Both branches pass the same join arguments; only the configuration object handed to
        /// SheatingSettingsByJoin differs.
        /// </summary>
        public PartConnectionSettings GetPartEndConnectionSettings(PartJoinInfo partJoinInfo, WallJoinType joinType, bool isStartJoin)
        {

            if (PanelingConfiguration != null)
            {
                return SheatingSettingsByJoin.GetPartEndConnectionSettings(PanelingConfiguration, partJoinInfo, joinType, isStartJoin);

            }

            return SheatingSettingsByJoin.GetPartEndConnectionSettings(SheathingConfiguration, partJoinInfo, joinType, isStartJoin);


        }
        /// <summary>
        /// Marks the configuration as edited: removes the 'Instance of - ' prefix, appends the edited suffix and assigns a new GUID
        /// </summary>
        /// <param name="config"></param>
        public void MakePartOrSheatingConfigInstanceNaming(IXmlConfiguration config)
        {
            string edited = Ac.Mui.Localization.GetString("edited");
            // The check makes repeated calls harmless: once the name contains " (E)", where E is
            // the localized "edited" text, later calls change neither the name nor the GUID.
            // Example: "Instance of - Wall A" becomes "Wall A (E)" with a fresh GUID, and a second
            // call does nothing.
            if (config != null && !(config.ConfigurationName.Contains(" (" + edited + ")")))
            {
                if (config.ConfigurationName.Contains("Instance of - "))
                {
                    config.ConfigurationName = (config.ConfigurationName.Replace("Instance of - ", ""));
                }

                config.ConfigurationName = (config.ConfigurationName + (" (" + (edited + ")")));
                config.GUID = (Guid.NewGuid().ToString());
            }
        }

        /// <summary>
        /// Returns null when no marks are found; otherwise the marks are converted using this
        /// wrapper's FramingLayerType.
        /// </summary>
        public StudMarkParameters GetStudMarkParameters(PartJoinInfo partJoinInfo)
        {
            var data = GetSheathingMarks(partJoinInfo);

            StudMarkParameters parameters = null;
            if (data != null)
            {
                parameters = data.ToStudMarkParameters(FramingLayerType);
            }

            return parameters;
        }
        private SheathingMarks GetSheathingMarks(PartJoinInfo partJoinInfo)
        {
            if (PanelingConfiguration != null)
            {

                return PanelingConfiguration.SheatingMarkSettings;
            }
            return SheatingSettingsByJoin.GetSheathingMarks(SheathingConfiguration, partJoinInfo);

        }

        /// <summary>
        /// Valid means all four sheet sizes (horizontal and vertical length and width) are greater
        /// than zero. When no dimensions object exists, or reading any of them throws, execution
        /// falls through to true. So only a present dimensions object with a non-positive size
        /// reports invalid.
        /// </summary>
        public bool IsDimensionsValid()
        {
            try
            {
                var dimensions = this.GetSheathingDimensions();

                if (dimensions != null)
                {





                    bool result = dimensions.Horizontal.Length.IsMoreThenZero() &&
                        dimensions.Horizontal.Width.IsMoreThenZero() &&
                        dimensions.Vertical.Length.IsMoreThenZero() &&
                        dimensions.Vertical.Width.IsMoreThenZero();
                    return result;


                }
            }
            catch
            {

            }
            return true;

        }

        public bool HasConfig()
        {
            return this.SheathingConfiguration != null || this.PanelingConfiguration != null;
        }

        /// <summary>
        /// Tests only SheathingConfiguration, whereas the getters prefer PanelingConfiguration; the
        /// two views differ only when both are set.
        /// </summary>
        public bool IsSheathingConfiguration()
        {
            return SheathingConfiguration != null;
        }

        /// <summary>
        /// Identity comes from the same configuration the getters use: the part configuration if
        /// present, otherwise the sheathing one.
        /// </summary>
        public ConfigurationNameAndGuid GetConfgiurationIdentity()
        {
            if (this.PanelingConfiguration != null)
            {
                return new ConfigurationNameAndGuid(PanelingConfiguration);

            }
            return new ConfigurationNameAndGuid(SheathingConfiguration);
        }

        /// <summary>
        /// Refreshes division profile info on each configuration that is set. Exceptions are
        /// swallowed, and if the part update throws, the sheathing update in the same try is
        /// skipped.
        /// </summary>
        public void UpdateDivisionProfileType()
        {
            try
            {
                if (this.PanelingConfiguration != null)
                {
                    this.PanelingConfiguration.UpdateDivisionProfileInfo();
                }
                if (this.SheathingConfiguration != null)
                {
                    this.SheathingConfiguration.UpdateDivisionProfileInfo();
                }
            }
            catch
            {

            }

        }
    }
}
