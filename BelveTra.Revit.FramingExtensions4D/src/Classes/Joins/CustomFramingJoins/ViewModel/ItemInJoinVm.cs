using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel
{
    /// <summary>
    /// One row of a custom join: how many members of a type are placed, where in the join, how
    /// they are rotated, aligned, extended and cut. Stored with the join definition.
    /// </summary>
    public class ItemInJoinVm
    {
        public int Count { get; set; } = 1;

        public double Spacing { get; set; }

        public JoinItemPossition Position { get; set; } = JoinItemPossition.Standart;

        public JoinItemAllignType AllignType { get; set; } = JoinItemAllignType.None;

        public JoinItemRotatedPositionType RotatedPosition { get; set; } = JoinItemRotatedPositionType.None;

        public bool Rotate90 { get; set; }

        public bool Rotate180 { get; set; }

        public bool DepthByLayer { get; set; }

        public bool PreAssembled { get; set; }

        public bool IsDiagonalBraceGroup { get; set; }

        public bool ReplaceTypeWithExternalType { get; set; }

        public bool IsTypeAndDepthByCoreEnabled { get; set; } = true;

        public bool IsSelectedInUI { get; set; }

        public SerializedTypeByDepth TypeDefinition { get; set; }

        public ExtendEndsData ExtendEnds { get; set; } = ExtendEndsData.GetDefault();

        public TrimmerData TrimmerData { get; set; }

        public BuildInPlaceSettings BuildInPlaceSettings { get; set; } = new BuildInPlaceSettings();

        public CustomCutSettings CutSettings { get; set; } = new CustomCutSettings();

        /// <summary>
        /// The members are placed with their facing flipped.
        /// </summary>
        public bool Flip { get; set; }

        /// <summary>
        /// The members cut the members they meet (not the other way round).
        /// </summary>
        public bool CutsOtherElements => CutSettings?.CutType == BridgingCutType.BridgingElementCutsOtherElements;
    }
}
