using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// Dimensions of the top or bottom trimmer blocks of an opening side: each block is laid out
    /// from the opening side outwards (x) across the frame (y).
    /// </summary>
    public class CustomTopBottomTrimmerStudManager
    {
        private readonly CustomTopBottomTrimmerType _trimmerType;
        private readonly Document _doc;
        private readonly TotalFrame _frame;

        public TrimmerStudManager Manager { get; }

        public CustomTopBottomTrimmerStudManager(TrimmerStudManager manager, CustomTopBottomTrimmerType trimmerType, Document doc, TotalFrame frame)
        {
            Manager = manager;
            _trimmerType = trimmerType;
            _doc = doc;
            _frame = frame;
        }

        private CustomConnectionBase GetBlock(FrameSide side) => side == FrameSide.Right && !_trimmerType.IsSymetrical ? _trimmerType.Right : _trimmerType.Left;

        private XYZ GetXAxis(FrameSide side) => side == FrameSide.Right ? _frame.CommonWallFrameInfo.FrameV.LeftToRight : _frame.CommonWallFrameInfo.FrameV.LeftToRight.Negate();

        private CustomTrimmerPassThroughAnalyzer GetAnalyzer(FrameSide side) => new CustomTrimmerPassThroughAnalyzer(GetBlock(side), _frame.GetCurrentLayerWidth(), _doc,
            GetXAxis(side), _frame.CommonWallFrameInfo.FrameV.Normal, _frame.GetIFamilySymbolAndDimensionDataProvider());

        /// <summary>
        /// Width of the trimmer nearest to the opening.
        /// </summary>
        public double GetFirstItemDimension(FrameSide side) => GetAnalyzer(side).GetCustomDimensionFirstItem(GetXAxis(side), _frame.CommonWallFrameInfo.FrameV.Normal);

        public double GetFirstItemSpacing(FrameSide side) => GetBlock(side)?.Definition?.Items?.FirstOrDefault()?.JoinItemDefinition?.Spacing ?? 0;

        /// <summary>
        /// Width of the whole block, with the spacing before its first item when asked.
        /// </summary>
        public double GetBlockWidth(FrameSide side, bool addFirstItemSpacing) =>
            new CustomJoinDimensionAnalyzer(GetBlock(side), _frame.GetCurrentLayerWidth(), _doc, _frame.GetIFamilySymbolAndDimensionDataProvider())
                .GetCustomDimension(GetXAxis(side), _frame.CommonWallFrameInfo.FrameV.Normal, addFirstItemSpacing);

        /// <summary>
        /// Width of the trimmer farthest from the opening, which the next members connect to.
        /// </summary>
        public double GetLastConnectableElementFlange(FrameSide side) => GetAnalyzer(side).GetCustomDimensionLastItem(GetXAxis(side), _frame.CommonWallFrameInfo.FrameV.Normal);
    }
}
