using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// The king studs of an opening seen through their custom joints: it shares the studs of the
    /// king manager it is made from and measures the left and right king blocks, each laid out from
    /// the opening outwards across the frame.
    /// </summary>
    public class CustomJoinKingStudManager : KingStudManager
    {
        private readonly FrameVectorBase _fv;
        private readonly CustomJoinDimensionAnalyzer _leftAnalyzer;
        private readonly CustomJoinDimensionAnalyzer _rightAnalyzer;

        public KingStudManager KingStudManager { get; }
        public CustomKingType CustomKingType { get; }

        public CustomJoinKingStudManager(KingStudManager kingStudManager, CustomKingType customKingType, Document doc, double currentLayerWidth, FrameVectorBase fv, TotalFrame frame)
        {
            KingStudManager = kingStudManager;
            CustomKingType = customKingType;
            _fv = fv;
            if (kingStudManager != null)
            {
                LeftStuds = kingStudManager.LeftStuds;
                RightStuds = kingStudManager.RightStuds;
                AttachedToOpeningUid = kingStudManager.AttachedToOpeningUid;
                IsPreassembled = kingStudManager.IsPreassembled;
                TrimmersType = kingStudManager.TrimmersType;
                CountLeft = kingStudManager.CountLeft;
                CountRight = kingStudManager.CountRight;
                Rotate180First = kingStudManager.Rotate180First;
                Rotate180Second = kingStudManager.Rotate180Second;
                AdditionalLeftKingsOffset = kingStudManager.AdditionalLeftKingsOffset;
                AdditionalRightKingsOffset = kingStudManager.AdditionalRightKingsOffset;
            }
            var left = customKingType?.GetCustomConnection(true);
            var right = customKingType?.GetCustomConnection(false);
            if (left != null) _leftAnalyzer = new CustomJoinDimensionAnalyzer(left, currentLayerWidth, doc);
            if (right != null) _rightAnalyzer = new CustomJoinDimensionAnalyzer(right, currentLayerWidth, doc);
        }

        private XYZ GetXAxis(FrameSide side) => side == FrameSide.Right ? _fv.LeftToRight : _fv.LeftToRight.Negate();

        private CustomJoinDimensionAnalyzer GetAnalyzer(FrameSide side) => side == FrameSide.Right ? _rightAnalyzer : _leftAnalyzer;

        /// <summary>
        /// Width of the king block of the side.
        /// </summary>
        public double GetOffsetWidth(FrameSide side) => GetAnalyzer(side)?.GetCustomDimension(GetXAxis(side), _fv.Normal) ?? 0;

        /// <summary>
        /// Width of the king nearest to the opening.
        /// </summary>
        public double GetFirstItemDimension(FrameSide side) => GetAnalyzer(side)?.GetCustomDimensionFirstItem(GetXAxis(side), _fv.Normal) ?? 0;

        /// <summary>
        /// Width of the king farthest from the opening.
        /// </summary>
        public double GetLastItemDimension(FrameSide side) => GetAnalyzer(side)?.GetCustomDimensionLastItem(GetXAxis(side), _fv.Normal) ?? 0;

        /// <summary>
        /// Width of the king block without the king nearest to the opening.
        /// </summary>
        public double GetWidthWithoutFirstElement(FrameSide side) => GetAnalyzer(side)?.GetCustomDimensionWithoutFirstItem(GetXAxis(side), _fv.Normal) ?? 0;

        /// <summary>
        /// From the side of the opening to the center of the outermost king, with the side's
        /// additional king offset.
        /// </summary>
        public double GetDistanceToLastKingCenter(FrameSide side)
        {
            return GetAdditionalOffset(side) + (GetAnalyzer(side)?.GetCustomDimensionToLastMidPoint(GetXAxis(side), _fv.Normal) ?? 0);
        }
    }
}
