using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges
{
    /// <summary>
    /// The ridge settings of a framing configuration: one block for each kind of ridge (simple,
    /// stepped and cripple ridges on top and bottom plates, and the middle stud) and the stud counts.
    /// A ridge kind is used when its block places any beam.
    /// </summary>
    public class FrameRidgeSettings
    {
        public RidgeBlock SimpleTopPlateRidge { get; set; } = new RidgeBlock();

        public RidgeBlock SteppedTopPlateRidge { get; set; } = new RidgeBlock();

        public RidgeBlock CrippleTopPlateRidge { get; set; } = new RidgeBlock();

        public RidgeBlock SimpleBottomPlateRidge { get; set; } = new RidgeBlock();

        public RidgeBlock SteppedBottomPlateRidge { get; set; } = new RidgeBlock();

        public RidgeBlock CrippledBottomPlateRidge { get; set; } = new RidgeBlock();

        public RidgeBlock MiddleStudRidge { get; set; } = new RidgeBlock();

        public InsertRidgeStudsSettings RidgeSettings { get; set; } = new InsertRidgeStudsSettings();

        private RidgeBlock[] AllBlocks => new[]
        {
            SimpleTopPlateRidge, SteppedTopPlateRidge, CrippleTopPlateRidge,
            SimpleBottomPlateRidge, SteppedBottomPlateRidge, CrippledBottomPlateRidge, MiddleStudRidge
        };

        public bool IsAnyRidges()
        {
            foreach (var block in AllBlocks)
            {
                if (block.HasRidges()) return true;
            }
            return false;
        }

        /// <summary>
        /// Corner ridges are the stepped ones.
        /// </summary>
        public bool IsTopCornerRidges() => SteppedTopPlateRidge.HasRidges();

        public bool IsBottomCornerRidges() => SteppedBottomPlateRidge.HasRidges();

        public bool IsAnyCornerRidges() => IsTopCornerRidges() || IsBottomCornerRidges();

        public bool IsTopCrippleOrCornerCripple() => CrippleTopPlateRidge.HasRidges();

        public bool IsBottomCrippleOrCornerCripple() => CrippledBottomPlateRidge.HasRidges();

        public void SetRidgeCountsToOneIfZero()
        {
            foreach (var block in AllBlocks)
            {
                block.SetAtLeastOneBeamIfNoBeamsSet();
            }
        }

        /// <summary>
        /// The join of a ridge of the given type: the stepped or the simple ridge block, the top
        /// plate's one when it places beams, else the bottom plate's; null for any other type.
        /// </summary>
        public CustomConnectionBase Pick(RidgeType? ridgeType)
        {
            switch (ridgeType)
            {
                case RidgeType.Steeped:
                    return SteppedTopPlateRidge.HasRidges() ? SteppedTopPlateRidge.Block : SteppedBottomPlateRidge.Block;
                case RidgeType.NonSteeped:
                    return SimpleTopPlateRidge.HasRidges() ? SimpleTopPlateRidge.Block : SimpleBottomPlateRidge.Block;
                default:
                    return null;
            }
        }
    }
}
