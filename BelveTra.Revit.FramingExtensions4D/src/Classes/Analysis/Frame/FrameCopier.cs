/*
 * Copies a frame from one framed host onto another host of the same type. CopyFrame finds the
 * source frame's layer and the matching layer on the destination, and can remove the frame already
 * there. It then groups the source beams, copies the group with the transform from the source
 * profile to the destination profile, and writes the frame data onto the destination.
 * FrameCopyMapper then adjusts the copies, both groups are ungrouped, parts are split or cut, and
 * beams get the host's mark. The controller's AfterCopy hook decides the final result, and
 * PromptToCopyFrame runs one interactive copy with the default options.
 */
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame
{
    /// <summary>
    /// Copies Selecter frame to another selected by user framed host
    /// </summary>
    public class FrameCopier
    {
        public FrameCopier() { }

        /// <summary>
        /// Asks for a source frame, then for any host object as the destination, and copies with
        /// the default options and with warnings on. The result is Succeeded only when CopyFrame
        /// returns true, and with the defaults a unique destination returns true without any copy
        /// being made.
        /// </summary>
        public Result PromptToCopyFrame(UIDocument uiDoc)
        {
            Result result = Result.Cancelled;

            Selection.WallAndFrames sourceHostAndFrame = Selection.WallStudSelectionManager.GetSingleFrameFromStud(uiDoc, false, false);
            if (sourceHostAndFrame != null)
            {

                // raw HostObject - user can select framed or any object if he wish
                HostObject selectedHostObject = Selection.FramedHostObjectSelectionManager.PrompToSelectHostObject(uiDoc);

                if (CopyFrame(uiDoc, sourceHostAndFrame, CopyFrameOptions.GetDefaultOptions(uiDoc), new BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.ProfileComparison.ProfileComparerData(sourceHostAndFrame.FrameHost), new BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.ProfileComparison.ProfileComparerData(new Classes.Framing.FramingServices.FramingHost(selectedHostObject)), true))
                {
                    result = Result.Succeeded;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true when the frame was copied, or when the destination was skipped on purpose:
        /// a unique destination under DontCopyIfIsUniqueFrame, or an occupied layer when
        /// showMessages is false. Returns false for a missing destination, a different host type, a
        /// layer with no match, an occupied layer with messages on, a copy that gives no group, or
        /// an AfterCopy result other than Succeeded.
        /// </summary>
        public static bool CopyFrame(UIDocument uiDoc, Selection.WallAndFrames sourceHostAndFrame, CopyFrameOptions copyOptions, BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.ProfileComparison.ProfileComparerData sourceData, BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.ProfileComparison.ProfileComparerData destinationData, bool showMessages = true)
        {
            // 0 check for empty destination host 
            if (destinationData == null || destinationData.Host == null) return false;

            // 1 check for different wall types
            if (sourceHostAndFrame.FrameHost.ParentHost.GetHostObjectType().Id != destinationData.Host.ParentHost.GetHostObjectType().Id)
            {
                return false;
            }

            if (copyOptions.DontCopyIfIsUniqueFrame)
            {
                // This check runs before any layer lookup or deletion, so unique hosts are left
                // unchanged.
                if (Analysis.Frame.IdenticalHosts.UniqueFrameFilter.IsUniqueFrame(destinationData.Host))
                {
                    return true;
                }
            }

            // 2 check selected host for ewisting  frame layer
            DataClasses.TotalFrame sourceFrame = sourceHostAndFrame.Frames[0];

            // Only the first frame of the source selection is copied. Its layer is matched against
            // the source host's layers, and that layer is then matched against the destination's
            // layers with the same comparer.
            List<CompoundStructureExtensions.Classes.CompoundStructureLayerInfo> srcLayers = sourceHostAndFrame.FrameHost.ParentHost.GetAllLayers();
            List<CompoundStructureExtensions.Classes.CompoundStructureLayerInfo> dstLayers = destinationData.Host.ParentHost.GetAllLayers();
            // 2.1 - find source layer
            CompoundStructureExtensions.Classes.CompoundStructureLayerInfo sourceLayer = srcLayers.Find(x => BelveTra.Revit.FramingExtensions4D.Frame.Layers.LayerComparer.IsEqual(uiDoc.Document, sourceFrame.LayerInfo, x));
            // 2.2 - find same layer in destination host by code
            CompoundStructureExtensions.Classes.CompoundStructureLayerInfo destinationSameCodeLayer = dstLayers.Find(x => BelveTra.Revit.FramingExtensions4D.Frame.Layers.LayerComparer.IsEqual(uiDoc.Document, sourceLayer, x));
            // Nothing has been deleted yet at this point, so returning false leaves the
            // destination unchanged.
            if (sourceLayer == null || destinationSameCodeLayer == null) return false;

            DataClasses.TotalFrame destinationFrame;
            Curve sourceLayerCurve = BelveTra.Geometry.CurveUtils.MakeCurveGoDirection(sourceLayer.CenterCurve, sourceFrame.CommonWallFrameInfo.FrameV.LeftToRight);
            Curve destinationLayerCurve = BelveTra.Geometry.CurveUtils.MakeCurveGoDirection(destinationSameCodeLayer.CenterCurve, destinationData.Host.Fv.LeftToRight);

            // 2.3 try to check directions here
            bool hasAtLeastOneFrameInLayer = false;
            // With replacement on, the frame in the matching layer is deleted and copying always
            // goes ahead. With it off, any frame already in that layer blocks the copy.
            if (copyOptions.ReplaceExistingFrames)
            {
                //8.1 remove
                destinationFrame = DataClasses.TotalFrameUtils.GetTotalFrameFromElementSingular(destinationData.Host, destinationSameCodeLayer);
                if (destinationFrame != null)
                {
                    destinationFrame.DeleteFrameFrom(destinationData.Host);
                }
                hasAtLeastOneFrameInLayer = false;
            }
            else
            {
                hasAtLeastOneFrameInLayer = DataClasses.TotalFrameUtils.HasFrameInLayer(destinationData.Host, destinationSameCodeLayer);
            }

            // main chunk
            if (!hasAtLeastOneFrameInLayer)
            {
                // 3 coorectly copy and rotate beams
                List<Element> beamsList = sourceFrame.GetAllFrameBeams(uiDoc.Document, true, true).Cast<Element>().ToList();
                // The copy transform comes from the profile comparer data of source and
                // destination.
                Transform sourceTransform = ProfileComparison.ProfileComparer.GetFromToTransform(sourceData, destinationData);

                List<ElementId> idList = beamsList.Select(x => x.Id).ToList();
                // Solves the problem of ViewBlock creation in stud-z-axis direction, for which incorrect copy and rotation 
                // of frame would not occur, when several wall levels are sequentially greater than the previous level ( literally - when setting the wall to 
                // the maximum level, after other level - a minimum-level - wall)
                // INFO: used it before Group to see more
                DocumentRefreshUtils.RegenerateDocument(uiDoc.Document);


                // Grouping the beams lets CopyElements move them as one unit under a single
                // transform; the copied ids are then searched for the new Group.
                Group idGroup = uiDoc.Document.Create.NewGroup(idList);
                ICollection<ElementId> copied = Autodesk.Revit.DB.ElementTransformUtils.CopyElements(uiDoc.Document, new List<ElementId>() { idGroup.Id }, uiDoc.Document, sourceTransform, null);

                Group copiedGroup = copied.Select(x => ElementUtils.CollectorUtils.GetElement(uiDoc.Document, x)).FirstOrDefault(x => x is Group) as Group;
                // If no group is among the copied ids, the method falls through to return false.
                if (copiedGroup != null)
                {

                    // The document is regenerated before the frame data is written to the
                    // destination layer and read back as destinationFrame.
                    DocumentRefreshUtils.RegenerateWithRefreshActiveView(uiDoc);
                    sourceFrame.PersistOn(destinationData.Host, destinationSameCodeLayer);

                    destinationFrame = DataClasses.TotalFrameUtils.GetTotalFrameFromElement(destinationData.Host, destinationSameCodeLayer);
                    ICollection<ElementId> intGroupIds = copiedGroup.GetMemberIds();

                    // FrameCopyMapper receives the members of the copied group together with a
                    // newly computed source-to-destination transform and both comparer data
                    // objects.
                    FrameCopyMapper.FixFramesInSelectedFrameHost(destinationData.Host, destinationFrame, intGroupIds.Select(x => CollectorUtils.GetElement(uiDoc.Document, x)).ToList(), ProfileComparison.ProfileComparer.GetFromToTransform(sourceData, destinationData), sourceData, destinationData);

                    // Both groups are ungrouped after mapping, so the source beams and the copies
                    // end up as loose elements. Only the source group's type is deleted
                    // afterwards, and a failure there is ignored.
                    idGroup.UngroupMembers();
                    copiedGroup.UngroupMembers();

                    try
                    {
                        DocumentUtils.DeleteElement(idGroup.GroupType);
                    }
                    catch { }

                    // Errors in splitting and marking are caught inside this call, so they never
                    // change the result.
                    PostSingleFrameSuccesfullyCopied(destinationData.Host, destinationFrame);

                    // The copy counts as successful only if the controller's per-destination hook
                    // returns Succeeded.
                    if (copyOptions.CopyController.AfterCopy(destinationData, destinationFrame) == Result.Succeeded)
                    {
                        return true;
                    }
                }
            }
            else
            {
                // With messages on, the warning is shown and false is returned. With them off, the
                // occupied host is reported as done.
                if (showMessages)
                {
                    BelveTra.Revit.Extentions.Utilities.MessageBoxUtilities.ShowMessage1(Ac.Mui.Localization.GetString("globalMessageHostAlreadyContainsFrameInLayer"), System.Windows.Forms.MessageBoxIcon.Warning);
                }
                else return true;
            }

            return false;

        }

        /// <summary>
        /// Gets Transform from source to destination layers
        /// http://qaru.site/questions/11509460/function-that-returns-the-transformation-matrix-between-2-cuboids
        /// http://select-case.ru/blog/baseis-i-vektorkak-on-rabotaet/problema-s-nakhozhdeniem-tablitsi-preobrazovaniya-matritsi-perekhoda/
        /// </summary>
        private static Transform GetCopyingTransform(Curve sourceLayerCurve, Curve destinationLayerCurve, BelveTra.Revit.FramingExtensions4D.Classes.Profile.FrameVectors sourceFrameVecctors, BelveTra.Revit.FramingExtensions4D.Classes.Profile.FrameVectors destinationFrameVectors)
        {
            // Returns null unless all four inputs are given. The result first rotates about the Z
            // axis through the source curve's start by the plane angle between the two normals,
            // then moves that start onto the destination curve's start. For example, source start
            // (0,0,0), destination start (10,0,0) and normals X and Y give a quarter turn, so
            // (1,0,0) goes to (0,1,0) and then to (10,1,0).
            Transform transform = null;

            if (sourceLayerCurve != null && destinationLayerCurve != null && sourceFrameVecctors != null && destinationFrameVectors != null)
            {
                // links
                // https://thebuildingcoder.typepad.com/blog/2016/09/trigonometric-angle-between-two-vectors-in-a-given-plane.html#comment-3124520182
                // http://select-case.ru/blog/baseis-i-vektorkak-on-rabotaet/problema-s-nakhozhdeniem-tablitsi-preobrazovaniya-matritsi-perekhoda/
                // https://thebuildingcoder.typepad.com/blog/2017/08/four-dimensional-frame-extensions-updates.html#3


                // yeah - i should to get source and destination frame positions in different ways
                // but for first iteration it will be simple and nice - without excludings
                XYZ translation = BelveTra.Geometry.CurveUtils.GetEndPoint(destinationLayerCurve, 0) - BelveTra.Geometry.CurveUtils.GetEndPoint(sourceLayerCurve, 0);
                // AngleOnPlaneTo measures counterclockwise about BasisZ and returns a value in [0,
                // 2π), so only the horizontal turn between the normals is captured.
                double angleToDest = sourceFrameVecctors.Normal.AngleOnPlaneTo(destinationFrameVectors.Normal, XYZ.BasisZ);
                Transform rotation = Transform.CreateRotationAtPoint(XYZ.BasisZ, angleToDest, BelveTra.Geometry.CurveUtils.GetEndPoint(sourceLayerCurve, 0));
                transform = Transform.CreateTranslation(translation).Multiply(rotation);
            }

            return transform;
        }

        /// <summary>
        /// Splits or cuts parts for the new frame, then stamps every frame beam with the host's
        /// mark. A null frame skips the marking, and any exception is ignored so it cannot affect
        /// CopyFrame's result.
        /// </summary>
        private static void PostSingleFrameSuccesfullyCopied(Classes.Framing.FramingServices.FramingHost host, DataClasses.TotalFrame frame)
        {
            try
            {
                Classes.Framing.WallFramingManager.SplitPartsAndCutIfNeeded(host, frame);
                string hostMark = ParameterUtilsAc.GetMark(host.ParentHost);
                frame?.GetAllFrameBeams(host?.Document, true, false).ForEach(e => Classes.Framing.FramingServices.Mark.FrameMarker.SetFmHostSortMarkIfCreateSameAssemblies(e, hostMark));
            }
            catch { }
        }
    }
}
