using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// Opening configurations saved before the cripple blocks existed keep their top and bottom
    /// cripples in flat fields; this builds the TopCrippleBlock and BottomCrippleBlock from them.
    /// A configuration that already has its blocks is left as it is.
    /// </summary>
    public static class MigrateTopBottomCripplesToCustomJoins
    {
        /// <summary>
        /// Every opening of a frame; the cripples are members of the frame's stud block.
        /// </summary>
        public static void Migrate(TotalFrame frame)
        {
            frame?.FrameOpenings?.ForEach(fo => Migrate(fo?.OpeningSettings, frame.GetStudBlock()));
        }

        /// <summary>
        /// A configuration with no frame: the cripples take the opening's trimmer type.
        /// </summary>
        public static void MigrateNoFrame(DefaultOpeningFrameInfoBase config)
        {
            Migrate(config, null);
        }

        /// <summary>
        /// Cripples are made of studBlock's members, or of the opening's trimmer type when the
        /// configuration says so or no stud block is given.
        /// </summary>
        public static void Migrate(DefaultOpeningFrameInfoBase config, CustomConnectionBase studBlock)
        {
            if (config == null) return;

            if (config.TopCrippleBlock == null)
            {
                config.TopCrippleBlock = new TopCrippleBlock
                {
                    Settings = new TopCrippleSettings
                    {
                        StudCount = config.TopCrippleStudCount,
                        Spacing = config.TopCrippleStudSpacing,
                        DistributeBySpacing = config.TopCrippleDistributeBySpacing,
                        SpacingType = config.CripleSpacingType,
                        UseTrimmerFamilyForTopCripples = config.UseTrimmerFamilyForTopCripples,
                        DiagonalPlacing = config.DiagonalPlacingTopCripple,
                        DiagonalOffset = config.TopCrippleDiagonalOffset,
                        PanelType = config.TopCriplePanelType,
                        Rotate180 = config.Rotate180TopCripple
                    },
                    CustomConnection = GetCrippleConnection(config, studBlock, config.UseTrimmerFamilyForTopCripples, config.Rotate180TopCripple)
                };
            }

            if (config.BottomCrippleBlock == null)
            {
                config.BottomCrippleBlock = new BottomCrippleBlock
                {
                    Settings = new BottomCrippleSettings
                    {
                        StudCount = config.BottomCrippleStudCount,
                        Spacing = config.BottomCrippleStudSpacing,
                        DistributeBySpacing = config.BottomCrippleDistributeBySpacing,
                        SpacingType = config.CripleSpacingType,
                        UseTrimmerFamilyForTopCripples = config.UseTrimmerFamilyForBottomCripples,
                        Rotate180First = config.Rotate180BottomCripple
                    },
                    CustomConnection = GetCrippleConnection(config, studBlock, config.UseTrimmerFamilyForBottomCripples, config.Rotate180BottomCripple)
                };
            }
        }

        private static CustomConnectionBase GetCrippleConnection(DefaultOpeningFrameInfoBase config, CustomConnectionBase studBlock, bool useTrimmerFamily, bool rotate180)
        {
            if (studBlock != null && !useTrimmerFamily) return studBlock.CloneXML();

            var connection = new CustomConnectionBase();
            var trimmer = config.TrimmerLayeredTypes?.Types?.FirstOrDefault();
            if (trimmer != null)
            {
                connection.Definition.ConfigurationName = CustomConnectionBase.EmptyConfigurationName;
                connection.Definition.Items.Add(new CustomJoinItemWithType
                {
                    TypeDefinition = new SerializedTypeByDepth(trimmer),
                    JoinItemDefinition = new ItemInJoinVm { Count = 1, Position = JoinItemPossition.Standart, DepthByLayer = true, Rotate180 = rotate180, TypeDefinition = new SerializedTypeByDepth(trimmer) }
                });
            }
            return connection;
        }
    }
}
