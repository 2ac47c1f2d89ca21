/*
 * Builds vertical stud lines for a wall frame by copying the stud positions of another frame, and
 * holds the settings for studs between openings. The calculator reads the other frame's studs,
 * frame ends and top cripples once, in its constructor. When the groups are requested, it keeps
 * only the members whose beam faces along this wall's left-to-right vector. It drops a vertical
 * line from each kept member's start point through this frame's profile and adds the resulting
 * segments to the left group. StudsBetweenOpeningOptions moves its three settings to and from rule
 * parameters using fixed keys, so both directions must use the same keys.
 */
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement.FetchSettings;
using BelveTra.Revit.FramingExtensions4D.Forms;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator.BetweenOpenings
{

    /// <summary>
    /// The list of lines to align with is fetched once when the object is built, so changes to the
    /// other frame after that are not seen.
    /// </summary>
    public class AlignWithOtherFrameStudsCalculator : BySpacingStudCalculator, IStudsCalculator
    {
        private readonly IProvider<List<LineBeamAndSegmentUID>> _alignWith;

        /// <summary>
        /// The fetch settings start from "none" and turn on only studs, frame ends and top
        /// cripples; clearing OpeningSettings.None is what lets the top-cripple flag apply. The
        /// other frame is queried with this wall host's document.
        /// </summary>
        public AlignWithOtherFrameStudsCalculator(WallFramingManager frameManager, TotalFrame frameToAlignWith) : base(frameManager)
        {
            var getting = FetchVerticalLinesAndBeamsSettings.GetNoneSettings();
            getting.Studs = true;
            getting.FrameEnds = true;
            getting.OpeningSettings.None = false;
            getting.OpeningSettings.TopCripple = true;
            var verticalsToAlign = frameToAlignWith.GetVerticalLinesAndBeams(_wallFramingManager.FrameHost.Document, null, getting, true);
            _alignWith = new QuickProvider<List<LineBeamAndSegmentUID>>(verticalsToAlign);
        }

        /// <summary>
        /// Only the left group is filled; the right group is returned empty. The value 1 is not a
        /// stud spacing: it is the lengthen distance for the retry intersection and is also passed
        /// to AddSegments.
        /// </summary>
        public new void GetLeftRightStudGroups(out VerticalFrameSegmentGroup leftVerticalSegmentGroup, out VerticalFrameSegmentGroup rightVerticalSegmentGroup)
        {
            leftVerticalSegmentGroup = new VerticalFrameSegmentGroup(FrameSide.Left);
            rightVerticalSegmentGroup = new VerticalFrameSegmentGroup(FrameSide.Right);

            var spacing = 1;
            List<List<XYZ>> framingStudPoints = GetStudPoints(Filter(_alignWith.Provide()), spacing);
            AddSegments(leftVerticalSegmentGroup, framingStudPoints, new Geometry.Comparers.XYZ_ByDirectionComparer(_wallFramingManager.Frame.CommonWallFrameInfo.FrameV.BottomToTop), spacing, FrameSide.Left);
        }


        /// <summary>
        /// Keeps a member when its beam's facing orientation matches this host's left-to-right
        /// vector in either sense, so members from the other frame that face another way are left
        /// out.
        /// </summary>
        private List<LineBeamAndSegmentUID> Filter(List<LineBeamAndSegmentUID> alignWith)
        {
            return alignWith.Where(x => (x.SegmentBeam?.FacingOrientation).IsVectorsEqualAnySide(_wallFramingManager.FrameHost.Fv.LeftToRight)).ToList();
        }

        /// <summary>
        /// For each vertical, builds an unbounded line from its segment's start point along the
        /// frame's bottom-to-top vector and intersects it with the host profile. If the plain
        /// intersection finds nothing, it retries with the line lengthened by lengthenDist. Hits
        /// are pushed onto the profile plane and added as one point list per vertical, and a
        /// vertical with no hit adds nothing. Any exception ends the loop silently and returns the
        /// lists gathered so far, so a caller can get fewer lists than verticals.
        /// </summary>
        public List<List<XYZ>> GetStudPoints(List<LineBeamAndSegmentUID> verticals, double lengthenDist)
        {
            List<List<XYZ>> result = new List<List<XYZ>>();

            try
            {
                FrameDatumPlane frameDatumPlane = _wallFramingManager.FrameHostProfile.ProfilePlane;
                XYZ direction = _wallFramingManager.Frame.CommonWallFrameInfo.FrameV.BottomToTop;

                IntersectManager intersect = new IntersectManager(_wallFramingManager.FrameHostProfile.Profile, _wallFramingManager.DatumPlane);

                foreach (LineBeamAndSegmentUID line in verticals)
                {
                    var pp = line.SegmentLine.GetEndPoint(0);
                    var pick = LineUtils.NewLineUnbound(pp, direction);
                    var array = intersect.Intersect(pick, 0);
                    if (array != null && array.Count > 0)
                    {
                        array = frameDatumPlane.PushPointsOnPlane(array);
                        result.Add(array);
                    }
                    else
                    {
                        array = intersect.Intersect(pick, lengthenDist);
                        if (array != null && array.Count > 0)
                        {
                            array = frameDatumPlane.PushPointsOnPlane(array);
                            result.Add(array);
                        }
                    }
                }
            }
            catch
            {

            }

            return result;
        }
    }

    /// <summary>
    /// IsKingsDependent is true only for the two alignment values that refer to opening kings, the
    /// axis and the sides; every other value gives false.
    /// </summary>
    public static class BetweenOpeningsStudAlignmentTypeExtensions
    {
        public static bool IsKingsDependent(this BetweenOpeningsStudAlignmentType enu) => enu == BetweenOpeningsStudAlignmentType.AlignWithOpeningKinAxis
                                                                                        || enu == BetweenOpeningsStudAlignmentType.AlignWithOpeningKingSides;
    }

    /// <summary>
    /// The defaults are: align with openings' first/last offset on, and zero-volume elements
    /// excluded. AlignmentType keeps the enum's default until it is read from rule parameters.
    /// </summary>
    public class StudsBetweenOpeningOptions
    {
        public BetweenOpeningsStudAlignmentType AlignmentType;
        public bool UseFirstLastOffsetForOpenings = true;
        public bool IncludeZeroVolumeElements = false;

        /// <summary>
        /// Returns true only when the alignment type is not None and the frame has at least one
        /// opening. A frame with no openings falls back to the false result even when an alignment
        /// type is set.
        /// </summary>
        public static bool IsAlignByOpenings(TotalFrame frame)
        {
            if(frame.CommonWallFrameInfo.ToolsSettings.StudsBetweenOpeningOptions.AlignmentType != BetweenOpeningsStudAlignmentType.None)
            {
                if(frame?.FrameOpenings?.Any() == true)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each enum value becomes an option whose key is the value's name and whose text is its
        /// description. The current value is stored as its name, which is why the data type is
        /// string.
        /// </summary>
        public void CreateRuleParameters(ObservableCollectionEx<RuleParameterExtended> typeParameters)
        {
            var alignType = new RuleParameterExtended
            {
                Name = "StudsBetweenOpeningOptions.AlignmentType",
                Caption = Utils.FramingLocalizationUtils.GetString("globalCaptionStudsBetweenOpeningsAlignWith"),
            };
            foreach (BetweenOpeningsStudAlignmentType item in System.Enum.GetValues(typeof(BetweenOpeningsStudAlignmentType)))
            {
                alignType.AddKeyValue(System.Enum.GetName(typeof(BetweenOpeningsStudAlignmentType), item), Utils.EnumHellper.GetDescription(item));
            }
            alignType.SetDataType(typeof(string));
            alignType.ValueString = System.Enum.GetName(typeof(BetweenOpeningsStudAlignmentType), AlignmentType);

            // The fourth argument is true for the first flag, while for the zero-volume flag it
            // follows TreeNodesInfoVM.IsConcreteVisible().
            var useFirstLastOffsetForOpenings = RuleParameterExtended.CreateBooleanParameter("rpUseFirstLastSpacingBetweenOpenings", Utils.FramingLocalizationUtils.GetString("globalCaptionUseFirstLastOffsetForOpenings"), UseFirstLastOffsetForOpenings, true, null);
            var includeZeroVolumeElements = RuleParameterExtended.CreateBooleanParameter("rpIncludeZeroVolumeElements",
                                                                                            Utils.FramingLocalizationUtils.GetString("globalCaptionStudsBetweenOpeningsIncludeZeroVolumeElements"),
                                                                                            IncludeZeroVolumeElements,
                                                                                            TreeNodesInfoVM.IsConcreteVisible());

            typeParameters.Add(alignType);
            typeParameters.Add(useFirstLastOffsetForOpenings);
            typeParameters.Add(includeZeroVolumeElements);

            // Applies the read-only rule once right after creation, so the two flags start locked
            // when the alignment type is None.
            AlignTypePropertyChanged(typeParameters);
        }

        /// <summary>
        /// Reads the values back using the same keys that CreateRuleParameters used. Each update is
        /// given the current field value, which it receives as its fallback.
        /// </summary>
        public void UpdateFromRuleParameters(ObservableCollectionEx<RuleParameterExtended> allParameters)
        {
            UseFirstLastOffsetForOpenings = allParameters.UpdateBoolean("rpUseFirstLastSpacingBetweenOpenings", UseFirstLastOffsetForOpenings);
            IncludeZeroVolumeElements = allParameters.UpdateBoolean("rpIncludeZeroVolumeElements", IncludeZeroVolumeElements);
            AlignmentType = allParameters.UpdateEnum("StudsBetweenOpeningOptions.AlignmentType", AlignmentType);
        }

        /// <summary>
        /// Run when the alignment type changes. Both boolean parameters become read-only when the
        /// type is None and editable otherwise. Any failure, such as a missing parameter, is
        /// swallowed and the read-only states stay as they were.
        /// </summary>
        public static void AlignTypePropertyChanged(ObservableCollectionEx<RuleParameterExtended> parameters)
        {
            try
            {
                // If the alignment parameter cannot be read, None is passed as the fallback, which
                // would lock both flags.
                BetweenOpeningsStudAlignmentType alignType = parameters.UpdateEnum("StudsBetweenOpeningOptions.AlignmentType", BetweenOpeningsStudAlignmentType.None);
                parameters.SetReadOnlyForParameter("rpUseFirstLastSpacingBetweenOpenings", alignType == BetweenOpeningsStudAlignmentType.None);
                parameters.SetReadOnlyForParameter("rpIncludeZeroVolumeElements", alignType == BetweenOpeningsStudAlignmentType.None);
            }
            catch
            {

            }
        }
    }
}
