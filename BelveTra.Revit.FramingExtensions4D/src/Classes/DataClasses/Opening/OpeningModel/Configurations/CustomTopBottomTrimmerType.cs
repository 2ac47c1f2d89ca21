/*
 * Holds the left and right join definitions for top or bottom trimmer studs, plus a symmetry flag
 * that lets Left stand in for both sides. The constructors turn legacy trimmer settings, given
 * either as flat values or as a stud manager, into one single-item definition per side.
 * GetCustomConnection picks the side. NullifyBeamCount keeps the flag consistent after one side is
 * cleared.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations
{
    public class CustomTopBottomTrimmerType
    {
        public bool IsSymetrical { get; set; }
        public CustomConnectionBase Left { get; set; }
        public CustomConnectionBase Right { get; set; }

        public CustomTopBottomTrimmerType()
        {

        }
        public CustomTopBottomTrimmerType(SerializedTypeByDepthAndCount trimmerType, bool isPreAssembled, int studCount)
        {
            // If trimmerType is null, the rotation falls back to false.
            Left = MigrateFromOldSettings(trimmerType, isPreAssembled, studCount, trimmerType?.Rotate180 ?? false);
            Right = MigrateFromOldSettings(trimmerType, isPreAssembled, studCount, trimmerType?.Rotate180 ?? false);
            IsSymetrical = true;
        }

        /// <summary>
        /// Left and right counts may differ here, so IsSymetrical is set only when they match.
        /// </summary>
        public CustomTopBottomTrimmerType(SerializedTypeByDepthAndCount trimmerType, TopTrimmerStudManager bottomTrimmerStudManager)
        {
            // Both sides take their rotation from Rotate180First and differ only in their stud
            // count.
            Left = MigrateFromOldSettings(trimmerType,
                bottomTrimmerStudManager.IsPreassembled,
                bottomTrimmerStudManager.CountLeft,
                bottomTrimmerStudManager.Rotate180First);
            Right = MigrateFromOldSettings(trimmerType,
                bottomTrimmerStudManager.IsPreassembled,
                bottomTrimmerStudManager.CountRight,
                bottomTrimmerStudManager.Rotate180First);


            IsSymetrical = bottomTrimmerStudManager.CountLeft == bottomTrimmerStudManager.CountRight;
        }

        public CustomTopBottomTrimmerType(SerializedTypeByDepthAndCount trimmerType, BottomTrimmerStudManager bottomTrimmerStudManager)
        {
            Left = MigrateFromOldSettings(trimmerType,
                bottomTrimmerStudManager.IsPreassembled,
                bottomTrimmerStudManager.CountLeft,
                bottomTrimmerStudManager.Rotate180First);
            Right = MigrateFromOldSettings(trimmerType,
                bottomTrimmerStudManager.IsPreassembled,
                bottomTrimmerStudManager.CountRight,
                bottomTrimmerStudManager.Rotate180First);


            IsSymetrical = bottomTrimmerStudManager.CountLeft == bottomTrimmerStudManager.CountRight;
        }

        /// <summary>
        /// Builds a definition with exactly one item carrying the whole stud count, rotation and
        /// pre-assembled flag. Unlike the king-stud migration, it never splits studs into separate
        /// items.
        /// </summary>
        private CustomConnectionBase MigrateFromOldSettings(SerializedTypeByDepthAndCount typeInfo,
            bool isPreAssembled,
            int studCount,
            bool rotate180)
        {
            var result = new CustomConnectionBase();
            result.Definition.ConfigurationName = CustomConnectionBase.EmptyConfigurationName;

            result.Definition.Items.Add(new CustomJoinItemWithType()
            {
                TypeDefinition = new SerializedTypeByDepth(typeInfo),
                JoinItemDefinition = new ItemInJoinVm()
                {
                    Count = studCount,
                    Position = JoinItemPossition.Standart,
                    DepthByLayer = typeInfo.IsDepthDefinedByExternalSources,
                    Rotate180 = rotate180,
                    TypeDefinition = new SerializedTypeByDepth(typeInfo),
                    PreAssembled = isPreAssembled,
                }
            });
            return result;
        }

        /// <summary>
        /// Clears one side's beams. It then drops the symmetry flag so that GetCustomConnection
        /// returns each side's own definition. For example, if Right is cleared while the pair is
        /// symmetrical, a right-side request would otherwise still return the populated Left.
        /// </summary>
        public void NullifyBeamCount(FrameSide side)
        {
            if (side == FrameSide.Left)
            {
                // The null-conditional call skips a side that was never built, such as after the
                // parameterless constructor.
                Left?.NullifyBeamCount();
            }
            else
            {
                Right?.NullifyBeamCount();
            }

            if (IsSymetrical)
            {
                IsSymetrical = false;
            }
        }

        /// <summary>
        /// Clears both sides and leaves IsSymetrical unchanged, since the two sides stay alike.
        /// </summary>
        public void NullifyBeamCount()
        {
            Left?.NullifyBeamCount();
            Right?.NullifyBeamCount();
        }

        /// <summary>
        /// Returns Right only when the pair is not symmetrical and the right side is asked for; in
        /// all other cases it returns Left.
        /// </summary>
        public CustomConnectionBase GetCustomConnection(bool left)
        {
            if (!IsSymetrical && !left)
            {
                return Right;
            }

            return Left;
        }
    }
}
