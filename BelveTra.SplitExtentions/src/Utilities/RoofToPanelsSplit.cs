/*
 * Splits a picked roof face into new footprint roofs, one per face of the chosen layer, and
 * records what it creates in extensible storage. Split builds a HostSplitM through
 * CreateRoofHostSplitModel, which moves window, floor-opening and shaft openings out of each
 * face's general opening list and strips their loops from the face profile. SplitToPanels then
 * deletes any panels recorded earlier, builds a footprint roof from each face profile, and sets
 * its slope, level offset and eave parameters. It puts the stripped openings back into the new
 * roof through InsertSystemOpenings and ReinsertInstanceOpenings, then saves the panel data. Split
 * saves the host info only after at least one panel was created.
 */
using Ac.Mui;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.CopyUtils;
using BelveTra.ElementUtils.CreateElementUtils;
using BelveTra.GeometryAnalyzer;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.GeometryAnalyzer.DataClasses;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.HostModel;
using BelveTra.GeometryAnalyzer.ValueObjects;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BelveTra.SplitExtentions.Models;
using BelveTra.SplitExtentions.Persistance.Schemas;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.SplitExtentions.Enums;
using Autodesk.Revit.DB.ExtensibleStorage;
using BelveTra.Utilities;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;

namespace BelveTra.SplitExtentions.Utilities
{
    /// <summary>
    /// Stateless helper class: every member is static and all data passes through parameters and
    /// the HostSplitM model.
    /// </summary>
    public class RoofToPanelsSplit
    {
        /// <summary>
        /// Returns Succeeded only when the user picks a valid roof face and at least one panel is
        /// created. A cancelled pick, a non-roof host, a null model or a layer other than Top or
        /// Bottom all return Failed.
        /// </summary>
        public static Result Split(DocumentContainer docH,
            LayerType layer = LayerType.Top
        )
        {
            //select face
            ISelectionFilter faceSelectionFilter = new RoofFaceSelectionFilter(docH.AllDocuments, layer);
            // The filter built from the layer limits the pick to roof faces, and the picked
            // reference may come from a linked document, which is why AllDocuments is passed on.
            Reference facePlanarReferencePicked = SelectionUtils.PromptUserToSelectAndGetReference(
                docH.UiApp, ObjectType.PointOnElement, faceSelectionFilter,
                Localization.GetString("messageSelectRoofFace", "Select roof face"));

            if (facePlanarReferencePicked != null)
            {
                Transform? tLinked = null;
                HostObject? host = null;
                // Resolves the picked reference to a face and its roof across all open documents;
                // tLinked receives the link transform when the roof is in a linked model.
                Face? f = RoofUtilities.GetFaceAndRoofByReference(docH.AllDocuments, facePlanarReferencePicked, layer, out host, out tLinked);

                // The category check rejects any host that resolved but is not a roof, so the
                // RoofBase cast below only ever sees roofs.
                if (host != null &&
                    host.Category != null &&
                    host.Category.Id.IntegerValue == ((int)BuiltInCategory.OST_Roofs) &&
                    f != null)
                {
                    FaceInfo roofPlanarFaceInfo = new FaceInfo(f, facePlanarReferencePicked, host, tLinked);

                    // The model is always built with LayerType.Top, update off, init on and
                    // layout-curve filling off, whatever layer was asked for. The layer only
                    // decides which face list is split below. No layout-curve schema is passed.
                    HostSplitM? roofM = CreateRoofHostSplitModel(docH, host as RoofBase, roofPlanarFaceInfo, HostInfoPersistanceSchema.CreateRoofSplitHostDataSchema(),
                        null, tLinked, LayerType.Top, false, true, false);

                    if (roofM != null)
                    {
                        bool created = false;
                        // Both face lists exist on the model, so the requested layer only picks
                        // which one to turn into panels.
                        if (layer == LayerType.Top)
                        {
                            created = SplitToPanels(docH, roofM, roofM.HostModel.TopFaces);
                        }
                        else if (layer == LayerType.Bottom)
                        {
                            created = SplitToPanels(docH, roofM, roofM.HostModel.BottomFaces);
                        }

                        if (created)
                        {
                            // Host info is keyed by the roof's UniqueId and layer, so a later run
                            // on the same roof finds its HostSides and replaces the old panels.
                            roofM.HostInfoPersistance.SaveInfo(docH.Doc, roofM.HostModel.HostElement.UniqueId, layer);
                        }

                        return created ? Result.Succeeded : Result.Failed;
                    }
                }
            }

            return Result.Failed;
        }

        /// <summary>
        /// Returns null when HostSplitM.Create does. Otherwise the top and bottom faces have their
        /// window, floor-opening and shaft-opening loops taken out of the profile, so each new
        /// footprint roof is built without those holes and the openings can be put back as elements
        /// afterwards.
        /// </summary>
        public static HostSplitM? CreateRoofHostSplitModel(DocumentContainer docH, HostObject host,
            FaceInfo pf,
            HostInfoPersistanceSchema persistenceSchema,
            LayoutCurvePersistanceSchema curvePersistanceSchema,
            Transform? tLinked = null,
            LayerType layerPosition = LayerType.Top,
            bool update = false, bool init = true, bool fillLayoutCurves = true)
        {
            HostSplitM? roofM = HostSplitM.Create(docH, host as RoofBase, pf, persistenceSchema, curvePersistanceSchema, tLinked, layerPosition,
                update, init, fillLayoutCurves);
            if (roofM != null)
            {

                if (!roofM.HostModel.TopFaces.IsNullOrEmptyIList())
                {
                    // Windows are processed before system openings. Each call removes its
                    // categories from Openings, so the two lists it fills never share an entry.
                    ClearCurveLoopsFromWindowsOpenings(roofM.HostModel.TopFaces);
                    ClearCurveLoopsFromSystemOpenings(roofM.HostModel.TopFaces);
                }

                if (!roofM.HostModel.BottomFaces.IsNullOrEmptyIList())
                {
                    ClearCurveLoopsFromWindowsOpenings(roofM.HostModel.BottomFaces);
                    ClearCurveLoopsFromSystemOpenings(roofM.HostModel.BottomFaces);
                }
            }

            return roofM;
        }

        /// <summary>
        /// For each face this moves window openings from Openings into WindowsOpenigsOpenings. It
        /// then removes every inner loop of the face profile whose curves equal a window's profile
        /// curves.
        /// </summary>
        private static void ClearCurveLoopsFromWindowsOpenings(List<HostFaceM> sideFaces)
        {
            foreach (var hostFace in sideFaces)
            {
                hostFace.WindowsOpenigsOpenings = hostFace.Openings.FindAll(x => x.Opening?.Category?.Id.IntegerValue == ((int)BuiltInCategory.OST_Windows));
                hostFace.Openings.RemoveAll(x => x.Opening?.Category?.Id.IntegerValue == ((int)BuiltInCategory.OST_Windows));
                // Because of the null-conditional, this is true only when the profile exists and
                // has at least one inner loop, and it also needs at least one window.
                if (!hostFace.HostFaceProfileByVectors?.InnerLoops.IsNullOrEmptyIList() == true &&
                    !hostFace.WindowsOpenigsOpenings.IsNullOrEmptyIList())
                {
                    for (int i = 0; i < hostFace.HostFaceProfileByVectors.InnerLoops.Count; i++)
                    {
                        // Matching uses AreEqual on whole curve loops, so a loop is dropped only
                        // when some window's ProfileCurves equal it. A loop equal to two windows
                        // is still removed once.
                        if (hostFace.WindowsOpenigsOpenings.Any(so => so.ProfileCurves.AreEqual(hostFace.HostFaceProfileByVectors.InnerLoops[i])))
                        {
                            hostFace.HostFaceProfileByVectors.InnerLoops.RemoveAt(i);
                            // Stepping i back after RemoveAt makes the next pass look at the loop
                            // that shifted into slot i. Without it, the loop right after a removed
                            // one would be skipped.
                            i--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like the window pass but for floor openings and shaft openings. Both kinds have
        /// their loops stripped from the profile and leave Openings.
        /// </summary>
        private static void ClearCurveLoopsFromSystemOpenings(List<HostFaceM> sideFaces)
        {
            foreach (var hostFace in sideFaces)
            {
                hostFace.SystemOpenigsOpenings = hostFace.Openings.FindAll(x => x.Opening?.Category?.Id.IntegerValue == ((int)BuiltInCategory.OST_FloorOpening) ||
                    x.Opening?.Category?.Id.IntegerValue == ((int)BuiltInCategory.OST_ShaftOpening));
                hostFace.Openings.RemoveAll(x => x.Opening?.Category?.Id.IntegerValue == ((int)BuiltInCategory.OST_FloorOpening) ||
                    x.Opening?.Category?.Id.IntegerValue == ((int)BuiltInCategory.OST_ShaftOpening));
                if (!hostFace.HostFaceProfileByVectors?.InnerLoops.IsNullOrEmptyIList() == true &&
                    !hostFace.SystemOpenigsOpenings.IsNullOrEmptyIList())
                {
                    for (int i = 0; i < hostFace.HostFaceProfileByVectors.InnerLoops.Count; i++)
                    {
                        if (hostFace.SystemOpenigsOpenings.Any(so => so.ProfileCurves.AreEqual(hostFace.HostFaceProfileByVectors.InnerLoops[i])))
                        {
                            hostFace.HostFaceProfileByVectors.InnerLoops.RemoveAt(i);
                            i--;
                        }
                    }
                }

                // Shafts are dropped from the list after their loops are stripped. Their holes
                // leave the new roof's profile, but only floor openings are copied in later by
                // InsertSystemOpenings.
                hostFace.SystemOpenigsOpenings.RemoveAll(x => x.Opening?.Category?.Id.IntegerValue == ((int)BuiltInCategory.OST_ShaftOpening));
            }
        }

        /// <summary>
        /// Returns true when at least one face produced a panel. An exception on one face is
        /// swallowed and the loop moves on to the next face, so one bad face does not stop the
        /// others.
        /// </summary>
        private static bool SplitToPanels(DocumentContainer docH, HostSplitM roofM, List<HostFaceM> faces)
        {
            bool result = false;

            // On a re-run the stored HostSides are non-empty, so elements created for them before
            // are deleted first.
            if (!roofM.HostInfoPersistance?.HostSides.IsNullOrEmptyIList() == true)
            {
                RemovePanelsForUpdate(roofM);
            }

            foreach (var hostFace in faces)
            {
                try
                {
                    var hostSide = roofM.HostInfoPersistance?.HostSides
                        .Find(x => x.Guid == hostFace.Guid);
                    // A side is skipped only when it is already stored and still has a created
                    // panel in the document, so a side never gets two panels.
                    bool sideContainsCreatedPanel = hostSide?.ContainsAnyCreatedPanel(hostFace.ParentHostM.DocH.Doc) ?? false;

                    if (roofM.HostInfoPersistance?.HostSides.Any(x => x.Guid == hostFace.Guid) == true &&
                        sideContainsCreatedPanel)
                    {
                        continue;
                    }

                    // Returns null when no panel can be built from the face profile, and the face
                    // is then skipped without any roof being created.
                    MainPanel? mainPanel = MainPanel.CreateFromProfile(hostFace.ParentHostM.DocH.Doc, hostFace.FaceI,
                        hostFace.ParentHostM.Guid,
                        hostFace.Guid, hostFace.HostFaceProfileByVectors);

                    if (mainPanel != null)
                    {
                        try
                        {
                            ProfileByVectors pca = mainPanel.PanelProfileCurvesModel;
                            // The profile curves are reoriented before they become the footprint
                            // CurveArray, and the BottomSide and TopSide lists used below come
                            // from this same profile.
                            ProfileByVectorsAnalyzer.MakeCurvesGoToRightAndTop(pca);
                            CurveArray roofClone = pca.ConvertContourCurvesToArray();

                            ModelCurveArray modelCurveArray = null;
                            // The level comes from the source roof. For a linked roof it is
                            // replaced below by the host document's level at or nearest to the
                            // same elevation, because the new roof is created in the host
                            // document.
                            Level level = roofM.HostModel.HostElement.GetLevelByElementInfoCS();

                            var roofType = (roofM.HostModel.HostElement as RoofBase).RoofType;
                            if(DocumentUtils.IsElementLinked(roofM.HostModel.HostElement, roofM.DocH.Doc))
                            {
                                level = LevelUtils.GetLevelByElevationOrNearest(level.Elevation, true,
                                    roofM.DocH.Doc, null);

                                List<Element>? types = CollectorUtils.GetElementTypesOfClass(roofM.DocH.Doc, typeof(RoofType));
                                // Reuses a roof type with the same name in the host document when
                                // one exists. Otherwise it copies the linked type in, and the
                                // handler accepts clashing type names without prompting.
                                if (types.IsNullOrEmptyIList() ||
                                    !types.Any(x => x.Name == roofType.Name))
                                {
                                    CopyPasteOptions options = new();
                                    options.SetDuplicateTypeNamesHandler(new HideAndAcceptDuplicateTypeNamesHandler());
                                    var roofTypesId = ElementTransformUtils.CopyElements(
                                        roofM.HostModel.HostElement.Document,
                                        new List<ElementId>() { roofType.Id },
                                        (roofM.DocH.Doc),
                                        Transform.Identity, options);
                                    roofType = CollectorUtils.GetElement(roofM.DocH.Doc, roofTypesId.FirstOrDefault()) as RoofType;
                                }
                                else
                                {
                                    roofType = types.Find(x => x.Name == roofType.Name) as RoofType;
                                }
                            }

                            if (roofType != null)
                            {
                                // A horizontal plane at the level's elevation, used below as the
                                // reference for projections and for the offset sign.
                                Plane p = PlaneUtils.NewPlane(XYZ.BasisZ, new XYZ(0, 0, level.Elevation));
                                var createdRoof = RoofUtilities.NewFootPrintRoof(roofM.DocH.Doc, roofClone,
                                    level, roofType, out modelCurveArray);

                                if (createdRoof != null)
                                {
                                    var curvesOfCreatedRoof = modelCurveArray.ToList();

                                    // The new roof's model-curve points are projected onto the
                                    // level plane, and FindPoint with BasisZ chooses the point
                                    // through which the slope plane is then built.
                                    var lp = ProjectionUtils.PointsProjectionOnPlane(p, curvesOfCreatedRoof.Select(x => x.GeometryCurve)
                                        .ToList()
                                        .GetPointsOfCurves())
                                        .FindPoint(XYZ.BasisZ);

                                    if (lp != null)
                                    {
                                        var pForSlopePoint = PlaneUtils.NewPlane(XYZ.BasisZ, lp);

                                        int signSlope = 1;

                                        // The slope-defining edge is a bottom-side curve parallel
                                        // to the face's left-to-right direction, in either
                                        // direction. When only a top-side curve matches, signSlope
                                        // becomes -1 so the slope is applied from the opposite
                                        // edge.
                                        var curveForSlope = pca.BottomSide.Find(x => x.GetVectorOfCurve().IsAlmostEqualTo(hostFace.FaceVectors.LeftToRight) ||
                                            x.GetVectorOfCurve().IsAlmostEqualTo(hostFace.FaceVectors.LeftToRight.Negate()));
                                        if (curveForSlope == null)
                                        {
                                            curveForSlope = pca.TopSide.Find(x => x.GetVectorOfCurve().IsAlmostEqualTo(hostFace.FaceVectors.LeftToRight) ||
                                            x.GetVectorOfCurve().IsAlmostEqualTo(hostFace.FaceVectors.LeftToRight.Negate()));
                                            signSlope = -1;
                                        }

                                        if (curveForSlope != null)
                                        {
                                            var curveForSlopeP = ProjectionUtils.CurveProjectionOnPlane(curveForSlope, pForSlopePoint);

                                            // The created roof's model curve is matched to that
                                            // edge within 0.0001, either directly or after both
                                            // are projected onto the plane through lp. Footprint
                                            // curves and profile curves may lie at different
                                            // heights.
                                            var curveOfCreatedRoof = curvesOfCreatedRoof.Find(x => x.GeometryCurve.IsCurvesEqualAnyDirection(curveForSlopeP, 0.0001) ||
                                                ProjectionUtils.CurveProjectionOnPlane(x.GeometryCurve, pForSlopePoint)
                                                    .IsCurvesEqualAnyDirection(curveForSlopeP, 0.0001));

                                            if (curveOfCreatedRoof != null)
                                            {
                                                // The angle between the face's bottom-to-top vector
                                                // and its horizontal projection is the face pitch.
                                                // Its tangent is set as the slope: 30° gives about
                                                // 0.577, and -0.577 when signSlope is -1.
                                                var angle = hostFace.FaceVectors.BottomToTop.AngleTo(hostFace.FaceVectors.BottomToTop.Get2DVector());
                                                angle = Math.Tan(angle) * signSlope;
                                                createdRoof.set_DefinesSlope(curveOfCreatedRoof, true);
                                                createdRoof.set_SlopeAngle(curveOfCreatedRoof, angle);
                                                // The regeneration makes the new slope show up in
                                                // the roof geometry before its top faces are read
                                                // for the offset below.
                                                roofM.DocH.RegenerateDocument();
                                            }
                                        }

                                        // The offset starts as +1 when the profile point lies in
                                        // front of the level plane by its normal, and -1
                                        // otherwise. A negative start with a top-side slope edge
                                        // is forced to +1.
                                        var lpForOffset = pca.Profile.AllCurves.GetPointsOfCurves().FindPoint(XYZ.BasisZ);
                                        var insideOffsetMultiplyOn = lpForOffset.IsPointInFrontOfPlaneByNormal(p) ? 1 : -1;
                                        if (insideOffsetMultiplyOn == -1 && signSlope == -1)
                                        {
                                            insideOffsetMultiplyOn = 1;
                                        }

                                        var planarFacesTop = HostObjectUtilities.GetPlanarFaces(createdRoof, LayerType.Top);
                                        List<XYZ> newRoofTopFacePoints = new List<XYZ>();
                                        planarFacesTop.ForEach(x => newRoofTopFacePoints.AddRange(x.GetPointsOfFaceEadges()));
                                        var newRoofTopFacePoint = newRoofTopFacePoints.FindPoint(XYZ.BasisZ);
                                        // For a bottom-edge slope the sign is then set by height.
                                        // If the profile point is at or below the new roof's top
                                        // point the sign is -1, and if the top point is at or
                                        // below it the sign is +1.
                                        if (insideOffsetMultiplyOn == 1 && signSlope == 1 &&
                                            lpForOffset.Z.IsLessOrEqual(newRoofTopFacePoint.Z))
                                        {
                                            insideOffsetMultiplyOn = -1;
                                        }
                                        else if (insideOffsetMultiplyOn == -1 && signSlope == 1 &&
                                            newRoofTopFacePoint.Z.IsLessOrEqual(lpForOffset.Z))
                                        {
                                            insideOffsetMultiplyOn = 1;
                                        }

                                        // The offset is the vertical gap between the profile point
                                        // and the new roof's top point, times the sign. For
                                        // example, profile Z 12 and roof top Z 10 with sign +1
                                        // raise the roof by 2.
                                        var elevationOffset = lpForOffset.DistanceTo(new XYZ(lpForOffset.X, lpForOffset.Y, newRoofTopFacePoint.Z)) *
                                            insideOffsetMultiplyOn;
                                        createdRoof.SetParameterValue(BuiltInParameter.ROOF_LEVEL_OFFSET_PARAM, elevationOffset);

                                        // 33615 is the fallback when the source roof has no
                                        // readable eave-cut value. Eave settings are copied only
                                        // when the value differs from it and a bottom-side curve
                                        // is collinear, within 0.001, with the face's
                                        // left-to-right vector.
                                        var eaveCutTypeRoof = (EaveCutterType)roofM.HostModel.HostElement
                                            .GetParameterValueAsInteger(BuiltInParameter.ROOF_EAVE_CUT_PARAM, 33615);
                                        if ((int)eaveCutTypeRoof != 33615 &&
                                            !pca.BottomSide.IsNullOrEmptyIList() &&
                                            pca.BottomSide.Any(x => VectorUtils.IsCollinearVectors(hostFace.FaceVectors.LeftToRight,
                                                x.GetVectorOfCurve(), 0.001)))
                                        {
                                            // The document is regenerated before the source roof's
                                            // fascia depth and eave-cut values are copied onto the
                                            // new roof.
                                            roofM.DocH.RegenerateDocument();
                                            ParameterUtilsAc.CopyParameterValues(roofM.HostModel.HostElement, createdRoof,
                                                new List<BuiltInParameter>() { BuiltInParameter.FASCIA_DEPTH_PARAM });
                                            ParameterUtilsAc.CopyParameterValues(roofM.HostModel.HostElement, createdRoof,
                                                new List<BuiltInParameter>() { BuiltInParameter.ROOF_EAVE_CUT_PARAM });
                                            ParameterUtilsAc.CopyParameterValues(roofM.HostModel.HostElement, createdRoof,
                                                new List<BuiltInParameter>() { BuiltInParameter.FASCIA_DEPTH_PARAM });
                                        }


                                        // Openings saved earlier by CreateRoofHostSplitModel go
                                        // back in here: floor openings are copied, and windows are
                                        // placed again on the new roof's top face.
                                        if (!hostFace.SystemOpenigsOpenings.IsNullOrEmptyIList())
                                        {
                                            InsertSystemOpenings(docH, createdRoof, hostFace.SystemOpenigsOpenings);
                                        }

                                        if (!hostFace.WindowsOpenigsOpenings.IsNullOrEmptyIList())
                                        {
                                            ReinsertInstanceOpenings(hostFace.WindowsOpenigsOpenings, createdRoof);
                                        }

                                        // When no side panel can be built, the roof just created
                                        // is deleted, so the document holds no roof that is not
                                        // recorded in storage.
                                        SidePanel? sidePanel = SidePanel.CreateFromMainPanel(mainPanel,
                                            hostFace.Openings, roofM.DocH.Doc, hostFace.FaceI.R);

                                        if (sidePanel != null)
                                        {
                                            mainPanel.SidePanels = new List<SidePanel>() { sidePanel };
                                        }
                                        else
                                        {
                                            roofM.DocH.Doc.Delete(createdRoof.Id);
                                            continue;
                                        }
                                        // The created roof's UniqueId is stored on the side panel.
                                        // It is how RemovePanelsForUpdate and
                                        // ContainsAnyCreatedPanel find the element on a later run.
                                        mainPanel.SidePanels[0].CreatedElementGUID = createdRoof.UniqueId;
                                        CreatedPanelPersistanceSchema.SaveInfo(createdRoof, mainPanel.SidePanels[0]);
                                        roofM.HostInfoPersistance?.AddSidePanelForHostSide(hostFace, SplitType.Regions, mainPanel, true);

                                        result = true;
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch
                {
                }
            }

            return result;
        }

        /// <summary>
        /// Insert system openings into roof
        /// </summary>
        /// <param name="docH"></param>
        /// <param name="createdRoof"></param>
        /// <param name="systemOpenigsOpenings"></param>
        public static void InsertSystemOpenings(DocumentContainer docH,
            FootPrintRoof createdRoof, List<HostOpening> systemOpenigsOpenings)
        {
            // The roof is moved by an offset, each opening is copied with the same translation,
            // and then all of them are moved back together. The roof's net position is unchanged
            // and each copy ends where its source opening was.
            ElementTransformUtils.MoveElement(docH.Doc, createdRoof.Id, new XYZ(1000000, 1000000, 0));
            var elementIds = new List<ElementId>() { createdRoof.Id };

            foreach (var hO in systemOpenigsOpenings)
            {
                try
                {
                    // Openings that are not Opening elements are skipped. A failed copy drops just
                    // that opening, and the rest are still moved back with the roof.
                    Opening? opening = hO.Opening as Opening;
                    if (opening != null)
                    {
                        var elementIdsOpening = ElementTransformUtils.CopyElements(
                            docH.Doc,
                            new List<ElementId>() { opening.Id },
                            docH.Doc,
                            Transform.CreateTranslation(new XYZ(1000000, 1000000, 0)),
                            new CopyPasteOptions());
                        // Only the first id returned for each copy is collected into the set moved
                        // back.
                        elementIds.Add(elementIdsOpening.ElementAt(0));
                    }
                }
                catch (Exception)
                {
                }
            }
            ElementTransformUtils.MoveElements(docH.Doc, elementIds, new XYZ(-1000000, -1000000, 0));
        }

        /// <summary>
        /// Each curve's endpoints are projected along the normal onto the plane and joined by a
        /// straight bound line, so an arc becomes a chord. The normal must not be parallel to the
        /// plane or the intersections do not exist.
        /// </summary>
        private static List<Curve> ProjectOnPlaneByNormal(Plane p, XYZ normal, CurveLoop curveLoop)
        {
            List<Curve> result = new List<Curve>();
            foreach (Curve c in curveLoop)
            {
                var p1 = CurveUtils.GetEndPoint(c, 0);
                var p2 = CurveUtils.GetEndPoint(c, 1);

                Line line1 = Line.CreateUnbound(p1, normal);
                Line line2 = Line.CreateUnbound(p2, normal);

                var pp1 = line1.CurvePlaneIntersection(p);
                var pp2 = line2.CurvePlaneIntersection(p);

                result.Add(LineUtils.NewLineBound(pp1, pp2));
            }

            return result;
        }

        /// <summary>
        /// Deletes, by stored GUID, every element created for a side that still has a created panel
        /// in the document. A failure on one side is swallowed so the other sides are still
        /// cleared.
        /// </summary>
        private static void RemovePanelsForUpdate(HostSplitM roofM)
        {
            if (!roofM.HostInfoPersistance?.HostSides.IsNullOrEmptyIList() == true)
            {
                foreach (var hs in roofM.HostInfoPersistance.HostSides)
                {
                    try
                    {
                        if (hs.ContainsAnyCreatedPanel(roofM.DocH.Doc))
                        {
                            foreach (var sp in hs.SidePanels)
                            {
                                DocumentUtils.DeleteElement(roofM.DocH.Doc, sp.CreatedElementGUID);
                            }
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Turns the new instance about an axis through lp along the cross product of its facing
        /// and hand vectors until it lines up with the original. Facing is compared first and hand
        /// only when facing already matches.
        /// </summary>
        public static void CorrectRotation(
            HostOpening ho,
            FamilyInstance newFamilyInstance,
            XYZ lp,
            FamilyInstance opening)
        {
            XYZ openingFacingOrientation = opening.FacingOrientation;
            // When the host opening carries an applied transform, the original orientations are
            // mapped through it so both instances are compared in the same coordinates.
            if (ho.AppliedTransform != null)
            {
                openingFacingOrientation = ho.AppliedTransform.OfVector(openingFacingOrientation);
            }


            XYZ openingHandOrientation = opening.HandOrientation;
            if (ho.AppliedTransform != null)
            {
                openingHandOrientation = ho.AppliedTransform.OfVector(openingHandOrientation);
            }

            double angleRotateRemaked = 0;
            XYZ newFacingOrientation = newFamilyInstance.FacingOrientation;
            XYZ newHandOrientation = newFamilyInstance.HandOrientation;
            XYZ zComputed = newFacingOrientation.CrossProduct(newHandOrientation);

            if (!newFacingOrientation.IsAlmostEqualTo(openingFacingOrientation))
            {
                // The signed angle is measured on the plane normal to zComputed. For example, new
                // facing (1,0,0) and original (0,1,0) with zComputed (0,0,1) give a quarter turn.
                angleRotateRemaked = newFacingOrientation.AngleOnPlaneTo(openingFacingOrientation, zComputed);
            }
            else if (!newHandOrientation.IsAlmostEqualTo(openingHandOrientation))
            {
                angleRotateRemaked = newHandOrientation.AngleOnPlaneTo(openingHandOrientation, zComputed);
            }

            if (!DoubleUtilities.IsDoublesEqual(angleRotateRemaked, 0))
            {
                newFamilyInstance.RotateElement(LineUtils.NewLineUnbound(lp, zComputed), angleRotateRemaked);
            }
        }

        /// <summary>
        /// Reinsert openings into roof
        /// </summary>
        /// <param name="familyInstanceOpenigsForReinsert"></param>
        /// <param name="createdRoof"></param>
        public static void ReinsertInstanceOpenings(List<HostOpening> familyInstanceOpenigsForReinsert,
            FootPrintRoof createdRoof)
        {
            // Each opening is handled on its own and any exception drops only that opening.
            foreach (var fiP in familyInstanceOpenigsForReinsert)
            {
                try
                {
                    FamilyInstance? createdFamilyInstance = null;

                    XYZ lp = fiP.LocationPointTransformed;

                    var opening = fiP.Opening as FamilyInstance;

                    if (opening != null)
                    {
                        // The family type is looked up by symbol and family name in the new roof's
                        // document, and it is copied from the opening's document only when it is
                        // missing there.
                        var type = createdRoof.Document
                            .GetFamilySymbolBySymbolNameAndFamilyName(opening.Symbol.Name, opening.Symbol.Family.Name);

                        if (type == null)
                        {
                            CopyPasteOptions options = new CopyPasteOptions();
                            options.SetDuplicateTypeNamesHandler(new HideAndAcceptDuplicateTypeNamesHandler());
                            var typeId = ElementTransformUtils.CopyElements(
                                opening.Document,
                                new List<ElementId>() { opening.Symbol.Id },
                                createdRoof.Document,
                                Transform.Identity, options);
                            type = CollectorUtils.GetElement(createdRoof.Document, typeId.FirstOrDefault()) as FamilySymbol;
                        }

                        if (type != null)
                        {

                            List<FaceInfo> pFInfos = FaceInfo.GetPlanarFacesInfo(createdRoof, LayerType.Top);

                            // Placement runs only when the new roof has exactly one planar top
                            // face. Roofs with several top faces get no reinserted instances.
                            if (pFInfos.Count == 1 &&
                                !familyInstanceOpenigsForReinsert.IsNullOrEmptyIList())
                            {
                                // The stored location is projected onto that face, and the face's
                                // middle point is used when projection gives no point.
                                XYZ? point1 = pFInfos[0].F.GetPointProjected(lp);
                                if (point1 == null)
                                {
                                    point1 = pFInfos[0].F.GetMiddlePointOfFace();
                                }
                                if (point1 != null)
                                {
                                    // Only work-plane-based and one-level-based hosted families
                                    // are placed; any other placement type leaves the instance
                                    // null.
                                    var placement = opening.Symbol.Family.FamilyPlacementType;
                                    if (placement == FamilyPlacementType.WorkPlaneBased)
                                    {
                                        var reference = pFInfos[0].R;
                                        if (reference != null)
                                        {
                                            createdFamilyInstance = CreateFamilyInstanceUtils.NewFamilyInstance(createdRoof.Document, reference,
                                                point1, new XYZ(0, 0, 0), type);
                                        }
                                    }
                                    else if (placement == FamilyPlacementType.OneLevelBasedHosted)
                                    {
                                        Level level = createdRoof.GetLevel();
                                        createdFamilyInstance = CreateFamilyInstanceUtils.NewFamilyInstance(createdRoof.Document,
                                            point1, type, createdRoof, level, opening.StructuralType);
                                    }

                                    // Regeneration comes before the move and the rotation check,
                                    // which read the new instance's position and orientation
                                    // vectors.
                                    createdRoof.Document.Regenerate();

                                    //move where needed
                                    if (point1.DistanceTo(lp) > 0)
                                    {
                                        // When the face point differs from the stored location,
                                        // the instance is moved by their difference, so it ends at
                                        // the original location.
                                        createdFamilyInstance?.MoveElement(lp - point1, true);
                                    }

                                    //Correct rotation
                                    CorrectRotation(fiP, createdFamilyInstance, lp, opening);

                                    if (createdFamilyInstance != null)
                                    {
                                        ParameterUtilsAc.CopyAllInstanceParameters(fiP.Opening, createdFamilyInstance, true, true, false);
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// Combines inner openings with intersecting openings, adding an intersecting one only when
        /// no listed opening has the same Opening UniqueId. Inner openings come first, and a null
        /// analyzer result counts as empty.
        /// </summary>
        public static List<HostOpening> FindInnerAndIntersectingOpeningsForReinsert(ProfileByVectors pca, List<HostOpening> openings)
        {
            var innerOpenings = ProfileByVectorsAnalyzer.FindInnerOpenings(pca, openings)
                ?? new List<HostOpening>();

            var intersectingOpenings = ProfileByVectorsAnalyzer.FindIntersectingHostOpenings(pca, openings)
                ?? new List<HostOpening>();

            if (!intersectingOpenings.IsNullOrEmptyIList())
            {
                foreach (var op in intersectingOpenings)
                {
                    // Each match is appended to innerOpenings, so this check also drops repeats
                    // within the intersecting list.
                    if (innerOpenings.All(x => x.Opening?.UniqueId != op.Opening.UniqueId))
                    {
                        innerOpenings.Add(op);
                    }
                }
            }

            return innerOpenings;
        }
    }
}
