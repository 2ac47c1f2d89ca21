using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.Frame.FrameElements.Opening;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Trimmer
{
    /// <summary>
    /// The trimmer studs of one side pair of an opening, placed by the opening's trimmer blocks.
    /// </summary>
    public class SingleTrimmerStudManager : TrimmerStudManager
    {
        public CustomTrimmerType CustomTrimmerType { get; set; }

        public CustomTopBottomTrimmerType CustomTopTrimmerType { get; set; }

        /// <summary>
        /// Uid of the in-between trimmers of a joined opening this manager belongs to.
        /// </summary>
        public string InBetweenUid { get; set; }

        public SingleTrimmerStudManager() : base() { }

        public SingleTrimmerStudManager(int count) : base(count) { }

        private CustomTrimmerPassThroughAnalyzer _leftAnalyzer;
        private CustomTrimmerPassThroughAnalyzer _rightAnalyzer;
        private FrameVectorBase _fv;

        /// <summary>
        /// Builds the analyzers of the left and right trimmer blocks. Each block is laid out from
        /// the opening side outwards (x) across the frame (y).
        /// </summary>
        public void InitCustomTypeAnalyzer(double currentLayerWidth, Document doc, FrameVectorBase fv, IFamilySymbolAndDimensionDataProvider familySymbolAndDimensionProvider = null)
        {
            _fv = fv;
            if (CustomTrimmerType?.CustomTypeLeft != null)
                _leftAnalyzer = new CustomTrimmerPassThroughAnalyzer(CustomTrimmerType.CustomTypeLeft, currentLayerWidth, doc, GetXAxis(FrameSide.Left), fv.Normal, familySymbolAndDimensionProvider);
            if (CustomTrimmerType?.CustomTypeRight != null)
                _rightAnalyzer = new CustomTrimmerPassThroughAnalyzer(CustomTrimmerType.CustomTypeRight, currentLayerWidth, doc, GetXAxis(FrameSide.Right), fv.Normal, familySymbolAndDimensionProvider);
        }

        private XYZ GetXAxis(FrameSide side) => side == FrameSide.Right ? _fv.LeftToRight : _fv.LeftToRight.Negate();

        private CustomTrimmerPassThroughAnalyzer GetAnalyzer(FrameSide side) => side == FrameSide.Right ? _rightAnalyzer : _leftAnalyzer;

        /// <summary>
        /// As the base, with the flange of the trimmer that stops the pass instead of the trimmer.
        /// </summary>
        public bool GetPassThroughDistanceTop(Document doc, out double distance, out double itemDimension, StudType headerStudType, FrameSide side)
        {
            return GetPassThrough(true, headerStudType, side, out distance, out itemDimension, out int _);
        }

        public bool GetPassThroughDistanceBottom(Document doc, out double distance, out double itemDimension, FrameSide side)
        {
            return GetPassThrough(false, StudType.INVALID, side, out distance, out itemDimension, out int _);
        }

        protected override bool GetPassThrough(bool top, StudType headerStudType, FrameSide side, out double distance, out double flange, out int index)
        {
            var analyzer = GetAnalyzer(side);
            if (analyzer == null) return base.GetPassThrough(top, headerStudType, side, out distance, out flange, out index);
            return top
                ? analyzer.GetPassThroughTopFromJoinStart(out distance, out flange, out index, headerStudType)
                : analyzer.GetPassThroughBottomFromJoinStart(out distance, out flange, out index);
        }

        /// <summary>
        /// Width of the trimmer block of the side.
        /// </summary>
        public double GetOffsetWidth(FrameSide side) => GetAnalyzer(side)?.GetWidth() ?? 0;

        /// <summary>
        /// Width of the trimmer nearest to the opening.
        /// </summary>
        public double GetFirstItemDimension(FrameSide side) => GetAnalyzer(side)?.GetCustomDimensionFirstItem(GetXAxis(side), _fv.Normal) ?? 0;

        /// <summary>
        /// Width of the trimmer farthest from the opening.
        /// </summary>
        public double GetLastItemDimension(FrameSide side) => GetAnalyzer(side)?.GetCustomDimensionLastItem(GetXAxis(side), _fv.Normal) ?? 0;

        public double GetWidthLeft() => GetOffsetWidth(FrameSide.Left);

        /// <summary>
        /// The trimmer beams of this layer, each with its framing beam and the block item it was
        /// placed by (left block for the left studs, right block for the right ones).
        /// </summary>
        public List<Tuple<FamilyInstance, Tuple<FramingBeam, ItemInJoinVm>>> GetAllBeamsAndFramingBeamsOnlyCurrentLayer(Document doc)
        {
            var result = new List<Tuple<FamilyInstance, Tuple<FramingBeam, ItemInJoinVm>>>();
            Add(doc, GetLeftSegments(), CustomTrimmerType?.CustomTypeLeft, result);
            Add(doc, GetRightSegments(), CustomTrimmerType?.CustomTypeRight, result);
            return result;
        }

        private static void Add(Document doc, List<VerticalFrameSegment> segments, Joins.CustomFramingJoins.Model.CustomConnectionBase block,
            List<Tuple<FamilyInstance, Tuple<FramingBeam, ItemInJoinVm>>> result)
        {
            if (block == null) return;
            var framingBeams = segments.SelectMany(x => x.ProfileCurve?.GetAllFramingBeams() ?? new List<FramingBeam>()).ToList();
            var beams = framingBeams.Select(x => x.GetBeam(doc) as FamilyInstance).ToList();
            var items = CustomJoinToBeamsBinder.BindBeamsToCustomJoinItems(beams, block);
            for (int i = 0; i < beams.Count; i++)
            {
                if (beams[i] != null && items.TryGetValue(i, out var item))
                {
                    result.Add(Tuple.Create(beams[i], Tuple.Create(framingBeams[i], item)));
                }
            }
        }
    }
}
