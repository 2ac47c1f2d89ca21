using System;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple.PlacementDataCalculationStrategies;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// The cripple studs above the header or below the sill of an opening: their segments, and
    /// the settings that say how many there are and where they go.
    /// </summary>
    public class CrippleStudManager : TrimmerStudManager
    {
        public CrippleStudManager() : base()
        {
        }

        public CrippleStudManager(int count) : base(count)
        {
        }

        public CrippleStudManager(CrippleSettingsBase settings) : base(settings?.StudCount ?? 0)
        {
            ApplySettings(settings);
        }

        public int StudCount { get; set; } = 1;
        public double StartOffset { get; set; }

        /// <summary>
        /// Length of the zone the cripples are spread over, along the opening.
        /// </summary>
        public double Length { get; set; }
        public double TopCrippleStudSpacing { get; set; } = 2.0;
        public double BottomCrippleStudSpacing { get; set; } = 2.0;
        public bool DistributeBySpacing { get; set; } = true;
        public CrippleSpacingType SpacingType { get; set; } = CrippleSpacingType.Centered;
        public bool UseTrimmerFamilyForTopCripples { get; set; }
        public bool DiagonalPlacingCripple { get; set; }
        public double DiagonalOffset { get; set; }
        public bool CreateVerticalsInHeaderSill { get; set; }
        public CrippleType CriplePanelType { get; set; } = CrippleType.Pratt;
        public bool TopAndBottomCripplesAreSame { get; set; } = true;
        public bool AlignBottomCripplesWithTopCripples { get; set; } = true;
        public bool Rotate180First { get; set; }

        /// <summary>
        /// The left side of the opening, where the cripple zone starts.
        /// </summary>
        public ProfileCurve OpeningLeftSideCurve { get; set; }

        /// <summary>
        /// Takes the values of top or bottom cripple settings; their one spacing is both spacings
        /// of the manager (the layouts read the top or the bottom one by their kind, not by the
        /// manager's).
        /// </summary>
        public void ApplySettings(CrippleSettingsBase settings)
        {
            if (settings == null)
            {
                return;
            }
            StudCount = settings.StudCount;
            StartOffset = settings.StartOffset;
            DistributeBySpacing = settings.DistributeBySpacing;
            SpacingType = settings.SpacingType;
            UseTrimmerFamilyForTopCripples = settings.UseTrimmerFamilyForTopCripples;
            TopCrippleStudSpacing = BottomCrippleStudSpacing = settings.Spacing;
            if (settings is TopCrippleSettings top)
            {
                DiagonalPlacingCripple = top.DiagonalPlacing;
                DiagonalOffset = top.DiagonalOffset;
                CreateVerticalsInHeaderSill = top.CreateVerticalsInHeaderSill;
                CriplePanelType = top.PanelType;
                TopAndBottomCripplesAreSame = top.TopAndBottomCripplesAreSame;
                Rotate180First = top.Rotate180;
            }
            else if (settings is BottomCrippleSettings bottom)
            {
                AlignBottomCripplesWithTopCripples = bottom.AlignBottomCripplesWithTopCripples;
                Rotate180First = bottom.Rotate180First;
            }
        }

        public TopCrippleSettings GetTopCrippleSettings()
        {
            var result = new TopCrippleSettings()
            {
                DiagonalPlacing = DiagonalPlacingCripple,
                DiagonalOffset = DiagonalOffset,
                CreateVerticalsInHeaderSill = CreateVerticalsInHeaderSill,
                PanelType = CriplePanelType,
                TopAndBottomCripplesAreSame = TopAndBottomCripplesAreSame,
                Rotate180 = Rotate180First,
            };
            FillBase(result, TopCrippleStudSpacing);
            return result;
        }

        public BottomCrippleSettings GetBottomCrippleSettings()
        {
            var result = new BottomCrippleSettings()
            {
                AlignBottomCripplesWithTopCripples = AlignBottomCripplesWithTopCripples,
                Rotate180First = Rotate180First,
            };
            FillBase(result, BottomCrippleStudSpacing);
            return result;
        }

        private void FillBase(CrippleSettingsBase settings, double spacing)
        {
            settings.StudCount = StudCount;
            settings.StartOffset = StartOffset;
            settings.Spacing = spacing;
            settings.DistributeBySpacing = DistributeBySpacing;
            settings.SpacingType = SpacingType;
            settings.UseTrimmerFamilyForTopCripples = UseTrimmerFamilyForTopCripples;
        }

        /// <summary>
        /// Where the cripples go along a zone of the given length, by the spacing type. A centered
        /// layout spaced by a distance stretches its spacing to fill the zone unless that is not
        /// allowed. The offset is measured from the zone's left end; from the right end when
        /// placing right to left (from the end: the other way round; an offset from the start: never).
        /// </summary>
        public CripplePlacementData GetCripplePlacementData(double length, TotalFrame frame, Document doc,
            FrameOpening fOpening = null, bool isBottom = false, bool leftToRight = true, bool allowStretchCripples = true)
        {
            ICalculateCrippleData strategy;
            switch (SpacingType)
            {
                case CrippleSpacingType.OffsetFromStart:
                    strategy = new OffsetFromStartStrategy(this);
                    break;
                case CrippleSpacingType.FromStart:
                case CrippleSpacingType.FromEnd:
                    strategy = new FromStartStrategy(this);
                    break;
                default:
                    strategy = DistributeBySpacing && allowStretchCripples
                        ? new MaxSpacingStrategy(this, isBottom)
                        : new CenteredStrategy(isBottom ? BottomCrippleStudSpacing : TopCrippleStudSpacing, StudCount, !DistributeBySpacing);
                    break;
            }

            var data = strategy.CalculateTopCrippleData(length);
            // The offset the nearest-left-stud aligner sets is always measured from the zone's start.
            bool fromOtherEnd = (SpacingType == CrippleSpacingType.FromEnd) == leftToRight && SpacingType != CrippleSpacingType.OffsetFromStart;
            if (SpacingType != CrippleSpacingType.Centered && fromOtherEnd && data.NeededCount > 0)
            {
                data.StartOffset = length - data.StartOffset - (data.NeededCount - 1) * data.Spacing;
            }
            if (fOpening != null)
            {
                data.GeomericInfo.CrippleZoneStartPoint = GetCrippleStartPoint(frame, doc, isBottom, fOpening);
                data.GeomericInfo.CrippleZoneEndPoint = data.GeomericInfo.CrippleZoneStartPoint + frame.CommonWallFrameInfo.FrameV.LeftToRight * length;
            }
            return data;
        }

        /// <summary>
        /// The start of the cripple zone, where the offset of the first cripple is measured from: the left
        /// end of the opening's top (or, below it, bottom) line less the first cripple's offset.
        /// </summary>
        public XYZ GetCrippleStartPoint(TotalFrame frame, Document doc, bool isBottom, FrameOpening fOpening)
        {
            var fv = frame.CommonWallFrameInfo.FrameV;
            Line top = isBottom ? fOpening.OpeningInfo.GetBottomLine(fv) : fOpening.OpeningInfo.GetTopLine(fv);
            XYZ left = top.GetEndPoint(0).DotProduct(fv.LeftToRight) <= top.GetEndPoint(1).DotProduct(fv.LeftToRight) ? top.GetEndPoint(0) : top.GetEndPoint(1);
            return left - fv.LeftToRight * TopCrippleSegmentsCalculator.GetTopCrippleInitialOffset(fOpening, frame, doc, Frame.FrameSide.Left, out _);
        }

        /// <summary>
        /// Diagonal cripples: the number of diagonals across the zone (by spacing or the fixed
        /// count) and how far each is lengthened inside and outside the zone (the diagonal offset).
        /// </summary>
        public int CalculateTopDiagonalData(double length, out double dLengthenInside, out double dLengthenOutside)
        {
            dLengthenInside = DiagonalOffset;
            dLengthenOutside = DiagonalOffset;
            if (!DistributeBySpacing)
            {
                return StudCount;
            }
            if (TopCrippleStudSpacing <= 0)
            {
                return 0;
            }
            return Math.Max(1, (int)Math.Ceiling(length / TopCrippleStudSpacing - 1e-9));
        }

        /// <summary>
        /// Keeps the first left segment and removes the others with their beams.
        /// </summary>
        public void ClearNonFirstLeftSegments(Document doc)
        {
            var segments = LeftStuds?.Segments;
            if (segments == null || segments.Count < 2)
            {
                return;
            }
            foreach (var segment in segments.Skip(1))
            {
                segment?.ProfileCurve?.RemoveAllBeams(doc);
            }
            segments.RemoveRange(1, segments.Count - 1);
        }
    }
}
