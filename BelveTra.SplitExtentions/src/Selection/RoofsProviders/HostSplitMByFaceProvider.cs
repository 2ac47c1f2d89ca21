/*
 * Prompts the user to pick a roof face and builds a HostSplitM from it, one pick per Provide call.
 * After each successful pick, the face's guid and the face itself are added to lists that the
 * selection filter receives on later calls, so repeated calls on one instance share that state.
 * The picked reference is resolved across all documents into a planar face, its host and a
 * transform, on the configured layer, which is Top. A cancelled pick, a host that is not a roof, a
 * missing face or any exception returns null.
 */
using BelveTra.Common.Filtering.Implementations;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.SplitExtentions.Models;
using BelveTra.SplitExtentions.Persistance.Schemas;
using BelveTra.SplitExtentions.Utilities;
using Ac.Mui;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;

namespace BelveTra.SplitExtentions.Selection.RoofsProviders
{
    public class HostSplitMByFaceProvider : IProviderWithMessage<HostSplitM>
    {
        private LayerType _layerType = LayerType.Top;
        private BuiltInCategory _hostBic = BuiltInCategory.OST_Roofs;
        private List<string> _selectedReferencesGuids = new List<string>();
        private List<Face> _selectedFaces = new List<Face>();

        private DocumentContainer _docH;
        private HostInfoPersistanceSchema _hostInfoPersistance;
        private LayoutCurvePersistanceSchema _curvePersistanceSchema;
        public string Message { get; set; }
        public HostSplitMByFaceProvider(DocumentContainer docH, HostInfoPersistanceSchema hostInfoPersistance, LayoutCurvePersistanceSchema curvePersistanceSchema)
        {
            _docH = docH;
            // Message is a public property, so a caller can replace this localized prompt before
            // calling Provide.
            Message = Localization.GetString("messageSelectRoofFace", "Please select roof face");
            _hostInfoPersistance = hostInfoPersistance;
            _curvePersistanceSchema = curvePersistanceSchema;
        }

        public HostSplitM Provide()
        {
            HostSplitM chm = null;
            try
            {
                // The selection filter gets the same list instances that are appended to below, so
                // faces picked earlier are passed into every later prompt.
                ISelectionFilter selFilter = new RoofFaceSelectionFilter(_docH.AllDocuments, _layerType, null, _selectedReferencesGuids, _selectedFaces);
                Reference pickedReference = SelectionUtils.PromptUserToSelectAndGetReference(_docH.UiApp, ObjectType.Face, selFilter, Message);
                if (pickedReference != null)
                {
                    Transform transform = null;
                    HostObject hostElement = null;
                    PlanarFace faceRoof = RoofUtilities.GetFaceAndRoofByReference(_docH.AllDocuments, pickedReference, _layerType, out hostElement, out transform);

                    // The category check compares the host's integer category id with OST_Roofs.
                    // Any other category, or a missing face, leaves the result null and adds
                    // nothing to the lists.
                    if (hostElement != null && hostElement.Category != null && hostElement.Category.Id.IntegerValue == (int)_hostBic && faceRoof != null)
                    {
                        var fiHost1 = new FaceInfo(faceRoof, pickedReference, hostElement, transform);
                        chm = HostSplitM.Create(_docH, hostElement as RoofBase, fiHost1, _hostInfoPersistance, _curvePersistanceSchema, transform, _layerType);
                        _selectedReferencesGuids.Add(chm.HostModel.SelectedFace.Guid);
                        _selectedFaces.Add(fiHost1.F);
                    }
                }
            }
            catch (Exception)
            {
            }
            return chm;
        }
    }
}
