/*
 * Holds the left and right king-stud join definitions for an opening, plus a flag that lets the
 * left one serve both sides. The parameterised constructor turns flat legacy king settings into
 * two separate but identical CustomConnectionBase definitions and marks the pair symmetrical.
 * Callers should use GetCustomConnection to pick a side, because while IsSymetrical is true a
 * request for the right side returns the left definition. The parameterless constructor leaves
 * both sides null.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Utilities;
using BelveTra.Utilities.NumericalUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations
{
    public class CustomKingType
    {
        public CustomKingType()
        {

        }

        public CustomKingType(string KingTypeFamilyName,
            string KingTypeName,
            string KingStudTypeUID,
            double WidthKing,
            double DepthKing,
            bool Rotate180FirstKing,
            bool Rotate180SecondKing,
            bool UseCoreDataKing,
            int KingStudCount,
            double KingStudSpacing)
        {
            // Both sides are built from this single type description, which is why the pair can be
            // marked symmetrical.
            var typeInfo = new SerializedTypeByDepth(KingTypeFamilyName, KingTypeName, KingStudTypeUID, WidthKing, DepthKing, Rotate180FirstKing, UseCoreDataKing);

            // Each call builds a new CustomConnectionBase, so later changes to one side do not
            // affect the other.
            CustomKingTypeLeft = MigrateFromOldSettings(KingStudCount,
                KingStudSpacing, Rotate180FirstKing, Rotate180SecondKing, typeInfo);

            CustomKingTypeRight = MigrateFromOldSettings(KingStudCount,
                KingStudSpacing, Rotate180FirstKing, Rotate180SecondKing, typeInfo);

            IsSymetrical = true;
        }

        public bool IsSymetrical { get; set; }
        public CustomConnectionBase CustomKingTypeLeft { get; set; }
        public CustomConnectionBase CustomKingTypeRight { get; set; }

        /// <summary>
        /// Builds one join definition from the legacy values, using either a single multi-count
        /// item or one item per stud.
        /// </summary>
        private CustomConnectionBase MigrateFromOldSettings(int kingStudCount, double kingStudSpacing,
            bool rotate180FirstKing, bool rotate180SecondKing,
            SerializedTypeByDepth typeInfo)
        {
            var result = new CustomConnectionBase();

            result.Definition.ConfigurationName = CustomConnectionBase.EmptyConfigurationName;
            // Per-stud items are only needed when studs differ, by a gap or by alternating
            // rotation, so equal rotations with zero spacing count as one uniform group.
            var spacingIsZero = DoubleUtilities.IsZero(kingStudSpacing) && rotate180FirstKing == rotate180SecondKing;
            // Counts 0 and 1 go here whatever the spacing, giving one item whose Count is the
            // legacy count.
            if (kingStudCount is 0 or 1 || spacingIsZero)
            {
                result.Definition.Items.Add(new CustomJoinItemWithType()
                {
                    TypeDefinition = new SerializedTypeByDepth(typeInfo),
                    JoinItemDefinition = new ItemInJoinVm()
                    {
                        Count = kingStudCount,
                        Position = JoinItemPossition.Standart,
                        DepthByLayer = typeInfo.IsDepthDefinedByExternalSources,
                        Rotate180 = rotate180FirstKing,
                        TypeDefinition = new SerializedTypeByDepth(typeInfo),
                    }
                });
            }
            else
            {
                // Example: count 3, spacing 2, rotations true then false gives items (rotated,
                // spacing 0), (not rotated, spacing 2), (rotated, spacing 2). A negative count
                // that does not take the single-item branch adds no items.
                for (int i = 0; i < kingStudCount; i++)
                {
                    var rotate180 = NumberUtils.IsEven(i) ? rotate180FirstKing : rotate180SecondKing;

                    var spacing = 0.0;
                    // The first stud has no neighbour before it, so only the later studs get the
                    // spacing.
                    if (i != 0)
                    {
                        spacing = kingStudSpacing;
                    }

                    result.Definition.Items.Add(new CustomJoinItemWithType()
                    {
                        TypeDefinition = new SerializedTypeByDepth(typeInfo),
                        JoinItemDefinition = new ItemInJoinVm()
                        {
                            Count = 1,
                            Position = JoinItemPossition.Standart,
                            DepthByLayer = typeInfo.IsDepthDefinedByExternalSources,
                            Rotate180 = rotate180,
                            Spacing = spacing,
                            TypeDefinition = new SerializedTypeByDepth(typeInfo),
                        }
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Returns Right only when the pair is not symmetrical and the right side is asked for;
        /// every other case returns Left.
        /// </summary>
        public CustomConnectionBase GetCustomConnection(bool left)
        {
            if (!IsSymetrical && !left)
            {
                return CustomKingTypeRight;
            }

            return CustomKingTypeLeft;
        }
    }
}
