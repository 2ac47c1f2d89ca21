/*
 * Finds the opening profiles of one compound-structure layer of a framing host. For a sheathing
 * layer the profiles are read from the geometry of the layer's part: the front face's inner loops
 * plus door loops derived from its outer profile. For any other layer, each frame in the layer
 * first has its openings synced with the host, then each opening profile is offset. Every path
 * catches its own exceptions and returns what it has collected so far: an empty list or null.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Parts;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.BimCore;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using view = System.Windows.Controls;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using BelveTra.Utilities;


namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.OpeningsInLayerProfile
{
    public class OpeningInLayerCalculator
    {
        private readonly FramingHost _frameHost;
        private readonly CompoundStructureLayerInfo _layer;

        public OpeningInLayerCalculator(FramingHost frameHost, CompoundStructureLayerInfo layer)
        {
            _layer = layer;
            _frameHost = frameHost;
        }

        /// <summary>
        /// Returns groups of profiles. On the sheathing path each loop is its own one-item group.
        /// On the frame path each group holds the offset profiles of the single openings that make
        /// up one frame opening. An exception, including one from IsSheathing, leaves the list
        /// empty.
        /// </summary>
        public List<List<ProfileCurveModel>> CalculateOffsetedProfiles()
        {
            List<List<ProfileCurveModel>> profiles = new List<List<ProfileCurveModel>>();

            try
            {
                if (IsSheathing())
                {
                    var sheathingsToProcess = new List<CompoundStructureLayerInfo> { _layer };
                    var partsFromAssembly = PartUtilities.GetAllParts(_frameHost.ParentHost);
                    // The host's parts are narrowed to those of this layer. Only the first match
                    // is used, through its most-parent part, so the other parts of the layer are
                    // ignored.
                    var currentLayerSheathings = AssemblyPartsByConfigUtilities.GetLayerParts(_frameHost, sheathingsToProcess,
                        partsFromAssembly, _frameHost.Fv.BottomToTop);

                    if (currentLayerSheathings.Any())
                    {
                        var parentLayerPart = PartUtilities.GetPartsMostParentPart(currentLayerSheathings.First());
                        if (parentLayerPart != null)
                        {
                            profiles = GetLoopsOfPart(parentLayerPart);
                        }
                    }
                        
                }
                else
                {
                    profiles = Process();
                }
            }
            catch
            {

            }
            return profiles;
        }

        /// <summary>
        /// Returns the outer profile of the sheathing part's front face. The result is null when
        /// the layer is not sheathing, has no parts or no parent part, or any step throws. Unlike
        /// GetLoopsOfPart, it builds the profile with inverseProfileCurves set to false.
        /// </summary>
        public ProfileCurveModel CalculateProfileOfSheathingLayer()
        {
            ProfileCurveModel profile = null;
            try
            {
                if (IsSheathing())
                {
                    var sheathingsToProcess = new List<CompoundStructureLayerInfo> { _layer };
                    var partsFromAssembly = PartUtilities.GetAllParts(_frameHost.ParentHost);
                    var currentLayerSheathings = AssemblyPartsByConfigUtilities.GetLayerParts(_frameHost, sheathingsToProcess,
                        partsFromAssembly, _frameHost.Fv.BottomToTop);

                    if (currentLayerSheathings.Any())
                    {
                        var parentLayerPart = PartUtilities.GetPartsMostParentPart(currentLayerSheathings.First());
                        if (parentLayerPart != null)
                        {
                            Transform tr;

                            var facesOnPartLayer = FaceUtils.GetFacesAll(parentLayerPart, out tr, sideWalls: true);
                            var partPlanarFace = PartUtilities.GetPartFrontFace(facesOnPartLayer, tr, _frameHost.Fv.Normal);


                            CurveArray s;
                            profile = ProfileCurveUtils.GetFaceProfileModel(partPlanarFace, _frameHost.Fv.LeftToRight, _frameHost.Fv.BottomToTop, out s, inverseProfileCurves: false);
                        }
                    }
                }
            }
            catch
            {

            }
            return profile;
        }

        /// <summary>
        /// Looks up this layer in the configuration of the host's type and tests its framing layer
        /// type. An exception here, for example from a lookup that yields no config, is caught by
        /// the public method that called it.
        /// </summary>
        private bool IsSheathing()
        {
            bool sheathing;

            var hostInfo = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(
                    HostObjectUtilities.GetHostObjectType(_frameHost.ParentHost),
                    null);

            var config = hostInfo.FindInConfig(_frameHost.Document, _layer);
            sheathing = FrameLayerTypeUtils.IsSheathing(config.FramingLayerType);

            return sheathing;
        }

        /// <summary>
        /// Face loops are added first and door loops after them, each closed loop turned into its
        /// own profile in the host's left-to-right/bottom-to-top frame. If a step throws midway,
        /// the list keeps the groups added before the failure.
        /// </summary>
        private List<List<ProfileCurveModel>> GetLoopsOfPart(Part parentLayerPart)
        {
            var profiles = new List<List<ProfileCurveModel>>();

            Transform tr;

            try
            {
                var facesOnPartLayer = FaceUtils.GetFacesAll(parentLayerPart, out tr, sideWalls: true);

                var partPlanarFace = PartUtilities.GetPartFrontFace(facesOnPartLayer, tr, _frameHost.Fv.Normal);

                // This profile is only the input for the door loops below. It is not returned
                // itself.
                ProfileCurveModel partFaceProfile = ProfileCurveUtils.GetFaceProfileModel(partPlanarFace, _frameHost.Fv.LeftToRight, _frameHost.Fv.BottomToTop, inverseProfileCurves: true);
                var faceLoops = BaseProfileManager.CalculateInnerLoopsFromFace(partPlanarFace);
                var doorFakeLoops = ProfileCurveUtils.CalculateDoorVirtualClosedLoops(partFaceProfile, _frameHost.Fv.BottomToTop, inverseProfileCurves: true);

                faceLoops.ForEach(
                    closedLoop => profiles.Add(
                        new List<ProfileCurveModel>
                        {
                            BaseProfileManager.GetProfileCurveModel(
                                CurveArrayUtils.GetCurveArray(closedLoop),
                                _frameHost.Fv.LeftToRight,_frameHost.Fv.BottomToTop, true)
                        }));

                doorFakeLoops.ForEach(
                    closedLoop => profiles.Add(
                        new List<ProfileCurveModel>
                        {
                            BaseProfileManager.GetProfileCurveModel(
                                CurveArrayUtils.GetCurveArray(closedLoop),
                                _frameHost.Fv.LeftToRight,_frameHost.Fv.BottomToTop, true)
                        }));
            }
            catch
            {

            }
            return profiles;
        }


        /// <summary>
        /// Handles each frame in the layer separately. A failure in the first try keeps the frame's
        /// existing openings for the offset step. A failure in the second try drops only the rest
        /// of that frame's groups.
        /// </summary>
        private List<List<ProfileCurveModel>> Process()
        {
            var profiles = new List<List<ProfileCurveModel>>();
            var frames = TotalFrameUtils.GetFramesInLayer(_layer, _frameHost);

            foreach (var frame in frames)
            {

                try
                {
                    var frameManager = new WallFramingManager(_frameHost, _layer, frame.DefaultFrameInfo, frame);

                    // Compares the host's current openings with those stored on the frame and
                    // splits them into removed, updated and added.
                    OpeningUpdater.GetOpeningChanges(frameManager.FrameHostOpenings.ToList(),
                           frameManager.Frame.FrameOpenings,
                           out var removedOpenings,
                           out var updatedOpenings,
                           out var addedOpenings,
                           _frameHost.Document,
                           _frameHost,
                           frame,
                           frameManager.FrameHostProfile.ProfilePlane);

                    // The frame's opening list becomes the added plus updated openings. Removed
                    // ones are dropped by leaving them out, and the frame object itself is
                    // changed.
                    addedOpenings.AddRange(updatedOpenings);
                    frame.FrameOpenings = addedOpenings;

                    
                    foreach (var opening in frame.FrameOpenings)
                    {
                        OpeningUpdater.RefreshOpeningInfo(opening, _frameHost.Document, frame, frameManager);
                    }

                }
                catch
                {

                }
                try
                {
                    foreach (var frameOpening in frame.FrameOpenings)
                    {
                        var openingProfiles = new List<ProfileCurveModel>();
                        foreach (var singleOpening in frameOpening.GetSingleFrameOpenings())
                        {
                            if (singleOpening.OpeningInfo.ProfileOfOpening != null)
                            {
                                // Any return value of the offsetter is not used. The profile
                                // collected on the next line is the same object that was passed to
                                // it.
                                ProfileCurveModelOffseter.OffsetProfileCurveModel(singleOpening.OpeningInfo.ProfileOfOpening,
                                    singleOpening.GetOffsetInfoWithRecalculations(), frame.CommonWallFrameInfo.FrameV);
                                openingProfiles.Add(singleOpening.OpeningInfo.ProfileOfOpening);
                            }
                        }

                        // Frame openings that have no single opening with a profile add no empty
                        // group.
                        if (openingProfiles.Any())
                        {
                            profiles.Add(openingProfiles);
                        }
                    }
                }
                catch
                {
                }
            }
            return profiles;
        }


    }
}
