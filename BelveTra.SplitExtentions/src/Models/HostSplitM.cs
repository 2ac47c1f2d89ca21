/*
 * Keeps a host element's face geometry (HostM) alongside its stored layout record (HostInfo) and
 * edits the panels and layout curves stored for each face side. Create reads the Revit host's
 * planar faces, picks the active layer, loads any stored record and its curves, and aligns each
 * face's frame with the stored one. Instance methods find a stored HostSide and its HostFaceM
 * through their shared Guid, edit main panels, side panels and layout curves, and delete model
 * lines and built panel elements through DocumentUtils. Many successful edits end by merging
 * shared lines across sides and saving HostInfoPersistance with CurvePersistanceSchema. A set of
 * private helpers applies each GUID replacement or cleanup to every stored side after dropping
 * null entries.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Ac.Mui;
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.GeometryAnalyzer.HostModel;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.Services;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.SplitExtentions.Enums;
using BelveTra.Geometry.Extensions;
using BelveTra.SplitExtentions.Persistance;
using BelveTra.SplitExtentions.Persistance.Schemas;
using BelveTra.SplitExtentions.Providers;
using BelveTra.SplitExtentions.Utilities;
using BelveTra.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using BelveTra.SplitExtentions.View.ProfileSplitSettings;
using BelveTra.SplitExtentions.Selection.SelectionFilters;
using PDocument = Autodesk.Revit.DB.Document;
using LayoutCurve = BelveTra.SplitExtentions.Models.LayoutCurve;


namespace BelveTra.SplitExtentions.Models
{
    /// <summary>
    /// Most instance methods read HostModel, HostInfoPersistance or _docH without checking for
    /// null, so an instance is expected to come from Create, which sets HostModel,
    /// HostInfoPersistance, CurvePersistanceSchema and DocH together. The object holds two views of
    /// one host. HostModel is geometry rebuilt from the current Revit faces. HostInfoPersistance is
    /// the stored layout. A HostFaceM and a HostSide belong together when their Guid values are
    /// equal, and most lookups below rely on that pairing.
    /// </summary>
    public class HostSplitM
    {
        /// <summary>
        /// klasa do przechowywania i wykonywania operacji na panelach z hostów
        /// </summary>
        [XmlIgnore]
        public List<HostSplitM> SelectedHostInUiWhichLeadedToFormingThisObject = new List<HostSplitM>();

        /// <summary>
        /// Backing field for DocH. Instance methods go through _docH.Doc to delete elements,
        /// regenerate the document and save, so it must be set before any edit runs.
        /// </summary>
        private DocumentContainer _docH = null;
        /// <summary>
        /// Plain wrapper over _docH. DeleteLayoutWithoutPanelsOnly reads DocH.Doc while the other
        /// methods read the field directly, so both paths see the same container.
        /// </summary>
        public DocumentContainer DocH
        {
            get
            {
                return _docH;
            }
            set
            {
                _docH = value;
            }
        }
        /// <summary>
        /// Geometry view of the host: the face lists for each layer, HostAllFaces, the active Layer
        /// and the optional SelectedFace. Faces are looked up by Guid to pair them with stored
        /// HostSide records.
        /// </summary>
        public HostM HostModel { get; set; }

        /// <summary>
        /// Stored layout for the host. Its HostSides hold the main panels, side panels and layout
        /// curves that every edit changes. Create leaves it null when init is false, so edits need
        /// a model created with init true.
        /// </summary>
        public HostInfo HostInfoPersistance { get; set; }

        /// <summary>
        /// Extra split curves handed unchanged to each HostFaceSplitUtils call that divides a side
        /// panel: middle, segments, by point and by computed points. It starts as an empty list,
        /// and that empty list is what those calls receive when nothing was added.
        /// </summary>
        private List<Curve> _additionalInnerSplitCurves = new List<Curve>();
        public List<Curve> AdditionalInnerSplitCurves
        {
            get
            {
                return _additionalInnerSplitCurves;
            }
            set
            {
                _additionalInnerSplitCurves = value;
            }
        }

        /// <summary>
        /// Passed to every SaveInfo call on HostInfoPersistance, so the layout curves are stored
        /// with the host record.
        /// </summary>
        public LayoutCurvePersistanceSchema CurvePersistanceSchema { get; set; }

        /// <summary>
        /// Metoda do tworzenie HostSplitModel z Host object
        /// </summary>
        /// <param name="host"></param>
        /// <param name="persistenceSchema">Niezbędne, ponieważ host posiada informacje na temat wcześniej wykonywanych operacji na nim</param>
        /// <returns></returns>
        public static HostSplitM Create(
            DocumentContainer docH,
            HostObject host,
            FaceInfo pf,
            HostInfoPersistanceSchema persistenceSchema, LayoutCurvePersistanceSchema curvePersistanceSchema,
            Transform tLinked = null,
            LayerType layerPosition = LayerType.Top,
            bool update = false,
            bool init = true,
            bool fillLayoutCurves = true
            )
        {
            // Stays null unless every step below completes. It is assigned only in the last
            // statement of the guarded block, so a failure part way through leaves nothing half
            // built for the caller.
            HostSplitM hostSplitModel = null;
            try
            {
                // A null container, a null project document or a null host skips all work, and
                // null is returned.
                if (docH != null && docH.CurrentProjectDocument != null && host != null)
                {
                    // The three planar face lists are read once and used twice: first to decide
                    // which layer the picked face pf lies on, then to build the HostFaceM wrappers
                    // for each layer. A face matches pf when the face objects are equal or their
                    // stable representation Guids agree.
                    List<FaceInfo> TopFaces = FaceInfo.GetPlanarFacesInfo(host, LayerType.Top);
                    List<FaceInfo> BottomFaces = FaceInfo.GetPlanarFacesInfo(host, LayerType.Bottom);
                    List<FaceInfo> SideFaces = FaceInfo.GetPlanarFacesInfo(host, LayerType.Side);
                    if (pf != null)
                    {
                        // These three checks run in order and each one overwrites the last. If a
                        // face matches in more than one list, Side beats Bottom, and Bottom beats
                        // Top.
                        if (!CollectionUtils.IsNullOrEmptyIList(TopFaces) && TopFaces.Any(tF => tF.F.Equals(pf.F) || tF.StableReprezentationGuid == pf.StableReprezentationGuid))
                        {
                            layerPosition = LayerType.Top;
                        }
                        if (!CollectionUtils.IsNullOrEmptyIList(BottomFaces) && BottomFaces.Any(tF => tF.F.Equals(pf.F) || tF.StableReprezentationGuid == pf.StableReprezentationGuid))
                        {
                            layerPosition = LayerType.Bottom;
                        }
                        if (!CollectionUtils.IsNullOrEmptyIList(SideFaces) && SideFaces.Any(tF => tF.F.Equals(pf.F) || tF.StableReprezentationGuid == pf.StableReprezentationGuid))
                        {
                            layerPosition = LayerType.Side;
                        }
                    }
                    // This covers every layer value named here. For any other value, no model is
                    // built and the method returns null.
                    if (layerPosition == LayerType.Top || layerPosition == LayerType.Bottom || layerPosition == LayerType.Undefined || layerPosition == LayerType.Side)
                    {

                        // The slope arrow direction is read before any face is built, because each
                        // face sets up its profile and vectors from it. For a host that is not a
                        // RoofBase, the `as` cast passes null to GetSlopeArrowDirection.
                        HostM h = new HostM();
                        h.SlopeArrowCurveDir = RoofUtilities.GetSlopeArrowDirection(host as RoofBase);

                        bool persistNotFound = false;
                        HostInfo hostInfo = null;
                        // With init on, the stored record for the host's UniqueId is read through
                        // the schema. persistNotFound is set by the same call, and that flag
                        // decides below whether the stored layer or the requested one is used.
                        if (init)
                        {
                            hostInfo = HostInfo.GetHostInfoForElementOrInit(docH.Doc, persistenceSchema, host.UniqueId, out persistNotFound);
                            if (hostInfo != null && fillLayoutCurves)
                            {
                                // Layout curves are loaded from the curve schema through a
                                // provider built for this host's UniqueId, and attached to
                                // hostInfo before any face is matched to a stored side. With
                                // fillLayoutCurves false the record is used without its curves.
                                BelveTra.Common.ValueProviders.Interfaces.IValueProvider<PDocument, List<LayoutCurve>> hlcP = new LayoutCurvesProvider(curvePersistanceSchema, new LayoutCurvesProviderFactory(host.UniqueId).Construct(curvePersistanceSchema));
                                hostInfo.FillLayoutCurves(docH.Doc, hlcP.Provide(docH.Doc));
                            }
                        }
                        else
                        {
                            // With init off, no stored data is read, so hostInfo stays null and
                            // the requested layer is always used.
                            persistNotFound = true;
                        }

                        h.DocH = docH;
                        // Which layer wins: an Undefined request falls back to the stored layer. A
                        // stored record, when one was found, overrides the requested layer. Only a
                        // new or skipped record (when init is false) uses layerPosition.
                        if (layerPosition == LayerType.Undefined && hostInfo != null)
                        {
                            h.Layer = hostInfo.Layer;
                        }
                        else if (!persistNotFound)
                        {
                            h.Layer = hostInfo.Layer;
                        }
                        else
                        {
                            // Worked cases: init false with Top requested gives Top. Init true, a
                            // found stored record on Bottom and a Top request give Bottom. Init
                            // true with Undefined requested and a stored record gives the stored
                            // layer.
                            h.Layer = layerPosition;
                        }

                        // The host is attached before openings are extracted, and openings are
                        // extracted before any face is built, because the top and bottom faces
                        // call AnalyzeOpenings on h.Openings right after they are wrapped. tLinked
                        // is passed along to the extraction.
                        h.HostElement = host;

                        h.ExtractInsertedOpeningElements(tLinked);

                        // A null or empty face list leaves the matching list on h as HostM created
                        // it. Each non-empty list is handled in the same order: link transform,
                        // HostFaceM for that layer, then profile and vectors from the slope arrow,
                        // and for top and bottom faces the opening analysis.
                        if (!CollectionUtils.IsNullOrEmptyIList(TopFaces))
                        {
                            h.TopFaces = new List<HostFaceM>();

                            // The link transform must be set on each face before the HostFaceM
                            // wrappers are built from them.
                            TopFaces.ForEach(x => x.TLinked = tLinked);
                            TopFaces.ForEach(x => h.TopFaces.Add(new HostFaceM(h, LayerType.Top, x)));
                            h.TopFaces.ForEach(x => x.InitProfileAndFaceVectorsByFaceSlope(h.SlopeArrowCurveDir));
                            h.TopFaces.ForEach(x => x.AnalyzeOpenings(h.Openings));
                        }

                        if (!CollectionUtils.IsNullOrEmptyIList(BottomFaces))
                        {
                            h.BottomFaces = new List<HostFaceM>();

                            BottomFaces.ForEach(x => x.TLinked = tLinked);
                            BottomFaces.ForEach(x => h.BottomFaces.Add(new HostFaceM(h, LayerType.Bottom, x)));
                            h.BottomFaces.ForEach(x => x.InitProfileAndFaceVectorsByFaceSlope(h.SlopeArrowCurveDir));
                            h.BottomFaces.ForEach(x => x.AnalyzeOpenings(h.Openings));
                        }
                        // Side faces get no opening analysis, unlike the top and bottom faces
                        // above.
                        if (!CollectionUtils.IsNullOrEmptyIList(SideFaces))
                        {
                            h.SideFaces = new List<HostFaceM>();

                            SideFaces.ForEach(x => x.TLinked = tLinked);
                            SideFaces.ForEach(x => h.SideFaces.Add(new HostFaceM(h, LayerType.Side, x)));
                            h.SideFaces.ForEach(x => x.InitProfileAndFaceVectorsByFaceSlope(h.SlopeArrowCurveDir));
                        }

                        // Joined faces are collected before the stored frames are applied, so
                        // later reconnects can follow JoinedFaces between sides.
                        JoinedFacesInfo.CollectJoinedFaces(h.HostAllFaces.Select<HostFaceM, FaceInfo>(x => x.FaceI).ToList());

                        // Stored side frames override the slope-based vectors just computed. This
                        // lets a reopened layout keep the panel direction it was created with.
                        AssignFrameVectorsForFacesFromCreatedPanels(h, hostInfo);

                        // The picked face is searched in all faces. Besides object equality and
                        // the stable Guid, this search also accepts FaceUtils.IsFacesEqual, which
                        // the layer detection above did not use. If nothing matches, SelectedFace
                        // becomes null, and SplitSides and DeleteCreatedPanels then act on the
                        // whole layer or every side.
                        if (pf != null)
                        {
                            h.SelectedFace = h.HostAllFaces.Find(x => x.FaceI.F.Equals(pf.F) || x.FaceI.StableReprezentationGuid == pf.StableReprezentationGuid || FaceUtils.IsFacesEqual(x.FaceI.F, pf.F));

                            try
                            {
                                // When update is true the picked-point direction is skipped, so an
                                // update keeps the stored or slope-based frame. The custom
                                // direction also needs pf.R to carry a GlobalPoint.
                                if (!update && pf.R != null && pf.R.GlobalPoint != null)
                                {
                                    // A custom direction taken from the picked point applies only
                                    // to horizontal faces or floors and ceilings. Any failure here
                                    // is swallowed, and the slope-based vectors stay in place.
                                    if (h.SelectedFace.FaceVectors.Normal.IsVertical() || host is CeilingAndFloor)
                                    {
                                        /// Assign custom direction to split face 
                                        h.SelectedFace.InitFaceVectorsByNearestProfileCurveToPoint(pf.R.GlobalPoint);
                                    }
                                }
                            }
                            catch
                            {

                            }
                        }

                        // The link transform is also kept on the host model itself, next to the
                        // copies set on each FaceInfo above.
                        h.TLinked = tLinked;

                        // Face vectors are finalised last, after the stored and picked-point
                        // overrides above.
                        h.HostAllFaces.ForEach(x => x.SetFaceVectors());
                        // DocH is set on both the HostM and this wrapper, so HostModel.DocH and
                        // DocH refer to the same container.
                        hostSplitModel = new HostSplitM()
                        {
                            HostModel = h,
                            HostInfoPersistance = hostInfo,
                            CurvePersistanceSchema = curvePersistanceSchema,
                            DocH = docH
                        };
                    }
                }

            }
            catch
            {
            }
            // Any exception during creation leaves the result null. Callers must check for null.
            return hostSplitModel;
        }

        /// <summary>
        /// Matches stored sides to faces by Guid. Sides with no face, or with no stored vectors,
        /// are skipped, and errors are swallowed.
        /// </summary>
        public static void AssignFrameVectorsForFacesFromCreatedPanels(HostM hostM, HostInfo hostInfo)
        {
            try
            {
                if (hostInfo != null)
                {
                    if (!CollectionUtils.IsNullOrEmptyIList(hostInfo.HostSides))
                    {
                        foreach (HostSide hs in hostInfo.HostSides)
                        {
                            if (hs != null && hs.HostSideVectors != null)
                            {
                                // Stored sides are matched to faces only by Guid. A stored side
                                // whose Guid is not among HostAllFaces has its vectors left unused
                                // here.
                                HostFaceM hf = hostM.HostAllFaces.Find(x => x.Guid == hs.Guid);
                                if (hf != null)
                                {
                                    // The stored vectors are turned into a frame and handed to
                                    // ReasignFaceVectors, which decides whether the face's current
                                    // frame is replaced.
                                    FrameVectorBase fVB = FrameVectorBase.CreateFrom(hs.HostSideVectors);
                                    ReasignFaceVectors(hf, fVB);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception text is only kept in a local. An exception ends the loop, so sides
                // later in HostSides keep their slope-based vectors.
                string msg = ex.ToString();
            }
        }

        /// <summary>
        /// Nothing changes when LeftToRight and BottomToTop already equal the stored ones. With
        /// matching normals the stored frame replaces the face's frame whole. Otherwise only the
        /// two in-plane directions change and the face normal stays. Example: stored directions
        /// projecting to (1,0,0) and (0,1,0) on a face with normal (0,0,1) measure π/2 and are
        /// taken; if both projected to (1,0,0) the angle would be 0 and the face keeps its frame.
        /// Each accepted case calls InitFaceProfile so the profile lines follow the new directions.
        /// </summary>
        private static void ReasignFaceVectors(HostFaceM hostFaceM, FrameVectorBase fvb)
        {
            if (!hostFaceM.FaceVectors.LeftToRight.IsTwoPointsEqualByDoubleComparison(fvb.LeftToRight) || !hostFaceM.FaceVectors.BottomToTop.IsTwoPointsEqualByDoubleComparison(fvb.BottomToTop))
            {
                if (fvb.Normal.IsAlmostEqualTo(hostFaceM.FaceVectors.Normal))
                {
                    hostFaceM.FaceVectors = fvb;
                    hostFaceM.InitFaceProfile();
                }
                else
                {
                    XYZ lr = fvb.LeftToRight.GetVectorOnPlane(hostFaceM.FaceI.P);
                    XYZ bt = fvb.BottomToTop.GetVectorOnPlane(hostFaceM.FaceI.P);
                    if (lr != null && !lr.IsTwoPointsEqualByDoubleComparison(XYZ.Zero) && bt != null && !bt.IsTwoPointsEqualByDoubleComparison(XYZ.Zero) && DoubleUtilities.IsDoublesEqual(lr.AngleOnPlaneTo(bt, hostFaceM.FaceI.N), Math.PI / 2))
                    {
                        hostFaceM.FaceVectors.LeftToRight = lr;
                        hostFaceM.FaceVectors.BottomToTop = bt;
                        hostFaceM.InitFaceProfile();
                    }
                }
            }
        }
        /// <summary>
        /// Main method used to split panels
        /// </summary>
        /// <param name="splitSettings"></param>
        /// <param name="splitType"></param>
        /// <param name="splitOptions"></param>
        public void SplitSides(HostLayoutSplitSettings splitSettings, SplitType splitType, LayoutSplitOptions splitOptions = null)
        {
            // A selected face is split alone. Without one, every face of the Top or Bottom layer
            // is split in list order, and for a Side or Undefined layer nothing is split. The
            // fifth argument is false here, where ModifySplit passes whether built panels existed
            // before its deletion.
            if (HostModel.SelectedFace != null)
            {
                HostFaceSplitUtils.SplitByFaceProfile(this, HostModel.SelectedFace, splitSettings, splitType, false, splitOptions);
            }
            else
            {
                if (HostModel.Layer == LayerType.Top)
                {
                    HostModel.TopFaces.ForEach(tF =>
                    {
                        HostFaceSplitUtils.SplitByFaceProfile(this, tF, splitSettings, splitType, false, splitOptions);
                    });

                }
                else
                if (HostModel.Layer == LayerType.Bottom)
                {
                    HostModel.BottomFaces.ForEach(tF =>
                    {
                        HostFaceSplitUtils.SplitByFaceProfile(this, tF, splitSettings, splitType, false, splitOptions);
                    });
                }
            }
        }

        /// <summary>
        /// Invalid layout curves are removed from every stored side first, but only sides on the
        /// model's current layer are then merged. A null HostInfoPersistance or an empty side list
        /// does nothing.
        /// </summary>
        public void ConnectSameModelLinesToOneBetweenAllSides()
        {
            if (HostInfoPersistance != null && !CollectionUtils.IsNullOrEmptyIList(HostInfoPersistance.HostSides))
            {
                HostInfoPersistance.HostSides.ForEach(hs => hs.RemoveAllInvalidLayoutCurves());

                ConnectSameModelLinesToOneBetweenAllSides(
                    HostInfoPersistance.HostSides.FindAll(x => x.Layer == HostModel.Layer)
                );
            }
        }

        /// <summary>
        /// Reconnects only the updated side and its joined faces. If the face has no joined faces,
        /// or their lookup throws, it falls back to reconnecting every side on the current layer.
        /// </summary>
        public void ConnectSameModelLinesToOneBetweenAllSides(HostSide hostSideUpdated)
        {
            if (HostInfoPersistance != null && hostSideUpdated != null && !CollectionUtils.IsNullOrEmptyIList(HostInfoPersistance.HostSides))
            {
                List<string> guidsToReconect = null;
                HostFaceM hostSideUpdatedM = HostModel.HostAllFaces.Find(x => x.Guid == hostSideUpdated.Guid);
                try
                {
                    if (hostSideUpdatedM != null && hostSideUpdatedM.FaceI != null && !CollectionUtils.IsNullOrEmptyIList(hostSideUpdatedM.FaceI.JoinedFaces))
                    {
                        // The set to reconnect is the joined faces' Guids plus the updated face's
                        // own. Example: face A joined to B and C gives [B, C, A], and only those
                        // three stored sides are merged.
                        guidsToReconect = hostSideUpdatedM.FaceI.JoinedFaces.Select(x => x.JoinedFace.GUID).ToList();
                        guidsToReconect.Add(hostSideUpdatedM.Guid);
                        ConnectSameModelLinesToOneBetweenAllSides(guidsToReconect);
                    }
                }
                catch
                {
                }
                // guidsToReconect stays null when the face is not found, has no joined faces, or
                // the lookup throws. In each of those cases the whole current layer is reconnected
                // instead.
                if (CollectionUtils.IsNullOrEmptyIList(guidsToReconect))
                {
                    ConnectSameModelLinesToOneBetweenAllSides();
                }
            }
        }
        /// <summary>
        /// Guids with no stored side are ignored. As in the parameterless version, invalid curves
        /// are removed from every side, not just the listed ones.
        /// </summary>
        public void ConnectSameModelLinesToOneBetweenAllSides(List<string> guidsToReconect)
        {
            if (HostInfoPersistance != null && !CollectionUtils.IsNullOrEmptyIList(guidsToReconect) && !CollectionUtils.IsNullOrEmptyIList(HostInfoPersistance.HostSides))
            {
                HostInfoPersistance.HostSides.ForEach(hs => hs.RemoveAllInvalidLayoutCurves());

                ConnectSameModelLinesToOneBetweenAllSides(
                    HostInfoPersistance.HostSides.FindAll(x => guidsToReconect.Any(g => g == x.Guid))
                );
            }
        }
        /// <summary>
        /// Merges each group that GroupLayoutCurves forms from the given sides' layout curves into
        /// one curve and writes the merged curve into each panel that held a piece. Curves of main
        /// panels and of their side panels are pooled, so a curve referenced by several panels
        /// appears several times in allCurves, and grouping decides which belong together. Groups
        /// of one are dropped before merging. A null or empty side list, or sides with no curves,
        /// change nothing.
        /// </summary>
        private void ConnectSameModelLinesToOneBetweenAllSides(List<HostSide> hostSides)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(hostSides))
            {
                List<MainPanel> allPanels = new List<MainPanel>();
                foreach (HostSide hs in hostSides)
                {
                    if (hs != null && !CollectionUtils.IsNullOrEmptyIList(hs.MainPanels))
                    {
                        allPanels.AddRange(hs.MainPanels);
                    }
                }
                List<LayoutCurve> allCurves = new List<LayoutCurve>();
                allPanels.ForEach(x => allCurves.AddRange(x.LayoutProfile.AllCurves));
                // Side panel curves are reached through each main panel's SidePanels, not through
                // the side's own SidePanels list.
                allPanels.ForEach(mp => mp.SidePanels.ForEach(sp => allCurves.AddRange(sp.LayoutProfile.AllCurves)));

                if (!CollectionUtils.IsNullOrEmptyIList(allCurves))
                {
                    List<List<LayoutCurve>> groupedLayoutCurves = LayoutCurve.GroupLayoutCurves(allCurves);
                    // A group with a single curve has nothing to merge.
                    groupedLayoutCurves = groupedLayoutCurves.FindAll(x => x.Count > 1).ToList();

                    if (!CollectionUtils.IsNullOrEmptyIList(groupedLayoutCurves))
                    {
                        // One merged curve is made per group and passed to every replacement for
                        // that group. The loop then works through each original curve by its UID.
                        foreach (List<LayoutCurve> layoutCurvesGroup in groupedLayoutCurves)
                        {
                            /// connect all layout curves in group to one
                            LayoutCurve newLayoutCurve = LayoutCurve.ConnectLayoutCurvesToOne(layoutCurvesGroup);
                            // Each original curve in the group is swapped, by its UID, for the
                            // merged curve in every main or side panel that referenced it on the
                            // given sides.
                            for (int i = 0; i < layoutCurvesGroup.Count; i++)
                            {
                                foreach (HostSide hs in hostSides)
                                {
                                    // Only sides that are both in the given list and named in the
                                    // curve's HostSideGuids are edited. Within them, only panels
                                    // that the curve names in MainPanelGuids or SidePanelGuids
                                    // receive the merged curve.
                                    if (layoutCurvesGroup[i].HostSideGuids.Any(x => x == hs.Guid))
                                    {
                                        foreach (MainPanel mp in hs.MainPanels)
                                        {
                                            if (layoutCurvesGroup[i].MainPanelGuids.Any(x => x == mp.GUID))
                                            {
                                                mp.LayoutProfile.ReplaceLocationCurve(layoutCurvesGroup[i].UID, newLayoutCurve);
                                            }

                                            foreach (SidePanel sp in mp.SidePanels)
                                            {
                                                if (layoutCurvesGroup[i].SidePanelGuids.Any(x => x == sp.GUID))
                                                {
                                                    sp.LayoutProfile.ReplaceLocationCurve(layoutCurvesGroup[i].UID, newLayoutCurve);
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }
                        // ReplaceHostSide removes a side and appends it again, so the order of
                        // sides in persistence can change after a reconnect.
                        foreach (HostSide hs in hostSides)
                        {
                            ReplaceHostSide(hs.Guid, hs);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Joins the two side panels that share splitLayoutCurve into one. Returns false unless
        /// exactly two distinct panels reference the curve, both on sides listed by the curve.
        /// </summary>
        public bool JoinPanelsByEdge(LayoutCurve splitLayoutCurve)
        {
            // Only the first Guid in the curve's HostSideGuids picks the side, so a curve shared
            // by several sides joins panels on that first side only. HostInfoPersistance must be
            // set.
            HostSide hostSide = HostInfoPersistance.HostSides.Find(x => x.Guid == splitLayoutCurve.HostSideGuids.FirstOrDefault());
            if (hostSide != null)
            {
                HostFaceM hostFaceM = HostModel.HostAllFaces.Find(x => x.Guid == hostSide.Guid);
                if (hostFaceM != null)
                {
                    /// find panels which have the same layout line which are connected the border
                    List<SidePanel> connectedPanels = hostSide.SidePanels.FindAll(x => x.LayoutProfile.AllCurves.Any(lc => lc.UID == splitLayoutCurve.UID)).GroupBy(x => x.GUID).Select(x => x.First()).ToList();
                    // Side panels are found by a curve with the same UID in their profile and
                    // deduplicated by GUID, so a panel listed twice counts once. The join goes
                    // ahead only for exactly two panels, both on sides the curve names. Example: a
                    // curve bounding three panels gives Count 3, and the method returns false with
                    // nothing changed.
                    if (!CollectionUtils.IsNullOrEmptyIList(connectedPanels) && connectedPanels.Count == 2 && connectedPanels.All(x => splitLayoutCurve.HostSideGuids.Any(rs => rs == x.HostSideGUID)))
                    {
                        // Main panels owning either side panel: one when both side panels sit in
                        // the same main panel, two when the curve runs between main panels.
                        List<MainPanel> connectedMainPanels = hostSide.MainPanels.FindAll(x => connectedPanels.Any(sp => sp.MainPanelGUID == x.GUID));
                        if (CollectionUtils.IsNullOrEmptyIList(connectedMainPanels))
                        {
                            // Fallback match: the main panel's GUID must equal the MainPanelGUID
                            // of both side panels.
                            connectedMainPanels = hostSide.MainPanels.FindAll(x => connectedPanels.All(sp => sp.MainPanelGUID == x.GUID));
                        }
                        if (!CollectionUtils.IsNullOrEmptyIList(connectedMainPanels))
                        {
                            /// connected panel contour layout curves are located hosted by main panel lying inside unbound profile excluding the layout curve hosted by side panels
                            List<LayoutCurve> commonCurves = connectedPanels[0].AllPanelLayoutCurves.FindAll(x => x.SidePanelGuids.Count == 2 && x.SidePanelGuids.All(g => g == connectedPanels[0].GUID || g == connectedPanels[1].GUID));
                            // commonCurves holds the first panel's curves owned by exactly the two
                            // joined panels, so every segment of the dividing edge is found, not
                            // only splitLayoutCurve. A curve also owned by a third panel has three
                            // owners and is not included.
                            if (!CollectionUtils.IsNullOrEmptyIList(commonCurves))
                            {
                                // The shared curves are ordered along the face's BottomToTop
                                // direction before they are deleted.
                                commonCurves = LayoutCurve.OrderCurvesByDirection(commonCurves, hostFaceM.FaceVectors.BottomToTop);
                                // Model elements are deleted first, then the UIDs are stripped
                                // from both side and main panels, so no panel keeps a reference to
                                // a deleted line.
                                DeleteLayoutCurves(commonCurves);
                                connectedPanels.ForEach(x => commonCurves.ForEach(cC => x.RemoveCurvesInAllByUIDs(cC.UID)));
                                connectedMainPanels.ForEach(x => commonCurves.ForEach(cC => x.RemoveCurvesInAllByUIDs(cC.UID)));
                                // Both panels' contours minus the shared edge. This list protects
                                // the outer boundary from the pruning below. Select(...).ToList()
                                // builds a new list, so RemoveAll leaves the panels' own lists
                                // untouched.
                                List<LayoutCurve> connectedPanelsAllContourCurves = connectedPanels[0].AllContourLayoutCurves.Select(x => x).ToList();
                                connectedPanelsAllContourCurves.AddRange(connectedPanels[1].AllContourLayoutCurves.Select(x => x).ToList());
                                connectedPanelsAllContourCurves.RemoveAll(x => commonCurves.Any(cC => x.UID == cC.UID));

                                List<LayoutCurve> connectedPanelsAllPanelCurves = connectedPanels[0].AllPanelLayoutCurves.Select(x => x).ToList();
                                connectedPanelsAllPanelCurves.AddRange(connectedPanels[1].AllPanelLayoutCurves.Select(x => x).ToList());
                                connectedPanelsAllPanelCurves.RemoveAll(x => commonCurves.Any(cC => x.UID == cC.UID));
                                // Curves shared by both panels appear twice after AddRange and are
                                // reduced to one per UID before the collinear merge runs over
                                // them.
                                connectedPanelsAllPanelCurves = connectedPanelsAllPanelCurves.GroupBy(x => x.UID).Select(x => x.First()).ToList();
                                // Collinear leftovers, such as two halves of an outer edge, are
                                // merged before single-panel curves are pruned. The merged UIDs
                                // are returned so the pruning below keeps them.
                                List<string> connectedCurvesGuids = ConnectLayoutCurvesIfColinear(hostSide, hostFaceM, connectedPanels, connectedMainPanels, connectedPanelsAllPanelCurves);


                                // Candidates for pruning: Panel-type curves owned by exactly one
                                // of the two joined panels. Region curves and curves also owned by
                                // other panels do not enter the list.
                                List<LayoutCurve> singleSidePanelCurves = connectedPanelsAllPanelCurves.FindAll(x => x.CurveType == Enums.LayoutCurveType.Panel && x.SidePanelGuids.Count == 1 && x.SidePanelGuids.All(g => g == connectedPanels[0].GUID || g == connectedPanels[1].GUID));
                                if (!CollectionUtils.IsNullOrEmptyIList(singleSidePanelCurves))
                                {
                                    // Contour curves and freshly merged curves are kept. Only
                                    // interior panel lines owned by one of the two panels are
                                    // deleted.
                                    singleSidePanelCurves.RemoveAll(lc => connectedPanelsAllContourCurves.Any(lcc => lc.UID == lcc.UID) || connectedCurvesGuids.Any(x => x == lc.UID));
                                    if (!CollectionUtils.IsNullOrEmptyIList(singleSidePanelCurves))
                                    {
                                        DeleteLayoutCurves(singleSidePanelCurves);
                                        connectedPanels.ForEach(x => singleSidePanelCurves.ForEach(cC => x.RemoveCurvesInAllByUIDs(cC.UID)));
                                        connectedMainPanels.ForEach(x => singleSidePanelCurves.ForEach(cC => x.RemoveCurvesInAllByUIDs(cC.UID)));
                                    }
                                }
                                foreach (SidePanel sp in connectedPanels)
                                {
                                    // Built panel elements cannot survive the join. They are
                                    // deleted and the main panel is flagged to rebuild them.
                                    if (sp.ContainsAnyCreatedPanel(_docH.Doc))
                                    {
                                        // The first main panel is flagged even when the built
                                        // element belonged to a side panel of the second one,
                                        // because the second main panel is folded into the first
                                        // below.
                                        connectedMainPanels[0].RecreatePanels = true;
                                        DocumentUtils.DeleteElement(_docH.Doc, sp.CreatedElementGUID);
                                    }
                                }
                                // The side panels may belong to two main panels. The second is
                                // folded into the first and removed from the side, and its curve
                                // references are redirected.
                                if (connectedMainPanels.Count > 1)
                                {
                                    // The second main panel's profile curves are copied into the
                                    // first before the second is removed from the side, so no
                                    // curve is lost with it.
                                    connectedMainPanels[0].AddLayoutCurvesFromProfile(connectedMainPanels[1].LayoutProfile);


                                    if (!CollectionUtils.IsNullOrEmptyIList(connectedMainPanels[1].SidePanels))
                                    {
                                        connectedMainPanels[0].SidePanels.AddRange(connectedMainPanels[1].SidePanels);
                                    }
                                    hostSide.MainPanels.RemoveAll(x => x.GUID == connectedMainPanels[1].GUID);
                                    ReplaceAllLayoutCurvesFromMainPanelGuid(connectedMainPanels[1].GUID, connectedMainPanels[0].GUID);
                                }

                                // The second side panel disappears, and its profile curves are
                                // absorbed into the first.
                                connectedMainPanels[0].SidePanels.RemoveAll(sp => sp.GUID == connectedPanels[1].GUID);
                                // The surviving panel's profile is rebuilt on the face from the
                                // combined curves. Openings are looked up only when that profile
                                // has no inner loops of its own. A null profile skips the
                                // persistence updates below, and the method returns false.
                                connectedPanels[0].AddLayoutCurvesFromProfile(connectedPanels[1].LayoutProfile);
                                ProfileByVectors newProfile = HostFaceSplitUtils.CreatePanelProfile(hostFaceM, connectedPanels[0].LayoutProfileCurves, false, _docH.Doc);
                                if (newProfile != null)
                                {
                                    // create new profile
                                    if (CollectionUtils.IsNullOrEmptyIList(newProfile.InnerClosedLoops))
                                    {
                                        /// find openings inside
                                        ProfileByVectorsAnalyzer.AddAnyInsideOpeningLoops(newProfile, hostFaceM.Openings);
                                    }
                                    if (!CollectionUtils.IsNullOrEmptyIList(newProfile.InnerClosedLoops))
                                    {
                                        foreach (List<Curve> loop in newProfile.InnerClosedLoops)
                                        {
                                            // Each inner loop not yet held by the surviving side
                                            // panel is converted into layout curves tied to the
                                            // first main panel, with FrameSide.Undefined as the
                                            // side.
                                            if (!connectedPanels[0].LayoutProfile.ContainsInnerLoop(loop))
                                            {
                                                connectedPanels[0].LayoutProfile.InnerLoops.Add(
                                                    SidePanel.ConvertCurvesToLayoutInRegardsWithMainPanel(
                                                    _docH.Doc,
                                                    loop,
                                                    connectedMainPanels[0],
                                                    hostFaceM.FaceI.R,
                                                    FrameSide.Undefined
                                                    )
                                                );

                                            }
                                        }
                                        if (!CollectionUtils.IsNullOrEmptyIList(connectedPanels[0].AllInnerLoopCurves))
                                        {
                                            foreach (LayoutCurve lC in connectedPanels[0].AllInnerLoopCurves)
                                            {
                                                // Inner loop curves are re-owned by the surviving
                                                // main and side panel only, replacing any earlier
                                                // owner lists.
                                                lC.HostGuid = connectedMainPanels[0].HostGUID;
                                                lC.HostSideGuids = new List<string>() { connectedMainPanels[0].HostSideGUID };
                                                lC.MainPanelGuids = new List<string>() { connectedMainPanels[0].GUID };
                                                lC.SidePanelGuids = new List<string>() { connectedPanels[0].GUID };
                                            }
                                        }
                                    }
                                    // The merged main and side panels are written into every
                                    // stored side. Then any curve ownership that still names the
                                    // removed side panel or main panel is redirected to the
                                    // survivor.
                                    ReplaceMainPanel(connectedMainPanels[0].GUID, connectedMainPanels[0]);
                                    ReplaceSidePanel(connectedPanels[0].GUID, connectedPanels[0]);
                                    // Any curve that still names the removed side panel is
                                    // redirected to the surviving one.
                                    ReplaceAllLayoutCurvesFromSidePanelGuid(connectedPanels[1].GUID, connectedPanels[0].GUID);
                                    if (connectedMainPanels.Count > 1)
                                    {
                                        ReplaceAllLayoutCurvesFromMainPanelGuid(connectedMainPanels[1].GUID, connectedMainPanels[0].GUID);
                                        // Side panels that still point at the removed main panel
                                        // are moved to the surviving one.
                                        ReplaceMainPanelGuidInPanels(connectedMainPanels[1].GUID, connectedMainPanels[0].GUID);
                                    }
                                    return true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The stored side has no face in the current geometry, so its layout is
                    // deleted.
                    return DeleteLayoutFromSide(hostSide, true);
                }
            }
            // Reached when the side, the panels or the shared curves are not found, or when a
            // count check above fails.
            return false;
        }

        /// <summary>
        /// Repeatedly merges any pair of curves that ConnectCurves can join. The scan restarts
        /// after every merge because the list changes. The new curve is appended, so chains merge
        /// step by step: segments a, b and c become ab, then abc. The returned UIDs include
        /// intermediate curves such as ab.
        /// </summary>
        private List<string> ConnectLayoutCurvesIfColinear(HostSide hostSide, HostFaceM hostFaceM, List<SidePanel> connectedPanels, List<MainPanel> connectedMainPanels, List<LayoutCurve> layoutCurves)
        {
            List<string> newConnectedLayoutCurves = new List<string>();
            bool result = true;
            while (result)
            {
                result = false;
                // Each merge removes two curves and adds one, so the list shrinks by one for every
                // pass that merges, and the loop ends when a pass finds no pair. Example: four
                // curves with one joinable pair merge on the first pass, leaving three; the second
                // pass finds no pair and stops.
                for (int i = 0; i < layoutCurves.Count; i++)
                {
                    for (int j = 0; j < layoutCurves.Count; j++)
                    {
                        if (i != j)
                        {
                            // A non-null result means the two curves can be joined.
                            // ConnectCollinearLayoutCurvesBetweenPanels computes the same join
                            // again to build the new layout curve.
                            Curve colinearCurve = layoutCurves[i].ModelCurveCurve.ConnectCurves(layoutCurves[j].ModelCurveCurve);
                            if (colinearCurve != null)
                            {
                                LayoutCurve layoutCurveI = layoutCurves[i];
                                LayoutCurve layoutCurveJ = layoutCurves[j];
                                // The merged layout curve is created as a new model line owned by
                                // this side, the first main panel and the first side panel.
                                LayoutCurve newLayoutCurve = ConnectCollinearLayoutCurvesBetweenPanels(hostSide, hostFaceM, connectedPanels, connectedMainPanels, new List<LayoutCurve>() { layoutCurveI, layoutCurveJ });

                                foreach (MainPanel mp in connectedMainPanels)
                                {
                                    // The merged curve is added only to main panels that already
                                    // hold a curve lying on it.
                                    List<LayoutCurve> newLCs = mp.AllPanelLayoutCurves.FindAll(x => x.ModelCurveCurve.IsOnCurve(newLayoutCurve.ModelCurveCurve));
                                    if (!CollectionUtils.IsNullOrEmptyIList(newLCs))
                                    {
                                        mp.AddLocationCurve(newLayoutCurve);
                                    }
                                }
                                newConnectedLayoutCurves.Add(newLayoutCurve.UID);

                                // Both source curves are deleted or detached before the merged one
                                // is added, so a later pass cannot pair a source with its own
                                // merge.
                                CleanFromJoinedLayoutCurve(hostSide, connectedPanels, connectedMainPanels, layoutCurves, layoutCurveI);
                                CleanFromJoinedLayoutCurve(hostSide, connectedPanels, connectedMainPanels, layoutCurves, layoutCurveJ);
                                connectedPanels.ForEach(x => x.AddLocationCurve(newLayoutCurve));
                                // layoutCurves is the caller's own list, so the caller sees the
                                // merged curves in it afterwards. That is why their UIDs are
                                // returned, so the caller's pruning can spare them.
                                layoutCurves.Add(newLayoutCurve);

                                result = true;
                                break;
                            }
                        }
                    }
                    if (result)
                    {
                        break;
                    }
                }
            }

            return newConnectedLayoutCurves;
        }

        private void CleanFromJoinedLayoutCurve(HostSide hostSide, List<SidePanel> connectedPanels, List<MainPanel> connectedMainPanels, List<LayoutCurve> layoutCurves, LayoutCurve layoutCurve)
        {
            // The curve leaves the working list first, whether it is then deleted or only
            // detached.
            layoutCurves.Remove(layoutCurve);
            // A curve owned by one side panel is deleted from the model. A shared curve is only
            // detached from these panels and sides and stays for its other owners.
            if (layoutCurve.SidePanelGuids.Count == 1)
            {
                DeleteLayoutCurve(layoutCurve);
            }
            else
            {
                layoutCurve.SidePanelGuids.RemoveAll(x => connectedPanels.Any(cp => cp.GUID == x));
                layoutCurve.MainPanelGuids.RemoveAll(x => connectedMainPanels.Any(cp => cp.GUID == x));
                layoutCurve.HostSideGuids.RemoveAll(x => x == hostSide.Guid);
                // The shortened owner lists are written into every stored side before the joined
                // panels drop the curve by UID.
                ReplaceLocationCurve(layoutCurve.UID, layoutCurve);
                connectedPanels.ForEach(x => x.RemoveCurvesInAllByUIDs(layoutCurve.UID));
                connectedMainPanels.ForEach(x => x.RemoveCurvesInAllByUIDs(layoutCurve.UID));
            }
        }

        /// <summary>
        /// A null or empty list does nothing. Each curve goes through DeleteLayoutCurve on its own.
        /// </summary>
        private void DeleteLayoutCurves(List<LayoutCurve> layoutCurves)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(layoutCurves))
            {
                layoutCurves.ForEach(x => DeleteLayoutCurve(x));
            }
        }

        /// <summary>
        /// Deletes the model element first, then strips the UID from every panel on every stored
        /// side. A null curve is skipped.
        /// </summary>
        private void DeleteLayoutCurve(LayoutCurve lc)
        {
            if (lc != null)
            {
                DocumentUtils.DeleteElement(_docH.Doc, lc.ModelCurve);
                RemoveLayoutCurveFromAllPanels(lc.UID);
            }
        }

        /// <summary>
        /// Same merge as the loop above, done once for an exact pair of curves meeting at an end
        /// point.
        /// </summary>
        private void ConnectLayoutCurvesIfColinearInitial(
            HostSide hostSide, HostFaceM hostFaceM,
            List<SidePanel> connectedPanels,
            List<MainPanel> connectedMainPanels,
            List<LayoutCurve> connectedCurvesOnEndPoint)
        {
            // Only indexes 0 and 1 of the list are read, so the list needs at least two curves. If
            // ConnectCurves gives null, nothing changes.
            Curve colinearCurve = connectedCurvesOnEndPoint[0].ModelCurveCurve.ConnectCurves(connectedCurvesOnEndPoint[1].ModelCurveCurve);
            if (colinearCurve != null)
            {
                LayoutCurve newLayoutCurve = ConnectCollinearLayoutCurvesBetweenPanels(hostSide, hostFaceM, connectedPanels, connectedMainPanels, connectedCurvesOnEndPoint);

                // Each source curve follows the single-owner rule: with one side panel owner the
                // model line is deleted, and with more owners it is only detached from these
                // panels and this side.
                if (connectedCurvesOnEndPoint[0].SidePanelGuids.Count == 1)
                {
                    DocumentUtils.DeleteElement(_docH.Doc, connectedCurvesOnEndPoint[0].ModelCurve);
                    RemoveLayoutCurveFromAllPanels(connectedCurvesOnEndPoint[0].UID);
                }
                else
                {
                    connectedCurvesOnEndPoint[0].SidePanelGuids.RemoveAll(x => connectedPanels.Any(cp => cp.GUID == x));
                    connectedCurvesOnEndPoint[0].MainPanelGuids.RemoveAll(x => connectedMainPanels.Any(cp => cp.GUID == x));
                    connectedCurvesOnEndPoint[0].HostSideGuids.RemoveAll(x => x == hostSide.Guid);
                    ReplaceLocationCurve(connectedCurvesOnEndPoint[0].UID, connectedCurvesOnEndPoint[0]);
                    connectedPanels.ForEach(x => x.RemoveCurvesInAllByUIDs(connectedCurvesOnEndPoint[0].UID));
                    connectedMainPanels.ForEach(x => x.RemoveCurvesInAllByUIDs(connectedCurvesOnEndPoint[0].UID));
                }

                if (connectedCurvesOnEndPoint[1].SidePanelGuids.Count == 1)
                {
                    DocumentUtils.DeleteElement(_docH.Doc, connectedCurvesOnEndPoint[1].ModelCurve);
                    RemoveLayoutCurveFromAllPanels(connectedCurvesOnEndPoint[1].UID);
                }
                else
                {
                    connectedCurvesOnEndPoint[1].SidePanelGuids.RemoveAll(x => connectedPanels.Any(cp => cp.GUID == x));
                    connectedCurvesOnEndPoint[1].MainPanelGuids.RemoveAll(x => connectedMainPanels.Any(cp => cp.GUID == x));
                    connectedCurvesOnEndPoint[1].HostSideGuids.RemoveAll(x => x == hostSide.Guid);
                    ReplaceLocationCurve(connectedCurvesOnEndPoint[1].UID, connectedCurvesOnEndPoint[1]);
                    connectedPanels.ForEach(x => x.RemoveCurvesInAllByUIDs(connectedCurvesOnEndPoint[1].UID));
                    connectedMainPanels.ForEach(x => x.RemoveCurvesInAllByUIDs(connectedCurvesOnEndPoint[1].UID));
                }
                // Unlike the loop version, the merged curve is added to every connected main panel
                // without checking that the panel holds a curve lying on it.
                connectedMainPanels.ForEach(x => x.AddLocationCurve(newLayoutCurve));
                connectedPanels.ForEach(x => x.AddLocationCurve(newLayoutCurve));
            }
        }

        /// <summary>
        /// Only the first two entries are used. Returns null when they cannot be joined.
        /// </summary>
        internal LayoutCurve ConnectCollinearLayoutCurvesBetweenPanels(
            HostSide hostSide, HostFaceM hostFaceM,
            List<SidePanel> connectedPanels,
            List<MainPanel> connectedMainPanels,
            List<LayoutCurve> connectedInEndPointCurves)
        {
            Curve colinearCurve = connectedInEndPointCurves[0].ModelCurveCurve.ConnectCurves(connectedInEndPointCurves[1].ModelCurveCurve);
            if (colinearCurve != null)
            {
                // If either source curve is a Region curve, the merged curve is a Region curve
                // too, so the region boundary is kept.
                LayoutCurveType curve_type = connectedInEndPointCurves.Any(x => x.CurveType == LayoutCurveType.Region) ? LayoutCurveType.Region : LayoutCurveType.Panel;
                // The new curve takes its side from the first source curve and records only the
                // host, this side, the first main panel and the first side panel as owners.
                // Callers add it to further panels themselves.
                return LayoutCurve.ConverCurveToLocationCurve(
                    _docH.Doc,
                    hostFaceM.FaceI.R,
                    colinearCurve,
                    curve_type,
                    connectedInEndPointCurves[0].Side,
                    hostSide.HostGuid,
                    hostSide.Guid,
                    connectedMainPanels[0].GUID,
                    connectedPanels[0].GUID
                );
            }
            return null;
        }
        /// <summary>
        /// Splits one side panel into several inside its main panel, by the middle or by segments,
        /// and updates persistence and the model lines. Returns true only when at least two new
        /// panels were made and saved.
        /// </summary>
        public bool SplitPanelToPanels(
            HostLayoutSplitSettings splitSettings,
            SidePanel sidePanel, SplitBy splitType, LayoutSplitOptions splitOptions = null)
        {
            // A null side panel returns false. A missing stored side or main panel also gives
            // false. A stored side with no face in the current geometry has its layout deleted
            // instead.
            if (sidePanel != null)
            {
                HostSide hostSide = HostInfoPersistance.HostSides.Find(x => x.Guid == sidePanel.HostSideGUID);
                if (hostSide != null)
                {
                    HostFaceM hostFaceM = HostModel.HostAllFaces.Find(x => x.Guid == sidePanel.HostSideGUID);
                    if (hostFaceM != null)
                    {
                        MainPanel mainPanel = hostSide.MainPanels.Find(x => x.GUID == sidePanel.MainPanelGUID);
                        if (mainPanel != null)
                        {
                            // The main panel's profile is rebuilt and cached in
                            // PanelProfileCurvesModel before the side panel's own profile is
                            // built. If either comes out null, nothing is split.
                            mainPanel.PanelProfileCurvesModel = HostFaceSplitUtils.CreatePanelProfile(hostFaceM, mainPanel.LayoutProfileCurves, false, null);
                            if (mainPanel.PanelProfileCurvesModel != null)
                            {
                                ProfileByVectors panelProfile = HostFaceSplitUtils.CreatePanelProfile(hostFaceM, sidePanel.LayoutProfileCurves, false, null);
                                if (panelProfile != null)
                                {
                                    double dgl1 = 0;
                                    double dgr1 = 0;
                                    List<SidePanel> newSidePanels = null;
                                    // The spacing type depends on the split mode as well as the
                                    // saved setting.
                                    SpacingType spacingType = PanelLayoutSplitSettings.GetSpacingType(splitType, splitSettings.PanelSplit.StudSpacingType);
                                    double tempStudSpacing = splitSettings.PanelSplit.StudSpacing;
                                    // In maximal-spacing mode the maximum stud spacing is used as
                                    // the working spacing.
                                    if (splitType == SplitBy.MaximalSpacing)
                                    {
                                        /// max stud spacing are also as min stud spacing for split by
                                        tempStudSpacing = splitSettings.PanelSplit.MaxStudSpacing;
                                    }
                                    double tempSpacing = splitSettings.PanelSplit.Spacing;
                                    if (splitType == SplitBy.MaximalSpacing)
                                    {
                                        Line curve = splitSettings.PanelSplit.SplitOrientation == SplitDirection.Horizontal ? panelProfile.LeftToRightLine : panelProfile.BottomToTopLine;
                                        // A panel no longer than the maximum spacing is not split.
                                        // For example, with 2.5 along the split direction and a
                                        // maximum of 3.0, the method returns false.
                                        if (curve.Length.IsLessOrEqual(splitSettings.PanelSplit.MaxStudSpacing))
                                        {
                                            return false;
                                        }
                                    }

                                    // Middle splits the profile in two. Every other mode splits by
                                    // segments with the working spacing values set above.
                                    switch (splitType)
                                    {
                                        case SplitBy.Middle:
                                            newSidePanels = HostFaceSplitUtils.SplitPanelByMiddle(hostFaceM, panelProfile, mainPanel, AdditionalInnerSplitCurves, splitSettings.PanelSplit.SplitOrientation);
                                            // A middle split must give exactly two panels,
                                            // otherwise nothing is changed.
                                            if (CollectionUtils.IsNullOrEmptyIList(newSidePanels) || newSidePanels.Count != 2)
                                            {
                                                return false;
                                            }
                                            break;
                                        default:
                                            // tempStudSpacing and tempSpacing come back through
                                            // ref, and dgl1 and dgr1 through out. They hold the
                                            // values the segment split actually used and are
                                            // stored below when the main panel has no other side
                                            // panels.
                                            newSidePanels = HostFaceSplitUtils.SplitPanelToPanelsBySegments(hostFaceM, mainPanel, panelProfile, AdditionalInnerSplitCurves, spacingType, splitSettings.PanelSplit.SplitOrientation, ref tempStudSpacing, ref tempSpacing, out dgl1, out dgr1, splitOptions);
                                            break;
                                    }
                                    // Fewer than two new panels means no split happened, and
                                    // nothing is changed.
                                    if (!CollectionUtils.IsNullOrEmptyIList(newSidePanels) && newSidePanels.Count > 1)
                                    {
                                        // Regenerate so the new model lines exist before the old
                                        // panel's lines are cleaned.
                                        _docH.RegenerateDocument();

                                        /// if main panel contains one more panel we are splitting by segment exposed panel and main panel may have less lines then required anyway so old panel layout curves should be removed
                                        CleanFromSidePanelLayoutCurves(sidePanel, mainPanel);

                                        if (sidePanel.ContainsAnyCreatedPanel(_docH.Doc))
                                        {
                                            mainPanel.RecreatePanels = true;
                                            DocumentUtils.DeleteElement(_docH.Doc, sidePanel.CreatedElementGUID);
                                        }
                                        /// if main panel is empty add first snd settings since they are not aplicable for added
                                        if (mainPanel.SidePanels.Count == 0)
                                        {
                                            // The old panel was already removed from SidePanels by
                                            // CleanFromSidePanelLayoutCurves, so this branch runs
                                            // when it was the only panel. After a middle split
                                            // dgl1 and dgr1 are still 0 and the spacings are the
                                            // values from the settings.
                                            mainPanel.AppliedSettings.PanelSplit.StudSpacingType = spacingType;
                                            mainPanel.AppliedSettings.PanelSplit.DGL1 = dgl1;
                                            mainPanel.AppliedSettings.PanelSplit.DGR1 = dgr1;
                                            mainPanel.AppliedSettings.PanelSplit.StudSpacing = tempStudSpacing;
                                            mainPanel.AppliedSettings.PanelSplit.Spacing = tempSpacing;
                                        }
                                        // New panels are added before the main panel's curves are
                                        // replaced by theirs.
                                        mainPanel.SidePanels.AddRange(newSidePanels);
                                        List<string> invalidHost = new List<string>();
                                        // Regenerate again after adding the panels, before their
                                        // curves replace the main panel's curves.
                                        _docH.RegenerateDocument();
                                        mainPanel.ReplaceLayoutCurvesBySidePanels(newSidePanels, ref invalidHost);
                                        if (!CollectionUtils.IsNullOrEmptyIList(invalidHost))
                                        {
                                            // Curves the main panel could not place are detached
                                            // from it on every side.
                                            CleanLayoutCurvesFromMainPanelGuid(invalidHost, mainPanel.GUID);
                                        }
                                        // The edited main panel is written into every stored side
                                        // before shared lines are merged.
                                        ReplaceMainPanel(mainPanel.GUID, mainPanel);
                                        ConnectSameModelLinesToOneBetweenAllSides();
                                        // Every successful edit ends the same way: reconnect
                                        // shared lines, then save to the host element.
                                        HostInfoPersistance.SaveInfo(_docH.Doc, HostModel.HostElement.UniqueId, HostModel.Layer, CurvePersistanceSchema);
                                        return true;
                                    }
                                    return false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The stored side has no face in the current geometry, so its layout is
                        // removed and the result of that deletion is returned.
                        return DeleteLayoutFromSide(hostSide, true);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Detaches the old side panel, then deletes its inner and outer curves that no side panel
        /// owns any more. Region curves are kept. Finally it drops the panel from the main panel.
        /// </summary>
        private void CleanFromSidePanelLayoutCurves(SidePanel sidePanel, MainPanel mainPanel)
        {
            /// remove panel from hostsides
            mainPanel.CleanAllLayoutCurvesFromSidePanelGuid(sidePanel.GUID);
            // Detaching the old panel first removes its GUID from curve ownership, so the
            // SidePanelGuids.Count == 0 tests below pick out curves that no other panel uses.
            // Example: an edge shared with a neighbouring panel still lists the neighbour and is
            // kept.
            CleanAllLayoutCurvesFromSidePanelGuid(sidePanel.GUID);

            /// remove any inside unused layout curves
            if (!CollectionUtils.IsNullOrEmptyIList(sidePanel.AllInnerLoopCurves))
            {
                List<string> deletedUids = new List<string>();
                foreach (LayoutCurve lc in sidePanel.AllInnerLoopCurves)
                {
                    if (!deletedUids.Any(u => u == lc.UID))
                    {
                        if (lc.IsValid() && lc.SidePanelGuids.Count == 0)
                        {
                            try
                            {
                                // Inner loop curves lose only their model element here, while the
                                // contour curves below go through DeleteLayoutCurve, which also
                                // strips the UID from every panel. A delete that throws is skipped
                                // and its UID is not recorded.
                                DocumentUtils.DeleteElement(lc.ModelCurve);
                                mainPanel.LayoutProfile.RemoveLayoutCurveByUid(lc.UID);
                                deletedUids.Add(lc.UID);
                            }
                            catch
                            {

                            }
                        }
                    }
                }
                if (!CollectionUtils.IsNullOrEmptyIList(deletedUids))
                {
                    // The recorded UIDs are removed from every stored side and from the main panel
                    // in one pass after the loop.
                    HostInfoPersistance.HostSides.ForEach(hs => hs.RemoveCurvesInAllByUIDs(deletedUids));
                    mainPanel.RemoveCurvesInAllByUIDs(deletedUids);
                }
            }

            /// remove any outside unused layout curves
            if (!CollectionUtils.IsNullOrEmptyIList(sidePanel.AllContourLayoutCurves))
            {
                List<string> deletedUids = new List<string>();
                foreach (LayoutCurve lc in sidePanel.AllContourLayoutCurves)
                {
                    if (!deletedUids.Any(u => u == lc.UID))
                    {
                        // Region curves are kept even when no side panel owns them any more.
                        if (lc.IsValid() && lc.SidePanelGuids.Count == 0 && lc.CurveType != LayoutCurveType.Region)
                        {
                            try
                            {
                                DeleteLayoutCurve(lc);
                                mainPanel.LayoutProfile.RemoveLayoutCurveByUid(lc.UID);
                                deletedUids.Add(lc.UID);
                            }
                            catch
                            {

                            }
                        }
                    }
                }
                if (!CollectionUtils.IsNullOrEmptyIList(deletedUids))
                {
                    HostInfoPersistance.HostSides.ForEach(hs => hs.RemoveCurvesInAllByUIDs(deletedUids));
                    mainPanel.RemoveCurvesInAllByUIDs(deletedUids);
                }
            }

            // The panel is dropped from its main panel last, after its curves have been handled.
            mainPanel.SidePanels.RemoveAll(x => x.GUID == sidePanel.GUID);
        }
        /// <summary>
        /// Rebuilds the whole layout of one stored side with new settings: delete everything on the
        /// side, then split its face again. Returns true after a successful rebuild and save.
        /// </summary>
        public bool ModifySplit(HostSide hostSide, HostLayoutSplitSettings splitSettings, LayoutSplitOptions splitOptions = null)
        {
            // A null side or null settings returns false.
            if (hostSide != null && splitSettings != null)
            {
                HostFaceM hostFaceM = HostModel.HostAllFaces.Find(x => x.Guid == hostSide.Guid);
                if (hostFaceM != null)
                {
                    // These are static flags, so they affect every layout curve created after this
                    // point.
                    LayoutCurve.UseFamilyForLayoutCurves = splitSettings.MainSplit.UseFamilyForLayoutCurves;
                    LayoutCurve.UseFamilyForPanelLayoutCurves = splitSettings.MainSplit.UseFamilyForLayoutCurves;

                    // Read before deletion, because DeleteLayoutFromSide clears the created
                    // element ids.
                    bool panelCreated = hostSide.ContainsAnyCreatedPanel(_docH.Doc);
                    // DeleteLayoutFromSide also deletes built elements and may drop the side from
                    // persistence. The face is split again only if it reports success.
                    bool result = DeleteLayoutFromSide(hostSide, true);
                    if (result)
                    {
                        // The document is regenerated between the deletion and the new split.
                        _docH.RegenerateDocument();

                        SplitType splitType = SplitType.Panels;
                        // Ridge, opening or previous region splits force a region split. Anything
                        // else is split as panels.
                        if (splitSettings.MainSplit.SplitByBottomRidges || splitSettings.MainSplit.SplitByTopRidges || splitSettings.MainSplit.SplitByElementsConfig.SplitByOpenings || hostSide.SplitBy == SplitType.Regions)
                        {
                            splitType = SplitType.Regions;
                        }
                        // panelCreated, read before the deletion, is passed on so the new split
                        // receives whether built panels existed.
                        HostFaceSplitUtils.SplitByFaceProfile(this, hostFaceM, splitSettings, splitType, panelCreated, splitOptions);

                        ConnectSameModelLinesToOneBetweenAllSides();
                        HostInfoPersistance.SaveInfo(_docH.Doc, HostModel.HostElement.UniqueId, HostModel.Layer, CurvePersistanceSchema);
                        return true;
                    }
                }
                else
                {
                    // No face for this side: its layout is deleted and the result of that deletion
                    // is returned.
                    return DeleteLayoutFromSide(hostSide, true);
                }
            }
            return false;
        }
        /// <summary>
        /// Re-splits one main panel after the user edits its panel settings in a dialog. A new main
        /// panel is built and split from the old profile, and it then takes the old panel's GUID.
        /// </summary>
        public bool ModifySplitForMainPanel(PanelWindowVisibility panelWindowVisibility, MainPanel mainPanel, BelveTra.Common.ValueProviders.Interfaces.IProvider<PanelLayoutSplitSettings> panelSplitSettingsProvider, LayoutSplitOptions splitOptions = null)
        {
            // Any exception in the steps below, the settings dialog included, leads to false.
            try
            {
                HostSide hostSide = HostInfoPersistance.HostSides.Find(x => x.Guid == mainPanel.HostSideGUID);
                if (hostSide != null)
                {
                    HostFaceM fM = HostModel.HostAllFaces.Find(x => x.Guid == hostSide.Guid);
                    if (fM != null)
                    {
                        // splitSettings is the main panel's own settings object, so the changes
                        // below alter the old panel's AppliedSettings directly, before the dialog
                        // opens.
                        HostLayoutSplitSettings splitSettings = mainPanel.AppliedSettings;

                        if (splitSettings != null && splitSettings.PanelSplit != null)
                        {
                            /// if last main panel was not splitted - set setting application as default
                            /// if last main panel was splitted by segments is the same as we going to reapply splits

                            splitSettings.PanelSplit.IsVisibleCalculatedSpacing = true;
                            // FromSelected cannot be reapplied without a selection, so it is
                            // replaced with Start.
                            if (splitSettings.PanelSplit.StudSpacingType == SpacingType.FromSelected)
                            {
                                splitSettings.PanelSplit.StudSpacingType = SpacingType.Start;
                            }
                        }
                        else
                        {
                            // When PanelSplit is missing, it is filled from the provider.
                            splitSettings.PanelSplit = panelSplitSettingsProvider.Provide();
                        }
                        /// the settings dialog is always shown to collect new data - so user will be always aware what he is doing
                        /// - so only low visibility should be applied to hide detach with panels
                        PanelSplitSettingWindow psw = new PanelSplitSettingWindow(_docH, splitSettings.PanelSplit, panelWindowVisibility, true);
                        psw.Title = Localization.GetString("cModifyRoofSidePanelsLayout", "Modify Panel Layout");
                        // Only an accepted dialog continues. Cancelling returns false with nothing
                        // changed apart from the settings edits above.
                        if (psw.ShowDialog() == true)
                        {
                            // The dialog's result replaces PanelSplit, and the static curve flags
                            // are set from MainSplit before any curve is created.
                            splitSettings.PanelSplit = psw.SplitS;
                            LayoutCurve.UseFamilyForLayoutCurves = splitSettings.MainSplit.UseFamilyForLayoutCurves;
                            LayoutCurve.UseFamilyForPanelLayoutCurves = splitSettings.MainSplit.UseFamilyForLayoutCurves;
                            // The profile comes from the old panel's layout curves, with the third
                            // argument true, where the side panel splits pass false.
                            ProfileByVectors panelProfile = HostFaceSplitUtils.CreatePanelProfile(fM, mainPanel.LayoutProfileCurves, true, null);
                            if (panelProfile != null)
                            {
                                // The new layout is built first. The old panel's curves and
                                // elements are deleted only after the split has run.
                                MainPanel mainPanelNew = MainPanel.CreateFromProfile(_docH.Doc, fM.FaceI, mainPanel.HostGUID, mainPanel.HostSideGUID, panelProfile, true);

                                if (mainPanelNew != null)
                                {

                                    /// assign new settings
                                    mainPanelNew.AppliedSettings = splitSettings.Dupblicate();
                                    // Side panels are split off the new main panel before the old
                                    // one is cleared.
                                    HostFaceSplitUtils.SplitMainPanelToSidePanels(this, fM, mainPanelNew, splitSettings.PanelSplit, splitOptions);


                                    bool panelsCreated = false;
                                    // panelsCreated reports whether built elements existed and
                                    // becomes RecreatePanels on the new panel.
                                    DeleteAllForMainPanel(mainPanel, ref panelsCreated);
                                    mainPanel.LayoutProfile = new LayoutProfile();
                                    mainPanel.SidePanels.Clear();

                                    // The new panel takes over the old GUID and the curve
                                    // ownership, so references from other sides stay valid.
                                    mainPanelNew.LayoutProfile.ReplaceAllLayoutCurvesMainPanelGuid(mainPanelNew.GUID, mainPanel.GUID);
                                    mainPanelNew.SidePanels.ForEach(sp => sp.LayoutProfile.ReplaceAllLayoutCurvesMainPanelGuid(mainPanelNew.GUID, mainPanel.GUID));
                                    mainPanelNew.SidePanels.ForEach(sp => sp.MainPanelGUID = mainPanel.GUID);
                                    mainPanelNew.RecreatePanels = panelsCreated;
                                    mainPanelNew.GUID = mainPanel.GUID;
                                    ReplaceMainPanel(mainPanel.GUID, mainPanelNew);

                                }
                                // Returns true once a profile exists. This method makes no
                                // reconnect or SaveInfo call.
                                return true;
                            }
                        }
                    }
                    else
                    {
                        return DeleteLayoutFromSide(hostSide, true);
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Detaches the panel's curves everywhere, deletes its built elements, then deletes the
        /// panel's model lines that no side panel still owns. panelsDeleted is set to true only
        /// when built elements existed.
        /// </summary>
        private void DeleteAllForMainPanel(MainPanel mainPanel, ref bool panelsDeleted)
        {
            // Ownership is cleared first so the SidePanelGuids.Count == 0 test below sees this
            // panel's curves as unused. Curves still owned by a side panel elsewhere survive.
            CleanAllForMainPanel(mainPanel);

            if (mainPanel.ContainsAnyCreatedPanel(_docH.Doc))
            {
                panelsDeleted = true;
                foreach (SidePanel sp in mainPanel.SidePanels)
                {

                    // The element id is cleared only when the delete reports removed elements.
                    var result = DocumentUtils.DeleteElement(_docH.Doc, sp.CreatedElementGUID);
                    if (result != null && result.Count > 0)
                    {
                        sp.CreatedElementGUID = "";
                    }

                }
            }

            List<string> deletedUids = new List<string>();
            // Each UID is handled once, even when several panels list the same curve. A delete
            // that throws is skipped and its UID is not recorded.
            foreach (LayoutCurve lc in mainPanel.AllPanelCurves)
            {
                if (!deletedUids.Any(u => u == lc.UID))
                {
                    if (lc.IsValid() && lc.SidePanelGuids.Count == 0)
                    {
                        try
                        {
                            DocumentUtils.DeleteElement(lc.ModelCurve);
                            mainPanel.LayoutProfile.RemoveLayoutCurveByUid(lc.UID);
                            deletedUids.Add(lc.UID);
                        }
                        catch
                        {

                        }
                    }
                }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(deletedUids))
            {
                // The recorded UIDs are removed from every stored side; the main panel's own
                // profile was already trimmed in the loop.
                HostInfoPersistance.HostSides.ForEach(hs => hs.RemoveCurvesInAllByUIDs(deletedUids));
            }

        }

        /// <summary>
        /// Removes this main panel's GUID and each of its side panels' GUIDs from curve ownership,
        /// first on every stored side and then on the panel object and its side panels.
        /// </summary>
        private void CleanAllForMainPanel(MainPanel mainPanel)
        {
            CleanAllLayoutCurvesFromMainPanelGuid(mainPanel.GUID);
            mainPanel.SidePanels.ForEach(sp => CleanAllLayoutCurvesFromSidePanelGuid(sp.GUID));

            mainPanel.CleanAllLayoutCurvesFromMainPanelGuid(mainPanel.GUID);
            mainPanel.SidePanels.ForEach(sp => mainPanel.CleanAllLayoutCurvesFromSidePanelGuid(sp.GUID));
            mainPanel.SidePanels.ForEach(sp => sp.CleanAllLayoutCurvesFromSidePanelGuid(sp.GUID));

            mainPanel.SidePanels.ForEach(sp => sp.CleanAllLayoutCurvesFromMainPanelGuid(mainPanel.GUID));

        }

        /// <summary>
        /// Split by align
        /// </summary>
        /// <param name="splitLayoutCurve"></param>
        /// <param name="allignToElement"></param>
        /// <param name="allignToElement2"></param>
        public bool AlignSplits(
            LayoutCurve splitLayoutCurve, Element allignToElement, Element allignToElement2, LayoutSplitOptions splitOptions)
        {
            try
            {
                // The side and the main panel are taken from the first Guid in the curve's
                // HostSideGuids and MainPanelGuids.
                HostSide hostSide = HostInfoPersistance.HostSides.Find(x => x.Guid == splitLayoutCurve.HostSideGuids.FirstOrDefault());
                if (hostSide != null)
                {
                    HostFaceM hostFaceM = HostModel.HostAllFaces.Find(x => x.Guid == hostSide.Guid);
                    if (hostFaceM != null)
                    {


                        MainPanel mainPanel = hostSide.MainPanels.Find(x => x.GUID == splitLayoutCurve.MainPanelGuids.FirstOrDefault());
                        if (mainPanel != null)
                        {

                            ProfileByVectors panelProfile = HostFaceSplitUtils.CreatePanelProfile(hostFaceM, mainPanel.LayoutProfileCurves, true, null);
                            if (panelProfile != null)
                            {
                                // A fresh main panel is built from the old profile, and the
                                // aligned split is computed on it before the old panel is touched.
                                MainPanel mainPanelNew = MainPanel.CreateFromProfile(_docH.Doc, hostFaceM.FaceI, mainPanel.HostGUID, mainPanel.HostSideGUID, panelProfile, true);
                                if (mainPanelNew != null)
                                {
                                    LayoutCurve.UseFamilyForLayoutCurves = mainPanel.AppliedSettings.MainSplit.UseFamilyForLayoutCurves;
                                    LayoutCurve.UseFamilyForPanelLayoutCurves = mainPanel.AppliedSettings.MainSplit.UseFamilyForLayoutCurves;
                                    // The settings are duplicated so the old panel's
                                    // AppliedSettings stay as they were.
                                    HostLayoutSplitSettings hostLayoutSplitSettings = mainPanel.AppliedSettings.Dupblicate();

                                    double skewedAngle = panelProfile.BottomToTopLine.SlopeAngle();
                                    // Horizontal plane through the origin, used to project the
                                    // sloped bottom-to-top line and vector into plan.
                                    Plane pln = BelveTra.Geometry.PlaneUtils.NewPlane(XYZ.BasisZ, XYZ.Zero);
                                    // Vertical splits are measured on the plan projection of the
                                    // sloped profile line.
                                    Curve curve = hostLayoutSplitSettings.PanelSplit.SplitOrientation == SplitDirection.Horizontal ? panelProfile.LeftToRightLine : ProjectionUtils.CurveProjectionOnPlane(panelProfile.BottomToTopLine, pln);
                                    XYZ vctr = hostLayoutSplitSettings.PanelSplit.SplitOrientation == SplitDirection.Horizontal ? hostFaceM.FaceVectors.LeftToRight : hostFaceM.FaceVectors.BottomToTop.GetVectorOnPlane(pln);
                                    Curve alignToCurve = LocationUtils.GetLocationCurveCurve(allignToElement);
                                    Curve alignToCurve2 = LocationUtils.GetLocationCurveCurve(allignToElement2);
                                    // The two curves are sorted only when both elements have
                                    // location curves.
                                    if (alignToCurve != null && alignToCurve2 != null)
                                    {
                                        // The two alignment curves are ordered along the split
                                        // direction, so the first is the one nearer the start.
                                        CurveByDirectionComparer normalX = new CurveByDirectionComparer(vctr, false);
                                        List<Curve> sortedCrvs = new List<Curve> { alignToCurve, alignToCurve2 };
                                        sortedCrvs.Sort(normalX);

                                        alignToCurve = sortedCrvs[0];
                                        alignToCurve2 = sortedCrvs[1];
                                    }
                                    double curveLength = curve.Length;

                                    // Only the start point of each alignment curve is projected
                                    // onto the profile line.
                                    XYZ p1 = curve.GetPointProjectedPerpendicular(alignToCurve.GetEndPoint(0));
                                    bool dgDefinedOrFilledL;
                                    double dgL;
                                    double globalAdditionGapLength;
                                    // GetDLRs gives the leading gap dgL and the trailing gap for
                                    // the first alignment point on a profile line of length
                                    // curveLength, using the stud spacing from the settings.
                                    LayoutSplitUtils.GetDLRs(curve, vctr, curveLength, hostLayoutSplitSettings.PanelSplit.StudSpacing, p1, out dgDefinedOrFilledL, out dgL, out globalAdditionGapLength, splitOptions.AllowDglrBiggerThenStudSpacing);

                                    XYZ pnt2 = null;
                                    if (alignToCurve2 != null)
                                    {
                                        pnt2 = curve.GetPointProjectedPerpendicular(alignToCurve2.GetEndPoint(0));
                                        // The second call overwrites globalAdditionGapLength, so
                                        // with two elements the trailing gap comes from the second
                                        // one. Its dgR output is not used.
                                        LayoutSplitUtils.GetDLRs(curve, vctr, curveLength, hostLayoutSplitSettings.PanelSplit.StudSpacing, pnt2, out bool dgrDefinedOrFilledL, out double dgR, out globalAdditionGapLength, splitOptions.AllowDglrBiggerThenStudSpacing);
                                    }

                                    // Start uses the left gap and End uses the trailing gap. Both
                                    // and FreeBoth take the larger, for example 0.4 and 0.7 give
                                    // 0.7.
                                    if (hostLayoutSplitSettings.PanelSplit.StudSpacingType == SpacingType.Start)
                                    {
                                        hostLayoutSplitSettings.PanelSplit.Spacing = dgL;
                                    }
                                    else if (hostLayoutSplitSettings.PanelSplit.StudSpacingType == SpacingType.End)
                                    {
                                        hostLayoutSplitSettings.PanelSplit.Spacing = globalAdditionGapLength;
                                    }
                                    else if (hostLayoutSplitSettings.PanelSplit.StudSpacingType == SpacingType.Both || hostLayoutSplitSettings.PanelSplit.StudSpacingType == SpacingType.FreeBoth)
                                    {
                                        hostLayoutSplitSettings.PanelSplit.Spacing = new List<double> { dgL, globalAdditionGapLength }.Max();
                                    }
                                    else if (alignToCurve2 == null)
                                    {
                                        // Reached for other spacing types with one element: the
                                        // nearer profile end decides. Example: p1 2.0 from the
                                        // start and 5.0 from the end gives Start with dgL.
                                        if (p1.DistanceTo(curve.GetEndPoint(0)) < p1.DistanceTo(curve.GetEndPoint(1)))
                                        {
                                            hostLayoutSplitSettings.PanelSplit.StudSpacingType = SpacingType.Start;
                                            hostLayoutSplitSettings.PanelSplit.Spacing = dgL;
                                        }
                                        else
                                        {
                                            hostLayoutSplitSettings.PanelSplit.StudSpacingType = SpacingType.End;
                                            hostLayoutSplitSettings.PanelSplit.Spacing = globalAdditionGapLength;
                                        }
                                    }
                                    else
                                    {
                                        // Two elements and another spacing type: Both is chosen
                                        // with the larger of the two gaps.
                                        hostLayoutSplitSettings.PanelSplit.StudSpacingType = SpacingType.Both;
                                        hostLayoutSplitSettings.PanelSplit.Spacing = new List<double> { dgL, globalAdditionGapLength }.Max();
                                    }


                                    mainPanelNew.AppliedSettings = hostLayoutSplitSettings;

                                    // Both gaps are passed to the split, whichever spacing type
                                    // was chosen above.
                                    HostFaceSplitUtils.SplitMainPanelToSidePanels(this, hostFaceM, mainPanelNew, hostLayoutSplitSettings.PanelSplit, splitOptions, dgL, globalAdditionGapLength);

                                    // No side panels from the split leaves the old panel untouched
                                    // and returns false.
                                    if (!CollectionUtils.IsNullOrEmptyIList(mainPanelNew.SidePanels))
                                    {
                                        _docH.RegenerateDocument();

                                        // Set after splitting, so later edits keep both alignment
                                        // gaps.
                                        if (alignToCurve2 != null)
                                        {
                                            hostLayoutSplitSettings.PanelSplit.StudSpacingType = SpacingType.FreeBoth;
                                        }

                                        // Same swap as in ModifySplitForMainPanel: delete the old
                                        // panel's content, give its GUID to the new panel, then
                                        // replace it in every stored side, but here followed by a
                                        // reconnect and a save.
                                        bool panelsCreated = false;
                                        DeleteAllForMainPanel(mainPanel, ref panelsCreated);
                                        mainPanel.LayoutProfile = new LayoutProfile();
                                        mainPanel.SidePanels.Clear();

                                        mainPanelNew.LayoutProfile.ReplaceAllLayoutCurvesMainPanelGuid(mainPanelNew.GUID, mainPanel.GUID);
                                        mainPanelNew.SidePanels.ForEach(sp => sp.LayoutProfile.ReplaceAllLayoutCurvesMainPanelGuid(mainPanelNew.GUID, mainPanel.GUID));
                                        mainPanelNew.SidePanels.ForEach(sp => sp.MainPanelGUID = mainPanel.GUID);
                                        mainPanelNew.GUID = mainPanel.GUID;
                                        mainPanelNew.RecreatePanels = panelsCreated;
                                        ReplaceMainPanel(mainPanel.GUID, mainPanelNew);

                                        ConnectSameModelLinesToOneBetweenAllSides();
                                        HostInfoPersistance.SaveInfo(_docH.Doc, HostModel.HostElement.UniqueId, HostModel.Layer, CurvePersistanceSchema);
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        return DeleteLayoutFromSide(hostSide, true);
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Splits a side panel at a point found from a chosen layout curve, moved by offset along
        /// the profile.
        /// </summary>
        public bool SplitPanelByFirstToSecondWithOffset(LayoutCurve splitLayoutCurve, LayoutCurve splitLayoutCurve1, double offset,
            HostLayoutSplitSettings splitSettings, SidePanel sidePanel, LayoutSplitOptions splitOptions = null)
        {
            try
            {
                // splitLayoutCurve1 is only checked for validity; the split position comes from
                // splitLayoutCurve alone.
                if (splitLayoutCurve.IsValid() && splitLayoutCurve1.IsValid() && sidePanel != null)
                {
                    HostSide hostSide = HostInfoPersistance.HostSides.Find(x => x.Guid == sidePanel.HostSideGUID);
                    if (hostSide != null)
                    {
                        HostFaceM hostFaceM = HostModel.HostAllFaces.Find(x => x.Guid == sidePanel.HostSideGUID);
                        if (hostFaceM != null)
                        {
                            MainPanel mainPanel = hostSide.MainPanels.Find(x => x.GUID == sidePanel.MainPanelGUID);
                            if (mainPanel != null)
                            {
                                // The main panel's profile is rebuilt and cached before the side
                                // panel's profile. The profile line used next is LeftToRight for a
                                // horizontal split and BottomToTop otherwise.
                                mainPanel.PanelProfileCurvesModel = HostFaceSplitUtils.CreatePanelProfile(hostFaceM, mainPanel.LayoutProfileCurves, false, null);
                                if (mainPanel.PanelProfileCurvesModel != null)
                                {
                                    ProfileByVectors panelProfile = HostFaceSplitUtils.CreatePanelProfile(hostFaceM, sidePanel.LayoutProfileCurves, false, null);
                                    if (panelProfile != null)
                                    {
                                        /// user should select layout where first and second layout curve intersects layout
                                        Line projectedToProfileLine = splitSettings.PanelSplit.SplitOrientation == SplitDirection.Horizontal ? panelProfile.LeftToRightLine : panelProfile.BottomToTopLine;
                                        // If the first curve does not meet the profile line, the
                                        // nearer of its two ends is projected instead. On a tie,
                                        // the start end is used.
                                        XYZ connectionPoint = splitLayoutCurve.ModelCurveCurve.GetConnectionPoint(projectedToProfileLine);
                                        if (connectionPoint == null)
                                        {
                                            Line visiblePanelProfile = LineUtils.MakeLineUnbound(projectedToProfileLine);
                                            XYZ c1 = visiblePanelProfile.GetPointProjectedPerpendicular(splitLayoutCurve.ModelCurveCurve.GetEndPoint(0));
                                            XYZ c2 = visiblePanelProfile.GetPointProjectedPerpendicular(splitLayoutCurve.ModelCurveCurve.GetEndPoint(1));
                                            double distC1 = c1.DistanceTo(splitLayoutCurve.ModelCurveCurve.GetEndPoint(0));
                                            double distC2 = c2.DistanceTo(splitLayoutCurve.ModelCurveCurve.GetEndPoint(1));
                                            if (distC1 < distC2 || DoubleUtilities.IsDoublesEqual(distC1, distC2))
                                            {
                                                connectionPoint = c1;
                                            }
                                            else
                                            {
                                                connectionPoint = c2;
                                            }
                                        }
                                        // Direction from the connection point along the profile,
                                        // which decides the side the offset goes toward.
                                        XYZ profileDirSelectedPoint = projectedToProfileLine.GetVectorFromPoint(connectionPoint);
                                        if (profileDirSelectedPoint != null)
                                        {

                                            // The split point starts where the extended profile
                                            // line crosses the extended first curve, which is read
                                            // as a Line.
                                            Line infinitePanelProfile = LineUtils.MakeLineUnbound(projectedToProfileLine);
                                            Line infiniteLayoutCurve1 = LineUtils.MakeLineUnbound(splitLayoutCurve.ModelCurveCurve as Line);
                                            XYZ intersection = infinitePanelProfile.GetLinesIntersectionPoint(infiniteLayoutCurve1);
                                            if (intersection != null)
                                            {

                                                if (splitSettings.PanelSplit.SplitOrientation == SplitDirection.Horizontal)
                                                {
                                                    double panelProfileSlope = projectedToProfileLine.SlopeAngle();
                                                    if (!DoubleUtilities.IsDoublesEqual(offset, 0))
                                                    {
                                                        // A horizontal offset is stretched along the sloped
                                                        // profile line. For example, 1.0 on a 30° slope
                                                        // becomes about 1.155.
                                                        offset = offset / Math.Cos(panelProfileSlope);
                                                    }
                                                }
                                                // Example: intersection (10,0,0), direction (1,0,0)
                                                // and offset 1.155 give a split point at
                                                // (11.155,0,0). A null intersection returns false.
                                                intersection = intersection + offset * profileDirSelectedPoint;
                                                List<SidePanel> newSidePanels = HostFaceSplitUtils.SplitPanelByPoint(hostFaceM, panelProfile, mainPanel, intersection, AdditionalInnerSplitCurves, splitSettings.PanelSplit.SplitOrientation);

                                                // At least two panels are needed; otherwise the
                                                // method returns false and nothing changes.
                                                if (!CollectionUtils.IsNullOrEmptyIList(newSidePanels) && newSidePanels.Count > 1)
                                                {
                                                    _docH.RegenerateDocument();

                                                    CleanFromSidePanelLayoutCurves(sidePanel, mainPanel);
                                                    if (sidePanel.ContainsAnyCreatedPanel(_docH.Doc))
                                                    {
                                                        mainPanel.RecreatePanels = true;
                                                        // Runs only when the chosen face matches no earlier
                                                        // frame. If both normals agree, the stored frame is
                                                        // taken whole. Otherwise both stored directions are
                                                        // projected onto the face plane, and they are kept
                                                        // only if neither collapses to zero and they are
                                                        // still at a right angle (π/2) around the face
                                                        // normal. A stored frame that tilts too far is
                                                        // ignored rather than used to build a skewed
                                                        // profile.
                                                        DocumentUtils.DeleteElement(_docH.Doc, sidePanel.CreatedElementGUID);
                                                    }
                                                    // Unlike SplitPanelToPanels, the main panel's
                                                    // AppliedSettings are not updated here.
                                                    mainPanel.SidePanels.AddRange(newSidePanels);
                                                    List<string> invalidHostGuids = new List<string>();
                                                    _docH.RegenerateDocument();
                                                    mainPanel.ReplaceLayoutCurvesBySidePanels(newSidePanels, ref invalidHostGuids);
                                                    if (!CollectionUtils.IsNullOrEmptyIList(invalidHostGuids))
                                                    {
                                                        CleanLayoutCurvesFromMainPanelGuid(invalidHostGuids, mainPanel.GUID);
                                                    }
                                                    ReplaceMainPanel(mainPanel.GUID, mainPanel);
                                                    ConnectSameModelLinesToOneBetweenAllSides();
                                                    HostInfoPersistance.SaveInfo(_docH.Doc, HostModel.HostElement.UniqueId, HostModel.Layer, CurvePersistanceSchema);
                                                    return true;
                                                }
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            // Shown when no direction can be found from the
                                            // connection point. The method then returns false.
                                            MessageBox.Show(Localization.GetString("messageDirectionCouldNotBeCalculated", "Direction of layout could not be calculated."), Localization.GetString("cSplitPanel", "Split Panel"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                                        }
                                    }

                                }
                            }
                        }
                        else
                        {
                            return DeleteLayoutFromSide(hostSide, true);
                        }
                    }

                }

            }
            catch
            {
            }
            return false;
        }


        /// <summary>
        /// Splits a side panel by spacings laid out from a chosen layout curve along the profile,
        /// with slope scaling for horizontal splits.
        /// </summary>
        public bool SplitPanelByFirstToSecond(LayoutCurve splitLayoutCurve, LayoutCurve splitLayoutCurve1,
            HostLayoutSplitSettings splitSettings, SidePanel sidePanel, LayoutSplitOptions splitOptions = null)
        {
            try
            {

                // Only splitLayoutCurve gives the start point; splitLayoutCurve1 is checked for
                // validity only.
                if (splitLayoutCurve.IsValid() && splitLayoutCurve1.IsValid() && sidePanel != null)
                {
                    HostSide hostSide = HostInfoPersistance.HostSides.Find(x => x.Guid == sidePanel.HostSideGUID);
                    if (hostSide != null)
                    {
                        HostFaceM hostFaceM = HostModel.HostAllFaces.Find(x => x.Guid == sidePanel.HostSideGUID);
                        if (hostFaceM != null)
                        {
                            MainPanel mainPanel = hostSide.MainPanels.Find(x => x.GUID == sidePanel.MainPanelGUID);
                            if (mainPanel != null)
                            {
                                ProfileByVectors panelProfile = HostFaceSplitUtils.CreatePanelProfile(hostFaceM, sidePanel.LayoutProfileCurves, false, null);
                                if (panelProfile != null)
                                {
                                    /// user should select layout where first and second layout curve intersects layout

                                    Line projectedToProfileLine = splitSettings.PanelSplit.SplitOrientation == SplitDirection.Horizontal ? panelProfile.LeftToRightLine : panelProfile.BottomToTopLine;
                                    // If the chosen curve does not meet the profile line, the end
                                    // nearer the line is projected onto it; on a tie the start end
                                    // is used.
                                    XYZ connectionPoint = splitLayoutCurve.ModelCurveCurve.GetConnectionPoint(projectedToProfileLine);
                                    if (connectionPoint == null)
                                    {
                                        Line visiblePanelProfile = LineUtils.MakeLineUnbound(projectedToProfileLine);
                                        XYZ c1 = visiblePanelProfile.GetPointProjectedPerpendicular(splitLayoutCurve.ModelCurveCurve.GetEndPoint(0));
                                        XYZ c2 = visiblePanelProfile.GetPointProjectedPerpendicular(splitLayoutCurve.ModelCurveCurve.GetEndPoint(1));
                                        double distC1 = c1.DistanceTo(splitLayoutCurve.ModelCurveCurve.GetEndPoint(0));
                                        double distC2 = c2.DistanceTo(splitLayoutCurve.ModelCurveCurve.GetEndPoint(1));
                                        if (distC1 < distC2 || DoubleUtilities.IsDoublesEqual(distC1, distC2))
                                        {
                                            connectionPoint = c1;
                                        }
                                        else
                                        {
                                            connectionPoint = c2;
                                        }
                                    }
                                    // Direction along the profile away from the connection point;
                                    // a null result shows the message below.
                                    XYZ profileDirSelectedPoint = projectedToProfileLine.GetVectorFromPoint(connectionPoint);
                                    if (profileDirSelectedPoint != null)
                                    {
                                        // The profile line is oriented to run in the chosen
                                        // direction, so the split points are laid out from the
                                        // connection side.
                                        Curve profileDirSelectedPointCurve = projectedToProfileLine.MakeCurveGoDirection(profileDirSelectedPoint);
                                        double panel_Profile_DGL1 = 0;
                                        double panel_Profile_DGR1 = 0;
                                        // StudSpacing is the left spacing and Spacing is the right
                                        // spacing.
                                        double panel_Profile_GLSpacing = splitSettings.PanelSplit.StudSpacing;
                                        double panel_Profile_GRSpacing = splitSettings.PanelSplit.Spacing;
                                        // Spacings are stretched onto the slope for the point
                                        // calculation. They are scaled back by cos below, so the
                                        // stored values stay horizontal.
                                        if (splitSettings.PanelSplit.SplitOrientation == SplitDirection.Horizontal)
                                        {
                                            double panelProfileSlope = projectedToProfileLine.SlopeAngle();
                                            if (!DoubleUtilities.IsDoublesEqual(panel_Profile_GLSpacing, 0))
                                            {
                                                panel_Profile_GLSpacing = panel_Profile_GLSpacing / Math.Cos(panelProfileSlope);
                                            }
                                            if (!DoubleUtilities.IsDoublesEqual(panel_Profile_GRSpacing, 0))
                                            {
                                                panel_Profile_GRSpacing = panel_Profile_GRSpacing / Math.Cos(panelProfileSlope);
                                            }
                                        }
                                        // Points come from the oriented line with Start spacing,
                                        // the chosen direction on the left and its negation on the
                                        // right. The four trailing values are passed as 0.0.
                                        List<LayoutSplitPoint> newPoints = LayoutSplitUtils.CalculateLayoutPointsForLeftAndRightSidesOfLayoutCurve(
                                             profileDirSelectedPointCurve, SpacingType.Start, ref panel_Profile_GLSpacing, ref panel_Profile_GRSpacing,
                                             profileDirSelectedPoint, profileDirSelectedPoint.Negate(), out panel_Profile_DGL1, out panel_Profile_DGR1,
                                             splitOptions, 0.0, 0.0, 0.0, 0.0);

                                        if (!CollectionUtils.IsNullOrEmptyIList(newPoints))
                                        {

                                            /// Problem: if additional split curve is not aligned with layout line - it can exceed layout length and may be calculated to be longer then panel profile

                                            newPoints = HostFaceSplitUtils.CalculateLayoutPointsIntersectionLines(hostFaceM, panelProfile, newPoints, splitSettings.PanelSplit.SplitOrientation);

                                            // An empty point list after fitting to the face and
                                            // profile returns false.
                                            if (!CollectionUtils.IsNullOrEmptyIList(newPoints))
                                            {

                                                if (splitSettings.PanelSplit.SplitOrientation == SplitDirection.Horizontal)
                                                {
                                                    double panelProfileSlope = projectedToProfileLine.SlopeAngle();
                                                    // Example: 1.0 stretched to about 1.155 on a 30°
                                                    // slope returns to 1.0 after multiplying by cos 30°
                                                    // ≈ 0.866.
                                                    panel_Profile_GLSpacing *= Math.Cos(panelProfileSlope);
                                                    panel_Profile_GRSpacing *= Math.Cos(panelProfileSlope);
                                                    panel_Profile_DGL1 *= Math.Cos(panelProfileSlope);
                                                    panel_Profile_DGR1 *= Math.Cos(panelProfileSlope);
                                                }

                                                // The profile is divided at the points into new side
                                                // panels of the main panel.
                                                List<SidePanel> newSidePanels = HostFaceSplitUtils.DivideProfileToSidePanels(hostFaceM, mainPanel, panelProfile, newPoints, AdditionalInnerSplitCurves, splitSettings.PanelSplit.SplitOrientation);
                                                if (!CollectionUtils.IsNullOrEmptyIList(newSidePanels) && newSidePanels.Count > 1)
                                                {
                                                    _docH.RegenerateDocument();
                                                    CleanFromSidePanelLayoutCurves(sidePanel, mainPanel);
                                                    /// if main panel contains one more panel we are splitting by segment exposed panel and main panel may have less lines then required anyway so old panel layout curves should be removed

                                                    if (sidePanel.ContainsAnyCreatedPanel(_docH.Doc))
                                                    {
                                                        // When the split panel was built, all built panels
                                                        // of the main panel are deleted and flagged for
                                                        // rebuild, not only this one.
                                                        mainPanel.SidePanels.ForEach(sp => DocumentUtils.DeleteElement(_docH.Doc, sp.CreatedElementGUID));
                                                        mainPanel.RecreatePanels = true;
                                                    }

                                                    /// if main panel is empty add first snd settings since they are not aplicable for added
                                                    if (mainPanel.SidePanels.Count == 0)
                                                    {
                                                        // Start when the chosen direction matches the
                                                        // profile's right vector, otherwise End.
                                                        if (panelProfile.PV.Right.IsAlmostEqualTo(profileDirSelectedPoint))
                                                        {
                                                            mainPanel.AppliedSettings.PanelSplit.StudSpacingType = SpacingType.Start;
                                                        }
                                                        else
                                                        {
                                                            mainPanel.AppliedSettings.PanelSplit.StudSpacingType = SpacingType.End;
                                                        }
                                                        // These scaled-back values are stored only when the
                                                        // main panel has no other side panels.
                                                        mainPanel.AppliedSettings.PanelSplit.DGL1 = panel_Profile_DGL1;
                                                        mainPanel.AppliedSettings.PanelSplit.DGR1 = panel_Profile_DGR1;
                                                        mainPanel.AppliedSettings.PanelSplit.StudSpacing = panel_Profile_GLSpacing;
                                                        mainPanel.AppliedSettings.PanelSplit.Spacing = panel_Profile_GRSpacing;
                                                    }
                                                    mainPanel.SidePanels.AddRange(newSidePanels);
                                                    List<string> invalidHostGuids = new List<string>();
                                                    _docH.RegenerateDocument();
                                                    mainPanel.ReplaceLayoutCurvesBySidePanels(newSidePanels, ref invalidHostGuids);
                                                    if (!CollectionUtils.IsNullOrEmptyIList(invalidHostGuids))
                                                    {
                                                        CleanLayoutCurvesFromMainPanelGuid(invalidHostGuids, mainPanel.GUID);
                                                    }
                                                    ReplaceMainPanel(mainPanel.GUID, mainPanel);
                                                    ConnectSameModelLinesToOneBetweenAllSides();
                                                    HostInfoPersistance.SaveInfo(_docH.Doc, HostModel.HostElement.UniqueId, HostModel.Layer, CurvePersistanceSchema);
                                                    return true;
                                                }
                                                return false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        MessageBox.Show(Localization.GetString("messageDirectionCouldNotBeCalculated", "Direction of layout could not be calculated."), Localization.GetString("cSplitPanel", "Split Panel"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    }
                                }

                            }
                        }
                        else
                        {
                            return DeleteLayoutFromSide(hostSide, true);
                        }
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Variant fixed to the LeftToRight line and a vertical split, with no slope scaling of the
        /// spacings.
        /// </summary>
        public bool SplitPanelByFirstToSecond111(LayoutCurve splitLayoutCurve, LayoutCurve splitLayoutCurve1, HostLayoutSplitSettings splitSettings, SidePanel sidePanel, LayoutSplitOptions splitOptions = null)
        {
            try
            {
                if (splitLayoutCurve.IsValid() && splitLayoutCurve1.IsValid() && sidePanel != null)
                {
                    HostSide hostSide = HostInfoPersistance.HostSides.Find(x => x.Guid == sidePanel.HostSideGUID);
                    if (hostSide != null)
                    {

                        HostFaceM hostFaceM = HostModel.HostAllFaces.Find(x => x.Guid == sidePanel.HostSideGUID);
                        if (hostFaceM != null)
                        {
                            MainPanel mainPanel = hostSide.MainPanels.Find(x => x.GUID == sidePanel.MainPanelGUID);
                            if (mainPanel != null)
                            {

                                ProfileByVectors panelProfile = HostFaceSplitUtils.CreatePanelProfile(hostFaceM, sidePanel.LayoutProfileCurves, false, null);
                                if (panelProfile != null)
                                {
                                    /// user should select layout where first and second layout curve intersects layout
                                    XYZ connectionPoint = splitLayoutCurve.ModelCurveCurve.GetConnectionPoint(panelProfile.LeftToRightLine);
                                    if (connectionPoint == null)
                                    {
                                        Line pp = LineUtils.MakeLineUnbound(panelProfile.LeftToRightLine);
                                        XYZ c1 = pp.GetPointProjectedPerpendicular(splitLayoutCurve.ModelCurveCurve.GetEndPoint(0));
                                        XYZ c2 = pp.GetPointProjectedPerpendicular(splitLayoutCurve.ModelCurveCurve.GetEndPoint(1));
                                        double distC1 = c1.DistanceTo(splitLayoutCurve.ModelCurveCurve.GetEndPoint(0));
                                        double distC2 = c2.DistanceTo(splitLayoutCurve.ModelCurveCurve.GetEndPoint(1));
                                        if (distC1 < distC2 || DoubleUtilities.IsDoublesEqual(distC1, distC2))
                                        {
                                            connectionPoint = c1;
                                        }
                                        else
                                        {
                                            connectionPoint = c2;
                                        }
                                    }
                                    XYZ right = panelProfile.LeftToRightLine.GetVectorFromPoint(connectionPoint);

                                    if (right != null)
                                    {
                                        Curve rigtht_Profile_GL_R_Curve = panelProfile.LeftToRightLine.MakeCurveGoDirection(right);
                                        double panel_Profile_DGL1 = 0;
                                        double panel_Profile_DGR1 = 0;
                                        double panel_Profile_GLSpacing = splitSettings.PanelSplit.StudSpacing;
                                        double panel_Profile_GRSpacing = splitSettings.PanelSplit.Spacing;
                                        // Spacings are taken from the settings as they are, and
                                        // the remaining arguments use their defaults.
                                        List<LayoutSplitPoint> newPoints = LayoutSplitUtils.CalculateLayoutPointsForLeftAndRightSidesOfLayoutCurve(
                                             rigtht_Profile_GL_R_Curve, SpacingType.Start, ref panel_Profile_GLSpacing, ref panel_Profile_GRSpacing,
                                             right, right.Negate(), out panel_Profile_DGL1, out panel_Profile_DGR1,
                                             splitOptions);

                                        if (!CollectionUtils.IsNullOrEmptyIList(newPoints))
                                        {

                                            /// Problem: if additional split curve is not aligned with layout line - it can exceed layout length and may be calculated to be longer then panel profile

                                            newPoints = HostFaceSplitUtils.CalculateLayoutPointsIntersectionLines(hostFaceM, panelProfile, newPoints, SplitDirection.Vertical);

                                            if (!CollectionUtils.IsNullOrEmptyIList(newPoints))
                                            {

                                                // Here built panels are deleted and the old panel's
                                                // curves cleaned before the new side panels are
                                                // made, the reverse of SplitPanelByFirstToSecond,
                                                // and no regeneration runs before the curves are
                                                // replaced.
                                                if (mainPanel.ContainsAnyCreatedPanel(_docH.Doc))
                                                {
                                                    mainPanel.SidePanels.ForEach(sp => DocumentUtils.DeleteElement(_docH.Doc, sp.CreatedElementGUID));
                                                    mainPanel.RecreatePanels = true;
                                                }

                                                CleanFromSidePanelLayoutCurves(sidePanel, mainPanel);

                                                List<SidePanel> newSidePanels = HostFaceSplitUtils.DivideProfileToSidePanels(hostFaceM, mainPanel, panelProfile, newPoints, AdditionalInnerSplitCurves, SplitDirection.Vertical);
                                                if (!CollectionUtils.IsNullOrEmptyIList(newSidePanels) && newSidePanels.Count > 1)
                                                {
                                                    _docH.RegenerateDocument();

                                                    /// if main panel is empty add first snd settings since they are not aplicable for added
                                                    if (mainPanel.SidePanels.Count == 0)
                                                    {
                                                        if (panelProfile.PV.Right.IsAlmostEqualTo(right))
                                                        {
                                                            mainPanel.AppliedSettings.PanelSplit.StudSpacingType = SpacingType.Start;
                                                        }
                                                        else
                                                        {
                                                            mainPanel.AppliedSettings.PanelSplit.StudSpacingType = SpacingType.End;
                                                        }
                                                        mainPanel.AppliedSettings.PanelSplit.DGL1 = panel_Profile_DGL1;
                                                        mainPanel.AppliedSettings.PanelSplit.DGR1 = panel_Profile_DGR1;
                                                        mainPanel.AppliedSettings.PanelSplit.StudSpacing = panel_Profile_GLSpacing;
                                                        mainPanel.AppliedSettings.PanelSplit.Spacing = panel_Profile_GRSpacing;
                                                    }
                                                    mainPanel.SidePanels.AddRange(newSidePanels);
                                                    List<string> invalidHostGuids = new List<string>();
                                                    mainPanel.ReplaceLayoutCurvesBySidePanels(newSidePanels, ref invalidHostGuids);
                                                    if (!CollectionUtils.IsNullOrEmptyIList(invalidHostGuids))
                                                    {
                                                        CleanLayoutCurvesFromMainPanelGuid(invalidHostGuids, mainPanel.GUID);
                                                    }
                                                    ReplaceMainPanel(mainPanel.GUID, mainPanel);
                                                    ConnectSameModelLinesToOneBetweenAllSides();
                                                    HostInfoPersistance.SaveInfo(_docH.Doc, HostModel.HostElement.UniqueId, HostModel.Layer, CurvePersistanceSchema);
                                                    return true;
                                                }
                                                return false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        MessageBox.Show(Localization.GetString("messageDirectionCouldNotBeCalculated", "Direction of layout could not be calculated."), Localization.GetString("cSplitPanel", "Split Panel"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    }
                                }

                            }
                        }
                        else
                        {
                            return DeleteLayoutFromSide(hostSide, true);
                        }
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Rebinds a stored side to a face whose Guid changed, by rewriting Guids in the side and
        /// in its panels and curves.
        /// </summary>
        public void MapSidesWithFaces()
        {
            // Sides and faces are compared by Guid, using only faces of the current layer.
            IList<HostSide> sidesDoNotMapWithFaces = GetHostSidesDoNotMapWithHostFaces();
            IList<HostFaceM> facesDoNotMapWithSides = GetHostFacesDoNotMapWithHostSides();

            // Remaps only when exactly one side and one face are unmatched, so the pairing cannot
            // be ambiguous.
            if (sidesDoNotMapWithFaces != null && sidesDoNotMapWithFaces.Count == 1 && facesDoNotMapWithSides != null && facesDoNotMapWithSides.Count == 1)
            {
                HostSide hs = sidesDoNotMapWithFaces[0];
                HostFaceM hf = facesDoNotMapWithSides[0];

                // Both the panels' HostSideGUID and every matching HostSideGuids entry on their
                // curves are rewritten. Example: side Guid A paired with face Guid B turns every A
                // into B.
                List<MainPanel> mainPanels = hs.MainPanels;
                List<SidePanel> sidePanels = hs.SidePanels;
                List<LayoutCurve> mainPanelLayoutCurves = hs.AllPanelCurves;
                foreach (MainPanel m in mainPanels)
                {
                    if (m.HostSideGUID == hs.Guid)
                    {
                        m.HostSideGUID = hf.Guid;
                    }
                    foreach (LayoutCurve lC in m.LayoutProfile.AllCurves)
                    {
                        for (int i = 0; i < lC.HostSideGuids.Count; i++)
                        {
                            if (lC.HostSideGuids[i] == hs.Guid)
                            {
                                lC.HostSideGuids[i] = hf.Guid;
                            }
                        }
                    }
                }
                foreach (SidePanel s in sidePanels)
                {
                    if (s.HostSideGUID == hs.Guid)
                    {
                        s.HostSideGUID = hf.Guid;
                    }
                    foreach (LayoutCurve lC in s.LayoutProfile.AllCurves)
                    {
                        for (int i = 0; i < lC.HostSideGuids.Count; i++)
                        {
                            if (lC.HostSideGuids[i] == hs.Guid)
                            {
                                lC.HostSideGuids[i] = hf.Guid;
                            }
                        }
                    }
                }
                // The side's Guid changes last, because the loops above compare against the old
                // value.
                hs.Guid = hf.Guid;
            }
        }

        /// <summary>
        /// Rebinds stored sides to faces whose Guids changed, by geometry when more than one pair
        /// is unmatched.
        /// </summary>
        public void TryToMapSidesWithFaces()
        {
            IList<HostSide> sidesDoNotMapWithFaces = GetHostSidesDoNotMapWithHostFaces();
            IList<HostFaceM> facesDoNotMapWithSides = GetHostFacesDoNotMapWithHostSides();

            if (!CollectionUtils.IsNullOrEmpty(sidesDoNotMapWithFaces) && !CollectionUtils.IsNullOrEmpty(facesDoNotMapWithSides))
            {
                // A single unmatched pair is remapped directly. With more, each side looks for a
                // face by geometry.
                if (sidesDoNotMapWithFaces.Count == 1 && facesDoNotMapWithSides.Count == 1)
                {
                    MapSidesWithFaces();
                }
                else
                {
                    // Copies, so matched faces can be removed from hf without changing the lists
                    // returned above.
                    List<HostSide> hs = sidesDoNotMapWithFaces.ToList();
                    List<HostFaceM> hf = facesDoNotMapWithSides.ToList();
                    foreach (HostSide h in hs)
                    {
                        // A side that fails to match is skipped, and the rest are still tried.
                        try
                        {
                            List<Curve> allMainPanelsCurves = new List<Curve>();
                            foreach (var mp in h.MainPanels)
                            {
                                if (mp.LayoutProfile != null && !CollectionUtils.IsNullOrEmptyIList(mp.LayoutProfileCurves))
                                {
                                    // Null curves are dropped before matching.
                                    allMainPanelsCurves.AddRange(mp.LayoutProfileCurves.FindAll(c => c != null));
                                }
                            }
                            // A face matches a side when every outer contour curve of the face
                            // lies on that side's main panel curves. A matched face is removed so
                            // no other side can claim it.
                            HostFaceM hFaceM = hf.Find(f => f.HostFaceProfileByVectors.ContourLoopWithoutInnerCurves.All(c => c.IsOnCurves(allMainPanelsCurves)));
                            if (hFaceM != null)
                            {
                                hf.Remove(hFaceM);
                                // The stored frame is applied to the matched face before the Guids
                                // change. MapSidesWithFaces has no such step.
                                ReasignFaceVectors(hFaceM, FrameVectorBase.CreateFrom(h.HostSideVectors));

                                List<MainPanel> mainPanels = h.MainPanels;
                                List<SidePanel> sidePanels = h.SidePanels;
                                List<LayoutCurve> mainPanelLayoutCurves = h.AllPanelCurves;
                                foreach (MainPanel m in mainPanels)
                                {
                                    if (m.HostSideGUID == h.Guid)
                                    {
                                        m.HostSideGUID = hFaceM.Guid;
                                    }
                                    foreach (LayoutCurve lC in m.LayoutProfile.AllCurves)
                                    {
                                        for (int i = 0; i < lC.HostSideGuids.Count; i++)
                                        {
                                            if (lC.HostSideGuids[i] == h.Guid)
                                            {
                                                lC.HostSideGuids[i] = hFaceM.Guid;
                                            }
                                        }
                                    }
                                }
                                foreach (SidePanel s in sidePanels)
                                {
                                    if (s.HostSideGUID == h.Guid)
                                    {
                                        s.HostSideGUID = hFaceM.Guid;
                                    }
                                    foreach (LayoutCurve lC in s.LayoutProfile.AllCurves)
                                    {
                                        for (int i = 0; i < lC.HostSideGuids.Count; i++)
                                        {
                                            if (lC.HostSideGuids[i] == h.Guid)
                                            {
                                                lC.HostSideGuids[i] = hFaceM.Guid;
                                            }
                                        }
                                    }
                                }
                                // The side's Guid changes last, after the panels and curves that
                                // compare against the old Guid.
                                h.Guid = hFaceM.Guid;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        public int GetSidesDoNotMapWithFacesCount()
        {
            return GetHostSidesDoNotMapWithHostFaces().Count;
        }

        /// <summary>
        /// Faces of the current layer with no stored side of the same Guid.
        /// </summary>
        private IList<HostFaceM> GetHostFacesDoNotMapWithHostSides()
        {
            IList<HostFaceM> hostFaces = HostModel.GetFacesByLayer();
            return hostFaces.Where(f => HostInfoPersistance.HostSides.Any(s => f.Guid == s.Guid) == false).ToList();
        }
        private IList<HostSide> GetHostSidesDoNotMapWithHostFaces()
        {
            IList<HostFaceM> hostFaces = HostModel.GetFacesByLayer();
            // Stored sides are not filtered by layer, so a side from another layer also counts as
            // unmatched here.
            return HostInfoPersistance.HostSides.Where(s => hostFaces.Any(f => f.Guid == s.Guid) == false).ToList();
        }

        /// <summary>
        /// Deletes built panel elements but keeps the layout. Returns true only when at least one
        /// element was removed.
        /// </summary>
        public bool DeleteCreatedPanels()
        {
            bool result = false;
            if (!CollectionUtils.IsNullOrEmptyIList(HostInfoPersistance.HostSides))
            {
                result = false;
                // Collects side panels that have a built element id.
                List<SidePanel> hSides = new List<SidePanel>();
                // With a selected face, only that side's built panels are deleted. Otherwise built
                // panels on every side are deleted.
                if (HostModel.SelectedFace != null)
                {
                    HostSide hostSide = HostInfoPersistance.HostSides.Find(x => x.Guid == HostModel.SelectedFace.Guid);
                    if (hostSide != null && !CollectionUtils.IsNullOrEmptyIList(hostSide.SidePanels))
                    {
                        hSides = hostSide.SidePanels.FindAll(x => !string.IsNullOrWhiteSpace(x.CreatedElementGUID));
                    }
                }
                else
                {
                    foreach (HostSide hostSide in HostInfoPersistance.HostSides)
                    {
                        if (hostSide != null && !CollectionUtils.IsNullOrEmptyIList(hostSide.SidePanels))
                        {
                            hSides.AddRange(hostSide.SidePanels.FindAll(x => !string.IsNullOrWhiteSpace(x.CreatedElementGUID)));
                        }
                    }
                }
                if (!CollectionUtils.IsNullOrEmptyIList(hSides))
                {
                    foreach (SidePanel sp in hSides)
                    {
                        // An id is cleared only when the delete reports removed elements, and
                        // result turns true only then.
                        var deletedIds = DocumentUtils.DeleteElement(_docH.Doc, sp.CreatedElementGUID);
                        if (deletedIds != null && deletedIds.Count > 0)
                        {
                            sp.CreatedElementGUID = "";
                            result = true;
                        }
                    }
                }
                // Saved only when at least one element was actually deleted.
                if (result)
                {
                    HostInfoPersistance.SaveInfo(_docH.Doc, HostModel.HostElement.UniqueId, HostModel.Layer, CurvePersistanceSchema);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Removes one side's model lines and, with deletePanels, its built panels. The stored side
        /// itself goes only when no built element is left. Returns true unless an exception occurs.
        /// </summary>
        public bool DeleteLayoutFromSide(HostSide hostSide, bool deletePanels = false)
        {
            try
            {
                // With deletePanels, each side panel's built element is deleted and its id cleared
                // when removal is reported.
                if (deletePanels && hostSide.ContainsAnyCreatedPanel(_docH.Doc))
                {
                    foreach (SidePanel sp in hostSide.SidePanels)
                    {

                        var result = DocumentUtils.DeleteElement(_docH.Doc, sp.CreatedElementGUID);
                        if (result != null && result.Count > 0)
                        {
                            sp.CreatedElementGUID = "";
                        }

                    }
                }
                /// check if any panels still exist
                if (hostSide.SidePanels.All(y => ElementUtils.CollectorUtils.GetElement(_docH.Doc, y.CreatedElementGUID) == null))
                {
                    /// if not - delete host side from persistance
                    HostInfoPersistance.HostSides.RemoveAll(x => x.Guid == hostSide.Guid);
                    // Besides dropping the side, every remaining side loses this Guid from curve
                    // ownership. This runs only when none of the side's panels has an element in
                    // the document; a side with no panels passes that check.
                    HostInfoPersistance.HostSides.ForEach(x => x.CleanAllLayoutCurvesFromHostSideGuid(hostSide.Guid));
                }

                List<string> deletedUids = new List<string>();
                // The side object is still held here, so its curves are visited even after it left
                // HostSides. Example: a curve with HostSideGuids [A] is deleted; one with [A, B]
                // is kept for B.
                foreach (LayoutCurve lc in hostSide.AllPanelCurves)
                {
                    if (!deletedUids.Any(u => u == lc.UID))
                    {
                        // A line is deleted only if no other side shares it.
                        if (lc.IsValid() && (lc.HostSideGuids.Count == 0 || lc.HostSideGuids.All(x => x == hostSide.Guid)))
                        {
                            try
                            {
                                DocumentUtils.DeleteElement(lc.ModelCurve);
                                deletedUids.Add(lc.UID);
                            }
                            catch
                            {

                            }
                        }
                    }

                }
                if (!CollectionUtils.IsNullOrEmptyIList(deletedUids))
                {
                    // The deleted UIDs are removed from this side's panels only.
                    hostSide.RemoveCurvesInAllByUIDs(deletedUids);
                }

                // Saved whether or not the side was dropped.
                HostInfoPersistance.SaveInfo(_docH.Doc, HostModel.HostElement.UniqueId, HostModel.Layer, CurvePersistanceSchema);
                return true;
            }
            catch
            {

            }
            return false;
        }
        /// <summary>
        /// Deletes every model line of every stored side and, with deletePanels, the built panels.
        /// Nothing is saved here.
        /// </summary>
        public void DeleteLayout(bool deletePanels = false)
        {
            try
            {
                // deletedUids is shared across sides, so a line on two sides is deleted once. The
                // host's stored record is deleted entirely afterwards when no side still has a
                // built panel; with deletePanels false and built panels left, it stays.
                List<string> deletedUids = new List<string>();
                foreach (HostSide hostSide in HostInfoPersistance.HostSides)
                {
                    try
                    {
                        if (deletePanels && hostSide.ContainsAnyCreatedPanel(_docH.Doc))
                        {
                            foreach (SidePanel hostSidePanel in hostSide.SidePanels)
                            {
                                // Built elements are deleted without checking the result.
                                DocumentUtils.DeleteElement(_docH.Doc, hostSidePanel.CreatedElementGUID);
                            }
                        }
                        foreach (LayoutCurve line in hostSide.AllPanelCurves)
                        {
                            try
                            {
                                if (!deletedUids.Any(u => u == line.UID))
                                {
                                    DocumentUtils.DeleteElement(line.ModelCurve);
                                    deletedUids.Add(line.UID);
                                }
                            }
                            catch
                            {

                            }
                        }
                        if (!CollectionUtils.IsNullOrEmptyIList(deletedUids))
                        {
                            // UIDs are removed from the whole record after each side.
                            HostInfoPersistance.RemoveCurvesInAllByUIDs(deletedUids);
                        }
                    }
                    catch
                    {

                    }
                }
                /// check if any panels still exist
                if (HostInfoPersistance.HostSides.All(x => !x.ContainsAnyCreatedPanel(_docH.Doc)))
                {
                    /// if not delete persistance
                    HostInfoPersistance.PersistanceSchema.DeleteAllFrom(_docH.Doc, HostModel.HostElement.UniqueId);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Deletes model lines only on sides without surviving built panels; sides with built
        /// panels keep their lines.
        /// </summary>
        public void DeleteLayoutWithoutPanelsOnly()
        {
            try
            {
                // As in DeleteLayout, the stored record is deleted only when no side still has a
                // built panel after the loop.
                List<string> deletedUids = new List<string>();
                foreach (HostSide hostSide in HostInfoPersistance.HostSides)
                {
                    // Only sides whose panels were never built, or whose built elements are gone,
                    // lose their lines.
                    if (hostSide.SidePanels.All(p => string.IsNullOrEmpty(p.CreatedElementGUID) || (!string.IsNullOrEmpty(p.CreatedElementGUID) && DocH.Doc.GetElement(p.CreatedElementGUID) == null)))
                    {
                        try
                        {
                            foreach (LayoutCurve line in hostSide.AllPanelCurves)
                            {
                                try
                                {
                                    if (!deletedUids.Any(u => u == line.UID))
                                    {
                                        DocumentUtils.DeleteElement(line.ModelCurve);
                                        deletedUids.Add(line.UID);
                                    }
                                }
                                catch
                                {

                                }
                            }
                            if (!CollectionUtils.IsNullOrEmptyIList(deletedUids))
                            {
                                HostInfoPersistance.RemoveCurvesInAllByUIDs(deletedUids);
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                /// check if any panels still exist
                if (HostInfoPersistance.HostSides.All(x => !x.ContainsAnyCreatedPanel(_docH.Doc)))
                {
                    /// if not delete persistance
                    HostInfoPersistance.PersistanceSchema.DeleteAllFrom(_docH.Doc, HostModel.HostElement.UniqueId);
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Deletes built panels on the sides behind the selected panel elements, or behind a panel
        /// the user picks, and saves each changed host record.
        /// </summary>
        public static bool DeleteSideCreatedPanelsBySelectedPanel(DocumentContainer docH, HostInfoPersistanceSchema hostInfoPersistance, LayoutCurvePersistanceSchema CurvePersistanceSchema, BuiltInCategory hostCategory)
        {
            bool result = false;
            try
            {
                // All stored host records in the document are read through the schema.
                List<HostInfo> hostInfos = hostInfoPersistance.GetAll(docH.Doc);
                if (!CollectionUtils.IsNullOrEmptyIList(hostInfos))
                {
                    // The selection is limited to the host category and excludes linked elements.
                    List<Element> selected = ElementUtils.SelectionUtils.GetElementsFromSelection(docH.UiDoc, useLinked: false, allowedBuiltInCategories: new List<int> { (int)hostCategory });
                    // Keeps only selected elements that are built panels. If none remain, the user
                    // is prompted to pick one, and the picked host is added.
                    if (!CollectionUtils.IsEmptyIList(selected)) selected.RemoveAll(sr => !hostInfos.Any(hI => hI.HostSides.Any(hs => hs.SidePanels.Any(sp => sp.CreatedElementGUID == sr.UniqueId))));
                    if (selected.Count == 0)
                    {
                        // The picked reference is resolved against every document that
                        // GetAllDocuments returns.
                        List<PDocument> docList = ElementUtils.DocumentUtils.GetAllDocuments(docH.UiDoc.Document);

                        ISelectionFilter selFilter = new HasSidePanelPersistance(hostCategory);
                        Reference selectReference = SelectionUtils.PromptUserToSelectAndGetReference(docH.UiDoc.Application, ObjectType.Element, selFilter, Localization.GetString("messageSelectRoofSidePanel", "Please select roof side panel"));
                        if (selectReference != null)
                        {
                            Transform t = null;
                            HostObject host = null;
                            PlanarFace f = null;

                            // Only the roof and floor categories are resolved; any other category
                            // adds nothing.
                            if ((int)hostCategory == (int)BuiltInCategory.OST_Roofs)
                            {
                                f = RoofUtilities.GetFaceAndRoofByReference(docList, selectReference, LayerType.Top, out host, out t);
                            }
                            else if ((int)hostCategory == (int)BuiltInCategory.OST_Floors)
                            {
                                f = FloorUtils.GetFaceAndFloorByReference(docList, selectReference, LayerType.Top, out host, out t);
                            }
                            if (host != null && host.Category != null && host.Category.Id.IntegerValue == (int)hostCategory)
                            {
                                selected.Add(host);
                            }
                        }
                    }
                    if (!CollectionUtils.IsEmptyIList(selected))
                    {
                        List<HostSide> hsWithPanel = new List<HostSide>();
                        /// finding host sides where at least one side panel exists
                        List<HostInfo> hList = hostInfos.FindAll(hI => hI.HostSides.Any(hs => hs.SidePanels.Any(sp => selected.Any(s => s.UniqueId == sp.CreatedElementGUID))));
                        // hList holds records with a side panel whose built element id equals a
                        // selected element's UniqueId.
                        if (!CollectionUtils.IsEmptyIList(hList))
                        {
                            foreach (Element host in selected)
                            {
                                foreach (HostInfo hInfo in hList)
                                {
                                    // Each selected element gives at most one side per record, and
                                    // sides are deduplicated by Guid.
                                    HostSide side = hInfo.HostSides.Find(hs => hs.SidePanels.Any(sp => host.UniqueId == sp.CreatedElementGUID));
                                    if (side != null && !hsWithPanel.Any(s => s.Guid == side.Guid))
                                    {
                                        hsWithPanel.Add(side);
                                    }
                                }
                            }
                        }
                        if (!CollectionUtils.IsEmptyIList(hsWithPanel))
                        {
                            foreach (HostSide hs in hsWithPanel)
                            {

                                bool containsAny = false;
                                // Every built panel on a found side is deleted, not only the
                                // selected one.
                                foreach (SidePanel sp in hs.SidePanels)
                                {
                                    var deletedIds = DocumentUtils.DeleteElement(docH.Doc, sp.CreatedElementGUID);
                                    if (deletedIds != null && deletedIds.Count > 0)
                                    {
                                        sp.CreatedElementGUID = "";
                                        containsAny = true;
                                    }
                                }
                                if (containsAny)
                                {
                                    // The record is found by HostGuid so the side's changes can be
                                    // saved.
                                    HostInfo hI = hList.Find(h => h.HostGuid == hs.HostGuid);
                                    // The schema is set before saving, because the info was loaded
                                    // without one.
                                    hI.PersistanceSchema = hostInfoPersistance;
                                    hI.SaveInfo(docH.Doc, hI.HostGuid, hI.Layer, CurvePersistanceSchema);
                                    // result turns true when at least one side had an element
                                    // removed and was saved.
                                    result = true;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }

            return result;
        }
        /// <summary>
        /// Replaces a main panel with a fresh one covering the same profile with a single side
        /// panel, so all its split lines are removed.
        /// </summary>
        public bool DeleteLayoutFromMainPanel(MainPanel mp, bool deletePanels = false)
        {
            try
            {

                // The side is found by the panel's HostSideGUID and the face by the side's Guid.
                HostSide hostSide = HostInfoPersistance.HostSides.Find(x => x.Guid == mp.HostSideGUID);
                if (hostSide != null)
                {
                    HostFaceM hostFaceM = HostModel.HostAllFaces.Find(x => x.Guid == hostSide.Guid);
                    if (hostFaceM != null)
                    {
                        // The static curve flags follow the panel's settings before any curve is
                        // created.
                        LayoutCurve.UseFamilyForLayoutCurves = mp.AppliedSettings.MainSplit.UseFamilyForLayoutCurves;
                        LayoutCurve.UseFamilyForPanelLayoutCurves = mp.AppliedSettings.MainSplit.UseFamilyForLayoutCurves;
                        ProfileByVectors panelProfile = HostFaceSplitUtils.CreatePanelProfile(hostFaceM, mp.LayoutProfileCurves, true, null);

                        if (panelProfile != null)
                        {
                            MainPanel mainPanelNew = MainPanel.CreateFromProfile(_docH.Doc, hostFaceM.FaceI, mp.HostGUID, mp.HostSideGUID, panelProfile, true);

                            if (mainPanelNew != null)
                            {

                                /// assign new settings
                                mainPanelNew.AppliedSettings = mp.AppliedSettings.Dupblicate();
                                /// currently can not use segments without layout line
                                mainPanelNew.AppliedSettings.MainSplit.SplitBySegmentsAdditionally = false;

                                bool panelsDeleted = false;
                                DeleteAllForMainPanel(mp, ref panelsDeleted);
                                mp.LayoutProfile = new LayoutProfile();
                                mp.SidePanels.Clear();

                                /// create side panel
                                SidePanel newPanel = SidePanel.CreateFromMainPanel(mainPanelNew, hostFaceM.Openings, _docH.Doc, hostFaceM.FaceI.R, true);
                                // The single side panel is built from the new main panel with the
                                // face's openings. If it is null, nothing is saved and the method
                                // returns false.
                                if (newPanel != null)
                                {
                                    mainPanelNew.SidePanels = new List<SidePanel> { newPanel };
                                    mainPanelNew.LayoutProfile.ReplaceAllLayoutCurvesMainPanelGuid(mainPanelNew.GUID, mp.GUID);
                                    mainPanelNew.SidePanels.ForEach(sp => sp.LayoutProfile.ReplaceAllLayoutCurvesMainPanelGuid(mainPanelNew.GUID, mp.GUID));
                                    mainPanelNew.SidePanels.ForEach(sp => sp.MainPanelGUID = mp.GUID);
                                    mainPanelNew.GUID = mp.GUID;
                                    mainPanelNew.RecreatePanels = panelsDeleted;
                                    ReplaceMainPanel(mp.GUID, mainPanelNew);

                                    // With one main panel, the side's settings follow the panel's
                                    // settings.
                                    if (hostSide.MainPanels.Count == 1)
                                    {
                                        /// There should be only one Main Panels per host side
                                        /// Main Panel should split settings in host side as well
                                        if (hostSide.AppliedSettings != null && hostSide.AppliedSettings.MainSplit != null)
                                        {
                                            // Where settings exist, only the segment flag is
                                            // cleared; otherwise the side takes a copy of the
                                            // panel's settings.
                                            hostSide.AppliedSettings.MainSplit.SplitBySegmentsAdditionally = false;
                                        }
                                        else
                                        {
                                            hostSide.AppliedSettings = mainPanelNew.AppliedSettings.Dupblicate();
                                        }
                                        // ReplaceHostSide moves the side to the end of HostSides.
                                        ReplaceHostSide(hostSide.Guid, hostSide);
                                    }
                                    ConnectSameModelLinesToOneBetweenAllSides();
                                    HostInfoPersistance.SaveInfo(_docH.Doc, HostModel.HostElement.UniqueId, HostModel.Layer, CurvePersistanceSchema);
                                    return true;
                                }
                            }
                        }
                    }
                    else
                    {
                        return DeleteLayoutFromSide(hostSide, true);
                    }
                }

            }
            catch
            {
            }
            return false;
        }

        private void ReplaceMainPanelGuidInPanels(string mainPanelGuid, string mainPanelGuidNew)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(HostInfoPersistance.HostSides))
            {
                // Null sides are dropped before each bulk update, so the ForEach calls never see
                // null.
                HostInfoPersistance.HostSides.RemoveAll(x => x == null);
                HostInfoPersistance.HostSides.ForEach(x => x.ReplaceMainPanelGuidInPanels(mainPanelGuid, mainPanelGuidNew));
            }
        }
        /// <summary>
        /// On every stored side, curves that name the removed side panel are redirected to the new
        /// GUID.
        /// </summary>
        private void ReplaceAllLayoutCurvesFromSidePanelGuid(string sidePanelGuid, string sidePanelGuidNew)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(HostInfoPersistance.HostSides))
            {
                HostInfoPersistance.HostSides.RemoveAll(x => x == null);
                HostInfoPersistance.HostSides.ForEach(x => x.ReplaceAllLayoutCurvesFromSideGuid(sidePanelGuid, sidePanelGuidNew));
            }
        }
        /// <summary>
        /// Every stored side replaces the curve with this UID by lC.
        /// </summary>
        private void ReplaceLocationCurve(string uniqueId, LayoutCurve lC)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(HostInfoPersistance.HostSides))
            {
                HostInfoPersistance.HostSides.RemoveAll(x => x == null);
                HostInfoPersistance.HostSides.ForEach(x => x.ReplaceLocationCurve(uniqueId, lC));
            }
        }
        /// <summary>
        /// Writes a main panel into every stored side by GUID.
        /// </summary>
        public void ReplaceMainPanel(string uniqueId, MainPanel mp)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(HostInfoPersistance.HostSides))
            {
                HostInfoPersistance.HostSides.RemoveAll(x => x == null);
                HostInfoPersistance.HostSides.ForEach(x => x.ReplaceMainPanel(uniqueId, mp));
            }
        }
        /// <summary>
        /// Writes a side panel into every stored side by GUID.
        /// </summary>
        public void ReplaceSidePanel(string uniqueId, SidePanel sp)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(HostInfoPersistance.HostSides))
            {
                HostInfoPersistance.HostSides.RemoveAll(x => x == null);
                HostInfoPersistance.HostSides.ForEach(x => x.ReplaceSidePanel(uniqueId, sp));
            }
        }
        /// <summary>
        /// Example: sides [A, B, C] with A replaced become [B, C, A]. A Guid that is not present
        /// leaves the list unchanged and hs is not added.
        /// </summary>
        private void ReplaceHostSide(string uniqueId, HostSide hs)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(HostInfoPersistance.HostSides))
            {
                HostInfoPersistance.HostSides.RemoveAll(x => x == null);
                // Replaces only a side that exists. The replacement is appended at the end.
                if (HostInfoPersistance.HostSides.RemoveAll(x => x.Guid == uniqueId) > 0)
                {
                    HostInfoPersistance.HostSides.Add(hs);
                }
            }
        }
        /// <summary>
        /// Strips the curve UID from every panel on every stored side; the model element is not
        /// touched.
        /// </summary>
        private void RemoveLayoutCurveFromAllPanels(string curveUid)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(HostInfoPersistance.HostSides))
            {
                HostInfoPersistance.HostSides.RemoveAll(x => x == null);
                HostInfoPersistance.HostSides.ForEach(x => x.RemoveLayoutCurveFromAllPanels(curveUid));
            }
        }

        /// <summary>
        /// Redirects curve ownership from one main panel GUID to another on every stored side.
        /// </summary>
        private void ReplaceAllLayoutCurvesFromMainPanelGuid(string mainPanelGuid, string mainPanelGuidNew)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(HostInfoPersistance.HostSides))
            {
                HostInfoPersistance.HostSides.RemoveAll(x => x == null);
                HostInfoPersistance.HostSides.ForEach(x => x.ReplaceAllLayoutCurvesFromMainPanelGuid(mainPanelGuid, mainPanelGuidNew));
            }
        }

        /// <summary>
        /// Removes a side panel GUID from curve ownership on every stored side.
        /// </summary>
        private void CleanAllLayoutCurvesFromSidePanelGuid(string sidePanelGuid)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(HostInfoPersistance.HostSides))
            {
                HostInfoPersistance.HostSides.RemoveAll(x => x == null);
                HostInfoPersistance.HostSides.ForEach(x => x.CleanAllLayoutCurvesFromSideGuid(sidePanelGuid));
            }
        }
        /// <summary>
        /// Removes a main panel GUID from curve ownership on every stored side.
        /// </summary>
        private void CleanAllLayoutCurvesFromMainPanelGuid(string mainPanelGuid)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(HostInfoPersistance.HostSides))
            {
                HostInfoPersistance.HostSides.RemoveAll(x => x == null);
                HostInfoPersistance.HostSides.ForEach(x => x.CleanAllLayoutCurvesFromMainPanelGuid(mainPanelGuid));
            }
        }
        /// <summary>
        /// Removes a host side GUID from curve ownership on every stored side.
        /// </summary>
        private void CleanAllLayoutCurvesFromHostSideGuid(string hostSideGuid)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(HostInfoPersistance.HostSides))
            {
                HostInfoPersistance.HostSides.RemoveAll(x => x == null);
                HostInfoPersistance.HostSides.ForEach(x => x.CleanAllLayoutCurvesFromHostSideGuid(hostSideGuid));
            }
        }
        /// <summary>
        /// Detaches only the listed curves from the given main panel, on every stored side.
        /// </summary>
        public void CleanLayoutCurvesFromMainPanelGuid(List<string> curvesGUIDS, string mainPanelGUID)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(HostInfoPersistance.HostSides))
            {
                HostInfoPersistance.HostSides.RemoveAll(x => x == null);
                HostInfoPersistance.HostSides.ForEach(x => x.CleanALayoutCurveFromMainPanelGuid(curvesGUIDS, mainPanelGUID));
            }
        }
    }
}
