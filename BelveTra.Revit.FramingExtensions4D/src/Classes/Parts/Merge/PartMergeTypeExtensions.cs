/*
 * Extension checks on PartMergeType: merging counts as enabled for every value except Disabled, so
 * Invalid also reports enabled, and only Invalid requires migration.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Merge;

public static class PartMergeTypeExtensions
{
    public static bool IsMergeEnabled(this PartMergeType mergeType)
    {
        return mergeType != PartMergeType.Disabled;
    }

    public static bool IsMigrationRequired(this PartMergeType mergeType)
    {
        return mergeType == PartMergeType.Invalid;
    }
}
