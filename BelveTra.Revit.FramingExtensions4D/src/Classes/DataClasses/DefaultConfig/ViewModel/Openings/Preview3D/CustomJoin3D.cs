using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings.Preview3D
{
    /// <summary>
    /// Placement model of the 3D opening preview. For the fixed sample opening of
    /// <see cref="OpeningPreviewModel"/> it gives the path (start and end point) of every member
    /// of the opening configuration: headers, sill, kings, trimmers, top/bottom trimmers and
    /// cripples. The section of each member comes from its 2D join drawing, which already places
    /// the items of one join next to each other, so all items of one join share one path; the
    /// i-th path of a list belongs to the i-th item of the join (cripples: one path per cripple).
    /// Preview units: 1 unit = 1 inch; the virtual members are 5 wide and 20 deep
    /// (<see cref="VirtualFamilySymbolAndDimensionProvider"/>).
    /// </summary>
    public class CustomJoin3D
    {
        private const double MemberWidth = 5.0;
        private const double MemberDepth = 20.0;
        private const double PreviewUnitsPerFoot = 12.0;
        private const int MaxCripples = 20;

        private readonly DefaultOpeningFrameInfoBase _openingConfig;

        private readonly List<ProfileCurve> _header = new List<ProfileCurve>();
        private readonly List<ProfileCurve> _topSupportHeader = new List<ProfileCurve>();
        private readonly List<ProfileCurve> _sill = new List<ProfileCurve>();
        private readonly List<ProfileCurve> _leftKing = new List<ProfileCurve>();
        private readonly List<ProfileCurve> _rightKing = new List<ProfileCurve>();
        private readonly List<ProfileCurve> _leftTrimmer = new List<ProfileCurve>();
        private readonly List<ProfileCurve> _rightTrimmer = new List<ProfileCurve>();
        private readonly List<ProfileCurve> _leftTopTrimmer = new List<ProfileCurve>();
        private readonly List<ProfileCurve> _rightTopTrimmer = new List<ProfileCurve>();
        private readonly List<ProfileCurve> _leftBottomTrimmer = new List<ProfileCurve>();
        private readonly List<ProfileCurve> _rightBottomTrimmer = new List<ProfileCurve>();
        private readonly List<ProfileCurve> _topCripple = new List<ProfileCurve>();
        private readonly List<ProfileCurve> _bottomCripple = new List<ProfileCurve>();

        /// <summary>The sample opening the rule parameters of the dialog are written into.</summary>
        public FrameOpening FOpening { get; }

        public OpeningPreviewModel OpeningPreviewModel { get; }

        public CustomJoin3D(Document doc, DefaultOpeningFrameInfoBase openingConfig, OpeningPreviewModel openingPreviewModel)
        {
            _openingConfig = openingConfig;
            OpeningPreviewModel = openingPreviewModel ?? new OpeningPreviewModel(false);
            FOpening = new FrameOpening();
            InitKingTrimmer(doc);
        }

        public List<ProfileCurve> GetHeader() => _header;
        public List<ProfileCurve> GetTopSupportHeader() => _topSupportHeader;
        public List<ProfileCurve> GetSill() => _sill;
        public List<ProfileCurve> GetLeftKing() => _leftKing;
        public List<ProfileCurve> GetRightKing() => _rightKing;
        public List<ProfileCurve> GetLeftTrimmer() => _leftTrimmer;
        public List<ProfileCurve> GetRightTrimmer() => _rightTrimmer;
        public List<ProfileCurve> GetLeftTopTrimmer() => _leftTopTrimmer;
        public List<ProfileCurve> GetRightTopTrimmer() => _rightTopTrimmer;
        public List<ProfileCurve> GetLeftBottomTrimmer() => _leftBottomTrimmer;
        public List<ProfileCurve> GetRightBottomTrimmer() => _rightBottomTrimmer;
        public List<ProfileCurve> GetTopCripple() => _topCripple;
        public List<ProfileCurve> GetBottomCripple() => _bottomCripple;

        /// <summary>
        /// Recomputes all member paths from the current configuration (called after every change
        /// of the join definitions or rule parameters).
        /// </summary>
        public void InitKingTrimmer(Document doc)
        {
            foreach (var list in new[] { _header, _topSupportHeader, _sill, _leftKing, _rightKing, _leftTrimmer, _rightTrimmer,
                         _leftTopTrimmer, _rightTopTrimmer, _leftBottomTrimmer, _rightBottomTrimmer, _topCripple, _bottomCripple })
                list.Clear();
            if (_openingConfig == null) return;

            var m = OpeningPreviewModel;
            double left = m.LeftWindowLine.Origin.X;
            double right = m.RightWindowLine.Origin.X;
            double bottom = OpeningPreviewModel.WallBottomZ;
            double top = OpeningPreviewModel.WallTopZ;
            bool hasSill = !m.IsDoors && m.SillZ > bottom;

            int leftTrimmers = Count(_openingConfig.CustomTrimmerType?.CustomTypeLeft);
            int rightTrimmers = Count(_openingConfig.CustomTrimmerType?.CustomTypeRight);
            double leftTrimmerWidth = leftTrimmers * MemberWidth;
            double rightTrimmerWidth = rightTrimmers * MemberWidth;

            // Trimmers stand on the bottom plate at the opening sides and carry the header.
            AddLines(_leftTrimmer, leftTrimmers, new XYZ(left, 0, bottom), new XYZ(left, 0, m.HeaderZ));
            AddLines(_rightTrimmer, rightTrimmers, new XYZ(right, 0, bottom), new XYZ(right, 0, m.HeaderZ));

            // Kings run from bottom plate to top plate, outside the trimmers.
            double kingLeftX = left - leftTrimmerWidth;
            double kingRightX = right + rightTrimmerWidth;
            AddLines(_leftKing, Count(_openingConfig.CustomKingType?.CustomKingTypeLeft), new XYZ(kingLeftX, 0, bottom), new XYZ(kingLeftX, 0, top));
            AddLines(_rightKing, Count(_openingConfig.CustomKingType?.CustomKingTypeRight), new XYZ(kingRightX, 0, bottom), new XYZ(kingRightX, 0, top));

            // Header spans over the trimmers, from king to king; the top support header lies on it.
            AddLines(_header, Count(_openingConfig.CustommHeaderType), new XYZ(kingLeftX, 0, m.HeaderZ), new XYZ(kingRightX, 0, m.HeaderZ));
            double headerTop = Math.Min(top, m.HeaderZ + MemberDepth);
            AddLines(_topSupportHeader, Count(_openingConfig.CustommTopSupportHeaderType), new XYZ(kingLeftX, 0, headerTop), new XYZ(kingRightX, 0, headerTop));

            // Top trimmers: above the header at the opening sides, up to the top plate.
            AddLines(_leftTopTrimmer, Count(_openingConfig.CustomTopTrimmerType?.Left), new XYZ(left, 0, headerTop), new XYZ(left, 0, top));
            AddLines(_rightTopTrimmer, Count(_openingConfig.CustomTopTrimmerType?.Right), new XYZ(right, 0, headerTop), new XYZ(right, 0, top));

            // Top cripples between header and top plate, spread over the opening width.
            AddCripples(_topCripple, left, right, headerTop, top,
                _openingConfig.TopCrippleDistributeBySpacing, _openingConfig.TopCrippleStudSpacing, _openingConfig.TopCrippleStudCount,
                Count(_openingConfig.TopCrippleBlock?.CustomConnection));

            if (!hasSill) return;

            // Sill between the trimmers; bottom trimmers and bottom cripples below it.
            AddLines(_sill, Count(_openingConfig.CustomSillType), new XYZ(left, 0, m.SillZ), new XYZ(right, 0, m.SillZ));
            AddLines(_leftBottomTrimmer, Count(_openingConfig.CustomBottomTrimmerType?.Left), new XYZ(left, 0, bottom), new XYZ(left, 0, m.SillZ));
            AddLines(_rightBottomTrimmer, Count(_openingConfig.CustomBottomTrimmerType?.Right), new XYZ(right, 0, bottom), new XYZ(right, 0, m.SillZ));
            AddCripples(_bottomCripple, left, right, bottom, m.SillZ,
                _openingConfig.BottomCrippleDistributeBySpacing, _openingConfig.BottomCrippleStudSpacing, _openingConfig.BottomCrippleStudCount,
                Count(_openingConfig.BottomCrippleBlock?.CustomConnection));
        }

        private static int Count(CustomConnectionBase connection)
        {
            return connection?.Definition?.Items?.Count ?? 0;
        }

        private static void AddLines(List<ProfileCurve> target, int count, XYZ start, XYZ end)
        {
            if (start.IsAlmostEqualTo(end)) return;
            for (int i = 0; i < count; i++)
                target.Add(new ProfileCurve(Line.CreateBound(start, end)));
        }

        /// <summary>
        /// Cripple positions along the opening: by spacing (config feet, centered on the opening
        /// for <see cref="CrippleSpacingType.Centered"/>, else from the left side) or evenly by count.
        /// One path per cripple position and join item.
        /// </summary>
        private void AddCripples(List<ProfileCurve> target, double left, double right, double zFrom, double zTo,
            bool bySpacing, double spacingFeet, int count, int itemsPerCripple)
        {
            if (itemsPerCripple <= 0 || zTo - zFrom < 1e-6) return;
            double width = right - left;
            var xs = new List<double>();
            double spacing = spacingFeet * PreviewUnitsPerFoot;
            if (bySpacing && spacing > 1e-6)
            {
                int n = Math.Min(MaxCripples, (int)Math.Floor(width / spacing));
                if (n < 1) n = 1;
                double start = _openingConfig.CripleSpacingType == CrippleSpacingType.Centered
                    ? left + (width - (n - 1) * spacing) / 2.0
                    : left + spacing;
                for (int i = 0; i < n; i++)
                {
                    double x = start + i * spacing;
                    if (x > left && x < right) xs.Add(x);
                }
            }
            else
            {
                int n = Math.Max(0, Math.Min(MaxCripples, count));
                for (int i = 1; i <= n; i++) xs.Add(left + width * i / (n + 1));
            }
            foreach (double x in xs)
                for (int k = 0; k < itemsPerCripple; k++)
                    target.Add(new ProfileCurve(Line.CreateBound(new XYZ(x, 0, zFrom), new XYZ(x, 0, zTo))));
        }
    }
}
