/*
 * Divides a sheathing part by tagged splitting curves in successive rounds. Duplicates are removed
 * first. Lines tagged "0" then split the part itself, and lines tagged "1" or
 * "SplitOnOpeningSide", then "2", then "3", split every current part whose topmost parent is that
 * part. Each round trims its curves to each piece's profile via GetValidCurvers and divides
 * through Split, which calls Revit's PartUtils.DivideParts on a sketch plane and regenerates the
 * document. Build-in-place settings are reapplied after every split. If smart walls splitting is
 * set to follow frame splitting, each resulting piece then gets its own smart walls curves split
 * by NRoundsPartSpliter.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Sheathing;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.NRound;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.SmartWalls;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.WorkshopDrawings.Model;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.PartIntersections;
using BelveTra.Geometry;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.BeamWithDivisionProfile;
using BelveTra.Geometry.Extensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies
{
    /// <summary>
    /// Keeps only the frame host and its document; every call to TwoRoundsByPriority reads the
    /// parts afresh from the host.
    /// </summary>
    public class PartSplitTwoRoundsByPriority
    {
        readonly Document Doc;
        readonly FramingHost FrameHost;
        public PartSplitTwoRoundsByPriority(FramingHost frameHost)
        {
            this.FrameHost = frameHost; Doc = this.FrameHost.Document;
        }

        public void TwoRoundsByPriority(Part sheetingPart, PartJoinInfo partJoinInfo, XYZ starToEndDirection,
            SheathingLayout sheathingLayout, PartConnectionSettings startConnectionSettings, PartConnectionSettings endConnectionSettings,
            List<SplittingCurve> divisionCurves, PartOrSheathingConfiguration sheathingConfig)
        {
            // SplittingCurveComparer decides equality, so a curve produced by two generators is
            // applied once. Reassigning the parameter leaves the caller's list unchanged.
            divisionCurves = divisionCurves.Distinct(new SplittingCurveComparer()).ToList();
            // Curves with any tag other than "0", "1", "SplitOnOpeningSide", "2" or "3" fall in no
            // group and are never applied.
            var horizontalSplitLines = divisionCurves.Where(x => x.Tag == "0").ToList();
            bool horizontalExist = horizontalSplitLines.Any();

            var verticalSplitLines = divisionCurves.Where(x => x.Tag == "1" || x.Tag == "SplitOnOpeningSide").ToList();
            bool verticalExist = verticalSplitLines.Any();

            var tag2SplitLines = divisionCurves.Where(x => x.Tag == "2").ToList();
            bool tag2Exist = tag2SplitLines.Any();

            var tag3SplitLines = divisionCurves.Where(x => x.Tag == "3").ToList();
            bool tag3Exist = tag3SplitLines.Any();

            if (horizontalExist)
            {
                // Only this round splits the original part directly; later rounds work on its
                // descendants.
                Split(sheetingPart, horizontalSplitLines);
                if (sheathingLayout.ApplyDivisionProfileFromSplitStud)
                {
                    var divisionProfiles = new PartDivisionProfilesOnSides(sheetingPart, this.FrameHost.Fv, this.FrameHost.ParentHost.GetHostObjectOrigin());
                    divisionProfiles.ApplyDifferentDivisionProfilesOnSides(horizontalSplitLines);
                }
                PartSplitter.SetBuildInPlaceForSplitterPart(sheetingPart, starToEndDirection, startConnectionSettings,
                    endConnectionSettings, partJoinInfo);
            }

            if (verticalExist)
            {
                // Selects every part whose topmost parent is the original sheathing part, so
                // pieces made by the horizontal round are split again.
                var sheetingSplittedParts = this.FrameHost.ParentHost.GetAllParts().Where(x => x.GetPartsMostParentPart().Id == sheetingPart.Id);
                foreach (var part in sheetingSplittedParts)
                {
                    // Each piece receives only the curves that cross its own profile, adjusted to
                    // it, so one piece's lines are not applied across another.
                    var curves = this.GetValidCurvers(part, verticalSplitLines);
                    this.Split(part, curves);
                    PartSplitter.SetBuildInPlaceForSplitterPart(part, starToEndDirection, startConnectionSettings, endConnectionSettings, partJoinInfo);
                }
            }

            if (tag2Exist)
            {
                var sheetingSplittedParts = this.FrameHost.ParentHost.GetAllParts().Where(x => x.GetPartsMostParentPart().Id == sheetingPart.Id);
                foreach (var part in sheetingSplittedParts)
                {
                    var curves = this.GetValidCurvers(part, tag2SplitLines);
                    var partMaker = this.Split(part, curves);

                    PartSplitter.SetBuildInPlaceForSplitterPart(part, starToEndDirection, startConnectionSettings, endConnectionSettings, partJoinInfo);

                    // The horizontal gap and profile apply when every curve runs along LeftToRight
                    // in either direction. With no valid curves, All returns true while partMaker
                    // is null, because Split made nothing.
                    if (curves.All(splitCurve => splitCurve.SplitCurve.GetVectorOfCurve().IsVectorsEqualAnySide(this.FrameHost.Fv.LeftToRight)))
                    {
                        PartSplittingUtils.SetHorizontalGapAndDivisionProfile(partMaker, sheathingLayout);
                    }
                    else
                    {
                        PartSplittingUtils.SetVerticalGapAndDivisionProfile(partMaker, sheathingLayout);
                    }
                }
            }

            // Round "3" repeats round "2" on the pieces that exist after round "2".
            if (tag3Exist)
            {
                var sheetingSplittedParts = this.FrameHost.ParentHost.GetAllParts().Where(x => x.GetPartsMostParentPart().Id == sheetingPart.Id);
                foreach (var part in sheetingSplittedParts)
                {
                    var curves = this.GetValidCurvers(part, tag3SplitLines);
                    var partMaker = this.Split(part, curves);

                    PartSplitter.SetBuildInPlaceForSplitterPart(part, starToEndDirection, startConnectionSettings, endConnectionSettings, partJoinInfo);

                    if (curves.All(splitCurve => splitCurve.SplitCurve.GetVectorOfCurve().IsVectorsEqualAnySide(this.FrameHost.Fv.LeftToRight)))
                    {
                        PartSplittingUtils.SetHorizontalGapAndDivisionProfile(partMaker, sheathingLayout);
                    }
                    else
                    {
                        PartSplittingUtils.SetVerticalGapAndDivisionProfile(partMaker, sheathingLayout);
                    }
                }
            }

            SmartWallsIntegration splitBySmartWalls = new SmartWallsIntegration(sheathingConfig.GetSplitSettings(), this.Doc);

            // Both flags must be true; the null-conditional guards against missing settings.
            if (splitBySmartWalls.Settings?.SplitBySmartWallsLogicAfterFrameFinishedSplitting == true && splitBySmartWalls.Settings?.IsSplitTabEnabled == true)
            {
                // An exception here ends this phase for the remaining pieces and is not rethrown.
                try
                {

                    // The transaction is committed before the smart walls rounds start dividing
                    // pieces.
                    GlobalTransaction.CommitTransactionWallPlus();

                    var allFrameParts = this.FrameHost.ParentHost.GetAllParts().Where(x => x.GetPartsMostParentPart().Id == sheetingPart.Id);
                    foreach (var part in allFrameParts)
                    {
                        // Each piece is bounded by its own extent along bottom-to-top. Plane1's
                        // origin then serves as the start point for the smart walls curves.
                        var bp = TwoBoundingPlanesExtensions.GetFromElementByDirection(part, this.FrameHost.Fv.BottomToTop);

                        var divisionCurvesSmartWalls = splitBySmartWalls.SplitBySmartWallsSettings(part, bp.Plane1.Origin, bp);

                        var splitter = new NRoundsPartSpliter(this.FrameHost,
                            startConnectionSettings, endConnectionSettings, partJoinInfo, starToEndDirection, sheathingLayout.GetModifiedSheathingLayoutForMerger());
                        // A new splitter is built per piece with the modified layout, and its
                        // curves are applied vertical lines first.
                        splitter.SplitNRounds(part, divisionCurvesSmartWalls, PartSplitter.SplitPriorityMode.VerticaFirst);
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Keeps the curves lying inside the piece's profile. Each is cloned and its curve rebuilt
        /// with LenthenCurve from the returned begin and end values, so the original curves stay
        /// unchanged for other pieces. If anything throws, the full unfiltered input list is
        /// returned.
        /// </summary>
        private List<SplittingCurve> GetValidCurvers(Part secondRoundPart, List<SplittingCurve> secondRoundCurves)
        {
            try
            {
                var intersector = new PartPofileIntersector(secondRoundPart, this.FrameHost.Fv);
                var results = new List<SplittingCurve>();
                foreach (var secondRoundCurve in secondRoundCurves)
                {
                    if (intersector.IsCurveInsideProfile(secondRoundCurve.SplitCurve, out double intersectBegining,
                        out double intersectEnd))
                    {
                        var newCurve = secondRoundCurve.CloneSplittingCurve();
                        newCurve.SplitCurve = secondRoundCurve.SplitCurve.LenthenCurve(intersectBegining, intersectEnd);
                        results.Add(newCurve);
                    }
                }

                return results;
            }
            catch
            {

            }

            return secondRoundCurves;
        }

        /// <summary>
        /// Returns null when there are no curves or when division throws; otherwise it returns the
        /// PartMaker from DivideParts.
        /// </summary>
        private PartMaker Split(Part sheetingPart, List<SplittingCurve> divisionCurves)
        {
            PartMaker makedPart = null;
            try
            {
                if (divisionCurves.Any())
                {
                    IList<ElementId> stackingLayers = new List<ElementId>();
                    // The sketch plane lies normal to the frame normal through the host origin,
                    // and DivideParts uses it for the division curves.
                    var plane = PlaneUtils.NewPlane(this.FrameHost.Fv.Normal, this.FrameHost.ParentHost.GetHostObjectOrigin());
                    var sketchPlane = SketchPlane.Create(this.Doc, plane);

                    List<ElementId> elementIds = new List<ElementId>() { sheetingPart.Id };
                    // No stacking layers are passed, so only the single given part is divided.
                    makedPart = PartUtils.DivideParts(Doc, elementIds, stackingLayers, PartSplitter.GetDivisionCurves(divisionCurves), sketchPlane.Id);
                    // Regeneration brings the new pieces' geometry up to date before later rounds
                    // read their profiles.
                    DocumentRefreshUtils.RegenerateDocument(Doc);
                }
            }
            catch
            {

            }

            return makedPart;
        }
    }
}
