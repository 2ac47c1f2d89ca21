/*
 * Turns a roof or floor the user picked in the Revit UI, possibly from a linked document, into
 * HostSplitM models and RoofAnalyzer objects. The main path runs from
 * GetRoofAnalyzerOrPromptToSelectIncludindLinked through GetSelectedRoofs to
 * GetMainHostOrPromptToSelectIncludindLinkedStoreOriginalSelectionData. That method reads the
 * persisted HostInfo records and gets the pick from GetOrSelectHostObjectWithPersistance.
 * ExtractOriginalHost then maps each pick back to its original host, since the pick may be a side
 * panel created from that host. Exceptions in the main path are caught and turned into a null
 * result. GetOrPromptToSelectRoof is a separate path that builds models only for footprint roofs.
 */
using Ac.Mui;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.SplitExtentions.Models;
using BelveTra.SplitExtentions.Persistance.Schemas;
using BelveTra.SplitExtentions.Selection.SelectionFilters;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BelveTra.SplitExtentions.Utilities
{
    public class HostSplitMUtils
    {
        /// <summary>
        /// Returns null when the selection helper yields nothing; otherwise returns a list, which
        /// is empty when no selected host is a FootPrintRoof or every model comes back null.
        /// </summary>
        public static List<HostSplitM> GetOrPromptToSelectRoof(DocumentContainer docH, HostInfoPersistanceSchema infoPersistance
            , LayoutCurvePersistanceSchema curvePersistanceSchema, LayerType layerType)
        {
            // Select roof
            List<HostAndTransform> selectedHosts = RoofUtilities.GetSelectedOrPromptIncludingLinked(docH.ActiveUiDocument);
            if (!CollectionUtils.IsNullOrEmptyIList(selectedHosts))
            {
                List<HostSplitM> roofs = new List<HostSplitM>();
                foreach (HostAndTransform hostGt in selectedHosts)
                    if (hostGt.Host is FootPrintRoof)
                    {
                        // No face info is passed, and the transform from the selection places a
                        // roof from a linked document into host coordinates.
                        HostSplitM r = RoofToPanelsSplit.CreateRoofHostSplitModel
                            (docH, hostGt.Host  as FootPrintRoof, null, infoPersistance, curvePersistanceSchema, hostGt.T, layerType, false, true);
                        if (r != null)
                            roofs.Add(r);
                    }
                return roofs;
            }
            return null;
        }


        /// <summary>
        /// A preselected element is kept only if its UniqueId is a recorded host GUID or the
        /// CreatedElementGUID of a side panel in any recorded host. If nothing survives, the user
        /// is prompted to pick one face, so the prompt path yields at most one entry.
        /// </summary>
        public static List<HostSplitMSelectionData> GetOrSelectHostObjectWithPersistance(DocumentContainer docH, List<HostInfo> hostInfos
            , BuiltInCategory hostCategory, string message, bool allowPreselected = true, List<string> exludedElementUids = null)
        {
            List<HostSplitMSelectionData> roofs = new List<HostSplitMSelectionData>();
            List<Element> selecteds = new List<Element>();
            if (allowPreselected)
                selecteds =SelectionUtils.GetElementsFromSelection(docH.UiDoc, new List<int>() { (int)hostCategory });
            if (!CollectionUtils.IsEmptyIList(selecteds))
                selecteds.RemoveAll(sr => !hostInfos.Any(x => x.HostGuid == sr.UniqueId) &&
                                          !hostInfos.Any(hI => hI.HostSides.Any(hs => hs.SidePanels.Any(sp => sp.CreatedElementGUID == sr.UniqueId))));
            // This branch also runs whenever allowPreselected is false, because selecteds then
            // stays empty.
            if (selecteds.Count == 0)
            {
                List<Document> allDocs = DocumentUtils.GetAllDocuments(docH.UiDoc.Document);
                // The filter works across the active document and every document returned by
                // GetAllDocuments, so elements in linked files can be picked.
                ISelectionFilter selFilter = new HasHostInfoOrSidePanePersistance(allDocs, LayerType.Simple, hostInfos, hostCategory, exludedElementUids);
                Reference r = SelectionUtils.PromptUserToSelectAndGetReference(docH.UiDoc.Application, ObjectType.Face, selFilter, message);
                if (r != null)
                {
                    Transform t = null;
                    HostObject hostObj = null;
                    PlanarFace face = null;
                    // Roofs and floors resolve a face through different helpers, and both ask for
                    // the Top layer.
                    if (hostCategory == BuiltInCategory.OST_Roofs)
                        face = RoofUtilities.GetFaceAndRoofByReference(allDocs,r, LayerType.Top, out hostObj, out t);
                    else
                    {
                        // Any other category is resolved as a floor; only floors give a face.
                        face = FloorUtils.GetFaceAndFloorByReference(allDocs,r, LayerType.Top, out hostObj, out t);
                    } 
                    // If the resolved host is missing or has another category, nothing is added
                    // and an empty list is returned.
                    if (hostObj != null && hostObj.Category != null && hostObj.Category.Id.IntegerValue == (int)hostCategory)
                        roofs.Add(new HostSplitMSelectionData {
                            Host = hostObj, SelectedFace = face, Transform = t
                        });
                }
            } else
                selecteds.ForEach(r => roofs.Add(new HostSplitMSelectionData() { Host = r as HostObject, SelectedFace = null, Transform = null }));
            return roofs;
        }

        /// <summary>
        /// LayerType.Top is forced on every model before it is analyzed. The analyzer also gets the
        /// models the user actually picked, which are filled in here because GetSelectedRoofs is
        /// called with storeOriginalSelectionData true. Any exception gives null.
        /// </summary>
        public static List<RoofAnalyzer> GetRoofAnalyzerOrPromptToSelectIncludindLinked(UIApplication uiApp, bool showMessageIfOriginalRoofNotFound = false)
        {
            try
            {
                DocumentContainer docH = new DocumentContainer(uiApp);
                List<HostSplitM> selectedRoofs = GetSelectedRoofs(docH, true, showMessageIfOriginalRoofNotFound);
                if (!CollectionUtils.IsNullOrEmptyIList(selectedRoofs))
                {
                    List<RoofAnalyzer> hostAnalyzers = new List<RoofAnalyzer>();
                    foreach (HostSplitM hostModel in selectedRoofs)
                    {
                        hostModel.HostModel.Layer = LayerType.Top;
                        hostAnalyzers.Add(new RoofAnalyzer(hostModel.HostModel, hostModel.SelectedHostInUiWhichLeadedToFormingThisObject.Cast<object>().ToList()));
                    }
                    return hostAnalyzers;
                }
            }
            catch { }
            return null;
        }
        /// <summary>
        /// A roof-specific entry point that builds fresh roof and paneling schemas and a localized
        /// prompt.
        /// </summary>
        public static List<HostSplitM> GetSelectedRoofs(DocumentContainer docH, bool storeOriginalSelectionData = false, bool showMessageIfOriginalRoofNotFound = false)
        {
            return GetMainHostOrPromptToSelectIncludindLinkedStoreOriginalSelectionData(docH,
                HostInfoPersistanceSchema.CreateRoofSplitHostDataSchema(), LayoutCurvePersistanceSchema.CreatePanelingLayoutCurveDataSchema(),
                LayerType.Top, BuiltInCategory.OST_Roofs, Localization.GetString("messageSelectRoof", "Please select roof."), storeOriginalSelectionData, showMessageIfOriginalRoofNotFound);
        }

        /// <summary>
        /// allowPreselected is passed as false, so the user is always prompted. If any single entry
        /// fails to extract, the whole call returns null rather than a partial list.
        /// </summary>
        public static List<HostSplitM> GetMainHostOrPromptToSelectIncludindLinkedStoreOriginalSelectionData(DocumentContainer docH, HostInfoPersistanceSchema infoPersistance, LayoutCurvePersistanceSchema curvePersistanceSchema, LayerType layerType,
        BuiltInCategory hostCategory, string message, bool storeOriginalSelectionData = false, bool showMessageIfOriginalRoofNotFound = false)
        {
            try
            {
                // Host records are read from docH.Doc only, and the filter and the host lookup
                // both use this same list.
                List<HostInfo> hostInfos = infoPersistance.GetAll(docH.Doc);
                List<HostSplitMSelectionData> selectionData = GetOrSelectHostObjectWithPersistance(docH, hostInfos, hostCategory, message
                                                                                         , false, null);
                if (!CollectionUtils.IsNullOrEmptyIList(selectionData))
                {
                    List<HostSplitM> hostSplitModels = new List<HostSplitM>();
                    foreach (HostSplitMSelectionData r in selectionData)
                    {
                        HostSplitM hs = ExtractOriginalHost(docH, r, layerType, hostInfos, infoPersistance, curvePersistanceSchema, storeOriginalSelectionData, showMessageIfOriginalRoofNotFound);
                        if (hs == null)
                            return null;
                        hostSplitModels.Add(hs);
                    }
                    return hostSplitModels;
                }
            }
            catch
            { }
            return null;
        }

        /// <summary>
        /// If r.Host is a side panel recorded under some HostInfo, the model is built for that
        /// record's host. For example, if the user picks panel P listed under host H, panelingHost
        /// becomes H, t becomes H's transform and isSameElement is false. Otherwise the picked
        /// element is itself the host.
        /// </summary>
        public static HostSplitM ExtractOriginalHost(DocumentContainer docH, HostSplitMSelectionData r, LayerType layerType,
                                                    List<HostInfo> hostInfos, HostInfoPersistanceSchema infoPersistance, LayoutCurvePersistanceSchema curvePersistanceSchema,
                                                    bool storeOriginalSelectionData, bool showMessageIfOriginalRoofNotFound = false)
        {
            if (r != null)
            {
                Transform t = r.Transform;
                HostObject panelingHost = r.Host;
                // originalRootf keeps the element the user actually picked, even after
                // panelingHost is swapped for the original host; it is used to build the selection
                // model below.
                HostObject originalRootf = r.Host;


                // This only checks that a match exists; Find below fetches the same first record.
                if (hostInfos.Any(hI => hI.HostSides.Any(hs => hs.SidePanels.Any(sp => sp.CreatedElementGUID == r.Host.UniqueId))))
                {
                    // Cleared first, so an unresolved HostGuid leaves panelingHost null instead of
                    // the panel.
                    panelingHost = null;
                    HostInfo roofInfo = hostInfos.Find(hI => hI.HostSides.Any(hs => hs.SidePanels.Any(sp => sp.CreatedElementGUID == r.Host.UniqueId)));
                    if (roofInfo != null)
                    {
                        Transform originalHostTransform = null;
                        // The transform comes back by ref, so a host found in a linked document
                        // carries its own placement rather than the panel's.
                        panelingHost = docH.GetElement(roofInfo.HostGuid, ref originalHostTransform) as HostObject;
                        t = originalHostTransform;
                    }
                }
                // Without the flag, a missing original host falls through silently to the final
                // return null.
                if (panelingHost == null && showMessageIfOriginalRoofNotFound)
                {
                    MessageBoxUtilities.ShowMessage1(Localization.GetString("messageOriginalRoofNotFound"), MessageBoxIcon.Error, true, false);
                    return null;
                }
                if (panelingHost != null)
                {
                    // The main model uses the resolved host with no face info and t, which is the
                    // host's transform after a swap.
                    HostSplitM host = HostSplitM.Create(docH, panelingHost, null, infoPersistance, curvePersistanceSchema, t, layerType, false, true);
                    if (host != null)
                    {
                        if (storeOriginalSelectionData)
                        {
                            // True when the user picked the host itself rather than one of its
                            // created panels.
                            bool isSameElement = r.Host.UniqueId == panelingHost.UniqueId;
                            if (isSameElement)
                            {
                                // A direct pick must come with a face, because the face info below
                                // is built from it.
                                if (r.SelectedFace == null)
                                {
                                    MessageBoxUtilities.ShowMessage1(Localization.GetString("globalMessageSelectOnlyTopFaces"), MessageBoxIcon.Error, true, false);
                                    return null;
                                }
                            }
                            LayerType layer = layerType;
                            FaceInfo fi = null;
                            if (isSameElement)
                            {
                                // For a direct pick, the model is built with the Simple layer and
                                // an explicit face; for a panel pick, the requested layer is kept
                                // and no face is given.
                                layer = LayerType.Simple;
                                fi = new FaceInfo(r.SelectedFace, r.SelectedFace.Reference, r.Host, r.Transform);
                            }
                            // This second model is always built from the element the user picked,
                            // using the selection's own transform.
                            HostSplitM wasCreatedFromHost = HostSplitM.Create(docH, originalRootf, fi, infoPersistance, curvePersistanceSchema, r.Transform, layer, false, true);
                            host.SelectedHostInUiWhichLeadedToFormingThisObject = new List<HostSplitM> { wasCreatedFromHost };
                            if (isSameElement)
                            {
                                // If the model built from the picked face does not report the
                                // requested layer, the pick is rejected as not being a top face.
                                if (wasCreatedFromHost.HostModel.Layer != layerType)
                                {
                                    MessageBoxUtilities.ShowMessage1(Localization.GetString("globalMessageSelectOnlyTopFaces"), MessageBoxIcon.Error, true, false);
                                    return null;
                                }
                            }
                        }
                        return host;
                    }
                }
            }
            return null;
        }

    }
}
