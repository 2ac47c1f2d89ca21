/*
 * Converts an old-style NoggingInfo into a custom connection named Nogging with a single centred
 * join item. The item carries over rotation, layer depth, end extension, rotated position and cut
 * settings, and its type definition is taken from the same object. Rotation and rotated-position
 * values go through helpers that translate between the old and new conventions.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
    public static class ObsoleteNoggingSettingsMigrator
    {
        public static CustomConnectionBase Migrate(NoggingInfo oldSettings)
        {
            CustomConnectionBase ret = new CustomConnectionBase();
            ret.Definition.ConfigurationName = "Nogging";
            CustomJoinItemWithType newSettings = new CustomJoinItemWithType()
            {
                JoinItemDefinition =
                {
                    Count = 1,
                    Position = JoinItemPossition.Center,
                    Rotate90 = GetRotate90(oldSettings),
                    Rotate180 = oldSettings.Rotate180,
                    DepthByLayer = oldSettings.UseCoreData,
                    ExtendEnds = GetExtendEnds(oldSettings),
                    RotatedPosition = GetRotatedPosition(oldSettings),
                    CutSettings = new CustomCutSettings(oldSettings.CutType, oldSettings.CutEndsType)
                },
                TypeDefinition = new SerializedTypeByDepth((CommonTypeInfoBase)oldSettings)
            };
            // For additional-element data arrayed in rows, the row count moves into the join item
            // and the input's Array1.Number is set to 1, so the caller's settings object is
            // changed. The rotated position is then taken from the element's own add side instead
            // of its arrays.
            if(oldSettings is AdditionalElementCreateData)
            {
                if (oldSettings.Array1.ArrayInRows)
                {
                    newSettings.JoinItemDefinition.Count = oldSettings.Array1.Number;
                    oldSettings.Array1.Number = 1;
                }
                newSettings.JoinItemDefinition.RotatedPosition = GetRotatedPosition(oldSettings.AddToSide);
            }
            ret.Definition.Items.Add(newSettings);
            return ret;
        }

        /// <summary>
        /// Vertical noggings keep the flag, while other noggings have it inverted in wall mode.
        /// Example: a wall horizontal nogging with Rotate90 true migrates as false.
        /// </summary>
        private static bool GetRotate90(NoggingInfo oldSettings)
        {
            if (oldSettings.StudsType.IsVerticalNogging())
            {
                return oldSettings.Rotate90;
            }
            else if (GLOBAL_STATE.IsWall())
            {
                return !oldSettings.Rotate90;
            }
            return oldSettings.Rotate90;
        }

        /// <summary>
        /// Inverts the value in wall mode and returns it unchanged otherwise, so a new wall value
        /// of false maps back to true.
        /// </summary>
        public static bool GetRotate90InObsoleteSystem(bool rotate90InNewSystem)
        {
            if (GLOBAL_STATE.IsWall())
            {
                return !rotate90InNewSystem;
            }
            return rotate90InNewSystem;
        }

        /// <summary>
        /// The first array with a direction set decides, with Array1 checked before Array2; when
        /// neither is arrayed, the item is centred.
        /// </summary>
        private static JoinItemRotatedPositionType GetRotatedPosition(NoggingInfo oldSettings)
        {
            if(oldSettings.Array1.ArrayDirection != ArrayFromTopBottom.None)
            {
                return GetRotatedPosition(oldSettings.Array1.AddToSide);
            }
            else if (oldSettings.Array2.ArrayDirection != ArrayFromTopBottom.None)
            {
                return GetRotatedPosition(oldSettings.Array2.AddToSide);
            }
            else
            {
                return JoinItemRotatedPositionType.Center;
            }
        }

        /// <summary>
        /// External and internal sides map to the matching positions, and any other side gives
        /// Center.
        /// </summary>
        public static JoinItemRotatedPositionType GetRotatedPosition(BraceAddPossiton addToSide)
        {
            if (addToSide == BraceAddPossiton.ToExternalSide)
            {
                return JoinItemRotatedPositionType.External;
            }
            else if (addToSide == BraceAddPossiton.ToInternalSide)
            {
                return JoinItemRotatedPositionType.Internal;
            }
            else
            {
                return JoinItemRotatedPositionType.Center;
            }
        }

        /// <summary>
        /// Both ends extend on any connection when the old flag is set; a false flag or null
        /// settings gives the default.
        /// </summary>
        private static ExtendEndsData GetExtendEnds(NoggingInfo oldSettings)
        {
            if (oldSettings?.ExtendEnds ?? false)
            {
                return new ExtendEndsData()
                {
                    ExtendStart = ExtendEndType.ExtendWhenAnyConnection,
                    ExtendEnd = ExtendEndType.ExtendWhenAnyConnection
                };
            }
            return ExtendEndsData.GetDefault();
        }
    }
}
