/*
 * Turns split-part outlines and division curves into the final split curves for a sheathing part.
 * The static MergeAtDivisionCurvesLevel re-runs division through a ProfileSplitter driven by an
 * NRoundsPartSpliter, without needing an instance. DrawSplitCurves wraps each outline as a
 * ProfileInfo numbered by its position in the list, picks the sheet dimensions, and hands
 * everything to ProfileMerger. Its result is the merger's output. The configuration, layout and
 * frame vectors it reads are fixed when the object is constructed.
 */
using System;
using System.Collections.Generic;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile.Merge;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Sheathing;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.NRound
{
    public class SplitCurvesAfterMergerProvider
    {
        private readonly Part _part;
        private Document _doc;
        private readonly FrameVectors _frameVectors;
        /// <summary>
        /// Read only by DrawSplitCurves, for the vertical and horizontal sheet dimensions.
        /// </summary>
        private readonly PartOrSheathingConfiguration _sheathingConfig;
        /// <summary>
        /// Supplies the orientation test and the merge type, edge-inclusion and from-end settings
        /// passed to the merger.
        /// </summary>
        private readonly SheathingLayout _sheathingLayout;
        private Action _splitParts;

        public SplitCurvesAfterMergerProvider(Part part, Document doc, FramingHost frameHost, PartOrSheathingConfiguration sheathingConfig, SheathingLayout sheathingLayout)
        {
            _part = part;
            _doc = doc;
            _frameVectors = new FrameVectors(frameHost);
            _sheathingConfig = sheathingConfig;
            _sheathingLayout = sheathingLayout;
        }

        /// <summary>
        /// Re-splits the division curves using a merger-specific layout. On any failure the curves
        /// passed in are returned unchanged.
        /// </summary>
        public static List<SplittingCurve> MergeAtDivisionCurvesLevel(Part sheetingPart, FramingHost frameHost, PartOrSheathingConfiguration sheathingConfig, PartJoinInfo partJoinInfo, XYZ starToEndDirection, SheathingLayout sheathingLayout, PartConnectionSettings startConnectionSettings, PartConnectionSettings endConnectionSettings, List<SplittingCurve> divisionCurves, PartSplitter.SplitPriorityMode splitPriority)
        {
            try
            {
                // Only the splitter gets the merger-modified layout; the ProfileSplitter built
                // next receives the layout as passed in.
                NRoundsPartSpliter spliter = new NRoundsPartSpliter(frameHost, startConnectionSettings, endConnectionSettings, partJoinInfo, starToEndDirection, sheathingLayout.GetModifiedSheathingLayoutForMerger());

                ProfileSplitter profileSplitter = new ProfileSplitter(frameHost, frameHost.Document, sheetingPart, sheathingConfig, sheathingLayout, divisionCurves, splitPriority, spliter);

                // The parameter is reassigned only if all three steps finish, which is what leaves
                // the caller's list in place after an exception.
                divisionCurves = profileSplitter.UpdateDivisionCurves();
            }
            catch
            {
            }
            return divisionCurves;
        }

        /// <summary>
        /// The order of profileCurveModels decides the ids each profile carries into the merge. The
        /// division curves are passed through to ProfileMerger.Merge, whose list is returned
        /// directly.
        /// </summary>
        public List<SplittingCurve> DrawSplitCurves(List<SplittingCurve> divisionCurves, List<ProfileCurveModel> profileCurveModels)
        {
            var profiles = GetSolidInfoList(profileCurveModels);
            // Vertical sheet dimensions apply unless sheets run perpendicular to the studs or
            // joists, in which case the horizontal ones are used.
            var dimens = _sheathingConfig.GetSheathingDimensions().Vertical;

            if (_sheathingLayout.PerpendicularToStudJoist)
            {
                dimens = _sheathingConfig.GetSheathingDimensions().Horizontal;
            }
            
            return new ProfileMerger().Merge(_part, profiles, dimens, _frameVectors, _sheathingLayout.PartMergeType, divisionCurves, _sheathingLayout.IncludingPartsWithDifferentEdges, _sheathingLayout.PartMergeVerticalFromEnd, _sheathingLayout.PartMergeHorizontalFromEnd);
        }

        private ProfileInfo CreateSolidFromLoopCurves(ProfileCurveModel profileCurveModel, int id, bool isFrontFaceNegate = false)
        {
            // Length and width are measured against the frame vectors. GetSolidInfoList never
            // passes isFrontFaceNegate, so every profile built here uses the default orientation.
            ProfileCurveModelUtils.GetProfileLengthAndWidth(profileCurveModel.AllCurves, _frameVectors, out double profileLength, out double profileWidth, isFrontFaceNegate);

            return new ProfileInfo(profileCurveModel, profileLength, profileWidth, id, _frameVectors);
        }

        /// <summary>
        /// Ids start at 1 and follow list order, so three profiles get ids 1, 2 and 3.
        /// </summary>
        private List<ProfileInfo> GetSolidInfoList(List<ProfileCurveModel> profileCurveModelsList)
        {
            var result = new List<ProfileInfo>();
            var id = 1;
            foreach (var profile in profileCurveModelsList)
            {
                result.Add(CreateSolidFromLoopCurves(profile, id++));
            }
            return result;
        }
    }
}
