/*
 * Links a custom join block to its ridge block settings, and adds extension methods that test for
 * ridge beams and force at least one beam when none are set.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges
{
    public class RidgeBlock
    {
        public RidgeBlockSettings BlockSettings { get; set; } = new RidgeBlockSettings();
        public CustomConnectionBase Block { get; set; }
    }

    public static class RidgeBlockExtensions
    {
        public static bool HasRidges(this RidgeBlock ridgeBlock)
        {
            // Any null along the chain makes the lifted comparison false, so a missing block reads
            // as having no ridges.
            return ridgeBlock?.Block?.Definition?.GetTotalBeamCount() > 0;
        }

        /// <summary>
        /// When the block has no beams, sets the first item's count to 1. It does nothing when
        /// there are no items. It also returns early whenever any beam is already counted.
        /// </summary>
        public static void SetAtLeastOneBeamIfNoBeamsSet(this RidgeBlock ridgeBlock)
        {
            if (!ridgeBlock.HasRidges())
            {
                ItemInJoinVm itemInJoinVm = ridgeBlock?.Block?.Definition?.Items?.FirstOrDefault()?.JoinItemDefinition;

                if(itemInJoinVm != null)
                {
                    itemInJoinVm.Count = 1;
                }
            }
        }
    }
}
