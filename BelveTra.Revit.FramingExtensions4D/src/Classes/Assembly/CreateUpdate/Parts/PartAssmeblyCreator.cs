/*
 * Creates framed-part assemblies from framed parts that the user has selected or is prompted to
 * pick. CreatePartAssembly sorts the parts by level and id and clears the selection. It then hands
 * them to the base CreateAssembly on a new creator built with the same application, parameter
 * provider and tagging manager. The overrides add the part host itself as a member, skip part
 * creation, tag the stored info as FramedPart and force gravity-point handling when
 * CREATE_SAME_ASSEMBLIES is off. The static GetPartAssemblyPartsFromPartHost, which
 * PartAssemblyUpdater also calls, collects parts of other layers whose solids overlap the host's
 * profile solid enough.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.Revit.Extentions.GravityPoint;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Members;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Parts
{
    public class PartAssmeblyCreator : FrameAssemblyCreator
    {
        readonly UIApplication _uiApp;
        FrameAssemblyConfigurationSystem _assemblyConfigurationSystem;
        ISmartTags _taggingManager;
        readonly ISmartDimensionsAvailableParameterFilters _documentParametersProvider;

        /// <summary>
        /// Builds the parameter provider from the active document. The null-conditional operators
        /// let a missing application or document reach Create as null instead of throwing at this
        /// point.
        /// </summary>
        public PartAssmeblyCreator(UIApplication uiApp, ISmartTags staggingManager = null) : this(uiApp, SmartDimensionsAvailableParametersProvider.Create(uiApp?.ActiveUIDocument?.Document), staggingManager)
        {
        }
        public PartAssmeblyCreator(UIApplication uiApp, ISmartDimensionsAvailableParameterFilters documentParametersProvider, ISmartTags staggingManager = null) : base(uiApp, documentParametersProvider, staggingManager)
        {
            _documentParametersProvider = documentParametersProvider;
            _taggingManager = staggingManager;
            _uiApp = uiApp;
        }

        public Result CreatePartAssembly()
        {
            // If selection or creation throws, Failed is returned, or Cancelled when the user cancels.
            var ret = new Result();
            try
            {
                var framedParts = FramedHostObjectSelectionManager.GetSelectedOrPromptForFamedParts(_uiApp.ActiveUIDocument, FramingLocalizationUtils.GetString("messageSelectPartFrameForAssembly"));
                framedParts = SortUtilities.SortByLevelAndId(framedParts);
                SelectionUtils.ClearSelection(_uiApp.ActiveUIDocument);
                // A separate creator instance performs the creation with the same dependencies
                // that this one holds.
                ret = new PartAssmeblyCreator(_uiApp, _documentParametersProvider, _taggingManager).CreateAssembly(framedParts);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                ret = Result.Cancelled;
            }
            catch
            {
                ret = Result.Failed;
            }
            finally
            {
                // The progress bar is hidden on every exit path. The error report is shown first
                // and the logger is reset afterwards, so the next run starts empty.
                if (Ac.ProgressBar.Progress.IsShown)
                {
                    Ac.ProgressBar.Progress.Hide(true);
                }

                Forms.AssemblyErrorReport.AssemblyErrorLoger.ShowReportIfHasAnyItems();
                Forms.AssemblyErrorReport.AssemblyErrorLoger.Init();
            }
            return ret;
        }

        /// <summary>
        /// Views are created only when the host has at least one frame.
        /// </summary>
        protected override bool CreateViewsOnlyIfLayerFramesExists(WallAndFrames frameHost)
        {
            return frameHost.Frames.Count > 0;
        }

        protected override List<Element> GetMembersForCreateAssembly(WallAndFrames frameHost)
        {
            var members = base.GetMembersForCreateAssembly(frameHost);
            // Adds the part host element itself to the base member list.
            members.Add(frameHost.FrameHost.DirectFrameHost);      
            return members;
        }
        
        protected override bool IsValidForAssemblyCreation(WallAndFrames frameHost)
        {
            // Every non-null host is accepted; there are no further checks.
            return frameHost != null;
        }

        /// <summary>
        /// Left empty, so no parts are created after the assembly is made.
        /// </summary>
        protected override void PostAssemblyCreationCreateAddParts(WallAndFrames frameHost, AssemblyInstance assembly, Classes.WorkShop.AssemblyViewConfig assemblyConfig)
        {
        }

        protected override void CreateAddParts(WallAndFrames layerFrames, List<Element> subComponents)
        {
        }
        /// <summary>
        /// The additional members are the parts of other layers that overlap this host, as computed
        /// below.
        /// </summary>
        protected override List<Element> GetAdditionalElementsForAssembly(FramingHost frameHost)
        {
            return GetPartAssemblyPartsFromPartHost(frameHost);
        }
        
        protected override void SetAssemblyExtendedData(AssemblyInstance instance, DefaultWorkShopmanager conf)
        {
            new FrameAssemblyInfo(conf.GetConfigurationData()){FrameAssemblyType = FrameAssemblyType.FramedPart}.Perist(instance);
        }

        /// <summary>
        /// When CREATE_SAME_ASSEMBLIES is off, mass and gravity point are always calculated;
        /// otherwise the base rule decides.
        /// </summary>
        protected override bool IsCalculateAssemblyMassAndGravityPointRequired()
        {
            if (IsGravityPointRequiredToSeparateEqualAssemblies())
            {
                return true;
            }

            return base.IsCalculateAssemblyMassAndGravityPointRequired();
        }

        protected override bool IsInsertGravityPointRequired(DefaultWorkShopmanager conf)
        {
            if (IsGravityPointRequiredToSeparateEqualAssemblies())
            {
                return true;
            }

            return base.IsInsertGravityPointRequired(conf);
        }

        protected override void SetMarkParametersForGravityPoint(AssemblyInstance assembly)
        {
            var gravityPoint = GravityPointManager.FindGravityPoints(assembly.GetMembers()).FirstOrDefault();
            if (gravityPoint != null)
            {
                FrameMarker.SetFmHostSortMarkIfCreateSameAssemblies(gravityPoint, Guid.NewGuid().ToString());
            }
        }

        private static bool IsGravityPointRequiredToSeparateEqualAssemblies()
        {
            return !GLOBAL_SETTINGS.CREATE_SAME_ASSEMBLIES;
        }

        /// <summary>
        /// A null list yields an empty result. Results are concatenated host by host without
        /// removing duplicates, so a part that overlaps two hosts appears twice.
        /// </summary>
        public static List<Element> GetPartAssemblyPartsFromPartHost(List<FramingHost> frameHosts)
        {
            var boat = new List<Element>();
            if (frameHosts != null)
            {
                foreach (var frameHost in frameHosts)
                {
                    boat.AddRange(GetPartAssemblyPartsFromPartHost(frameHost));
                }
            }

            return boat;
        }

        /// <summary>
        /// Collects parts from other layers whose solids lie largely inside the host part's
        /// profile. Failed geometry operations reduce the result rather than throwing.
        /// </summary>
        public static List<Element> GetPartAssemblyPartsFromPartHost(FramingHost frameHost)
        {
            var ret = new List<Element>(); 

            var allPartsWithLinkInfo = AssemblyPartsByConfigUtilities.GetAllPartsWithLinkInfo(frameHost);
            // The filter keeps only layers whose AllowToSplitParts is true. It also drops any
            // layer whose parts include the host itself, which excludes the host's own layer.
            var nonSplitableParts = allPartsWithLinkInfo.Where(x => x.LayerWithLinkInfo.LayerWithLinkInfo.AllowToSplitParts.Value && x.Parts.All(part => part.Id != frameHost.DirectFrameHost.Id)).ToList();
            var partsOfNonSplitableLayers = nonSplitableParts.SelectMany(x => x.Parts);
            // When no candidate parts exist, no geometry is built and the result is empty.
            if (partsOfNonSplitableLayers.Any())
            {
                // The host part's profile in Fv is inflated by 10 on both sides of the Fv normal
                // to form the test solid.
                var curves = PartAnalyzer.GetPartProfile(frameHost.DirectFrameHost as Part, frameHost.Fv);
                Solid frameHostShape = curves.GetInflatedSolidBothSidesOfExtrusionDir(frameHost.Fv.Normal, 10d);
                try
                {
                    // For a sloped normal that is not vertical, the test solid is united with a
                    // second inflation along Z. This also captures parts above and below the host.
                    // If the union throws or does not return a Solid, the normal-direction solid
                    // is kept.
                    if (frameHost.Fv.Normal.IsSlopedButNotVertical())
                    {
                        var verticalSolid = curves.GetInflatedSolidBothSidesOfExtrusionDir(XYZ.BasisZ, 10d);
                        if (BooleanOperationsUtils.ExecuteBooleanOperation(
                            frameHostShape,
                            verticalSolid,
                            BooleanOperationsType.Union) is Solid tempSolid)
                        {
                            frameHostShape = tempSolid;
                        }
                    }
                }
                catch { }
                foreach (var partX in partsOfNonSplitableLayers)
                {
                    // Only the first solid of each part is tested. If the part has none, the
                    // exception from the boolean operation is caught and the part is skipped.
                    var part = partX.GetSolids().FirstOrDefault();
                    try
                    {
                        // The intersection volume must lie between the configured fraction of the
                        // part's volume and the full volume. For example, with a fraction of 0.5
                        // and a part volume of 2.0, intersections between 1.0 and 2.0 qualify.
                        // Parts built in place are always excluded.
                        if (BooleanOperationsUtils.ExecuteBooleanOperation(
                                            frameHostShape,
                                            part,
                                            BooleanOperationsType.Intersect) is Solid tempSolid && tempSolid.Volume.IsBetween(part.Volume * GLOBAL_SETTINGS.PartAssemblyIncludePartFromOtherLayerIfOverlapByPercentage, part.Volume)
                                            && !BeamCreator.IsBuildInPlace(partX))
                        {
                            ret.Add(partX);
                        }
                    }
                    catch { }
                }
            }
            return ret;
        }
    }
}
