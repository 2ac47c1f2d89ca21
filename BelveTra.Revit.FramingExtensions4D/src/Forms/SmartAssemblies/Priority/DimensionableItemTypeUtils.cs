/*
 * Extension helpers on DimensionableItemType: openings and closed-loop holes form one group, and
 * short dimensions are enabled for exactly that group.
 */
namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.Priority;

public static class DimensionableItemTypeUtils
{
    public static bool IsShortDiemnsionEnabled(this DimensionableItemType item)
    {
        return item.IsOpeningOrClosedLoopHole();
    }

    public static bool IsOpeningOrClosedLoopHole(this DimensionableItemType item)
    {
        // Only these two values match; any other value, including an undefined numeric one, gives
        // false.
        return item is DimensionableItemType.Openings or DimensionableItemType.ClosedLoopHoles;
    }
}
