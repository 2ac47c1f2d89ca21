/*
 * Asks the user to pick two roof faces through a single face-based picker, changing the prompt
 * before the second pick. The shared edge is first looked up as a full common edge between the two
 * faces. Failing that, it becomes the longest edge of one face lying on an edge of the other,
 * marked as a partial connection. When an edge is found, both picks are resolved to their original
 * hosts and returned as one connection entry. Otherwise an error dialog is shown and the list
 * stays empty.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.SplitExtentions.Models;
using BelveTra.SplitExtentions.Persistance.Schemas;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.HostModel;
using BelveTra.Geometry;
using BelveTra.CommonControls.UI.DialogService;
using BelveTra.Utilities;
using System.Collections.Generic;
using System;
using System.Linq;
using Ac.Mui;

namespace BelveTra.SplitExtentions.Selection.RoofsProviders
{
    public class ConnectedRoofsFacesProvider : IProvider<List<ConnectedHostSplitModels>>
    {
        private DocumentContainer _docH;
        private string _messageSelectPrimary ;
        private string _messageSelectSecondaryConnected;
        private HostInfoPersistanceSchema _hostInfoPersistance;
        private LayoutCurvePersistanceSchema _curvePersistanceSchema;
        private IProviderWithMessage<HostSplitM> _hostSplitMProvider;
        private IValueProvider<ConnectedHostSplitModels, List<ConnectedHostSplitModels>> _connectionInfoBetweenProvider;
        private LayerType _layerType = LayerType.Roof;
        private BuiltInCategory _hostBic = BuiltInCategory.OST_Roofs;
        private string _actionTitle;
        private IMessageDialogService _messageDialogService;
        private IValueProvider<HostSplitM, HostSplitM> _originalHostSplitMProvider;

        public ConnectedRoofsFacesProvider(DocumentContainer docH, string actionTitle)
        {
            _docH = docH;
            _hostInfoPersistance = HostInfoPersistanceSchema.CreateRoofSplitHostDataSchema();
            _curvePersistanceSchema = LayoutCurvePersistanceSchema.CreatePanelingLayoutCurveDataSchema();
            // One picker instance serves both selections, so the prompt change made between the
            // picks reaches the second call.
            _hostSplitMProvider = new HostSplitMByFaceProvider(_docH, _hostInfoPersistance, _curvePersistanceSchema);
            _messageSelectPrimary = Localization.GetString("messageSelectRoofFace", "Please select roof face");
            _messageSelectSecondaryConnected = Localization.GetString("messageSelectConnectedRoofFace", "Please select connected roof face");

            _connectionInfoBetweenProvider = new ConnectionInfoBetweenHostsProvider(_docH);
            _originalHostSplitMProvider = new OriginalHostSplitMProvider(_docH, _hostInfoPersistance, _curvePersistanceSchema);

            _actionTitle = actionTitle;
            _messageDialogService = new MessageDialogService();
        }

        public List<ConnectedHostSplitModels> Provide()
        {
            List<ConnectedHostSplitModels> res = new List<ConnectedHostSplitModels>();
            try
            {
                // A null result from either pick ends the method with an empty list and no dialog.
                var roof = _hostSplitMProvider.Provide();
                if (roof != null)
                {
                    // The picker keeps this message, so the second call asks for the connected
                    // face.
                    _hostSplitMProvider.Message = _messageSelectSecondaryConnected;
                    var roof2 = _hostSplitMProvider.Provide();

                    if (roof2 != null)
                    {
                        var face1 = roof.HostModel.SelectedFace;
                        var face2 = roof2.HostModel.SelectedFace;

                        // Starts as a full connection and is downgraded to partial only when the
                        // common edge comes from the overlap search below.
                        var connectionType = CurvesConnectionType.Full;
                        var connectionCurve = FaceInfo.GetConnectionEdge(face1.FaceI, face2.FaceI)?.AsCurve();
                        if (connectionCurve == null)
                        {
                            // Keeps face1 edges that lie on some face2 edge within a tolerance of
                            // 0.001. If none match, the test is repeated with the faces swapped.
                            var commonCurves = face1.FaceI.EdgesAllAsCurves.FindAll(e1 =>
                                face2.FaceI.EdgesAllAsCurves.Any(e2 => CurveUtils.IsOnCurve(e1, e2, 0.001)));
                            if (CollectionUtils.IsNullOrEmptyIList(commonCurves))
                            {
                                commonCurves = face2.FaceI.EdgesAllAsCurves.FindAll(e1 =>
                                    face1.FaceI.EdgesAllAsCurves.Any(e2 => CurveUtils.IsOnCurve(e1, e2, 0.001)));
                            }

                            // The longest overlapping edge is used. For lengths 2.0 and 5.5, the
                            // 5.5 edge wins, and an empty list gives null.
                            connectionCurve = commonCurves != null
                                ? commonCurves.OrderBy(c => c.ApproximateLength).LastOrDefault()
                                : null;
                            if (connectionCurve != null)
                                connectionType = CurvesConnectionType.Partial;
                        }
                            
                        if (connectionCurve != null)
                        {
                            // The faces were read from the picked models before they are replaced
                            // by their originals, so the entry keeps the faces the user actually
                            // clicked.
                            roof = _originalHostSplitMProvider.Provide(roof);
                            roof2 = _originalHostSplitMProvider.Provide(roof2);

                            res.Add(new ConnectedHostSplitModels() 
                            { 
                                ConnectionType = connectionType, 
                                ConnectionCurve = connectionCurve, 
                                ConnectionFace1 = face1, 
                                ConnectionFace2 = face2, 
                                HostSplitM1 = roof,
                                HostSplitM2 = roof2});
                        }
                        else
                        {
                            // Shown only when both faces were picked but neither search found a
                            // shared edge.
                            _messageDialogService?.ShowOkDialog(_actionTitle,
                                Localization.GetString("messageNoCommonEdgeFoundBetweenFaces"),
                                 MessageDialogResult.Error);
                        }
                    }
                }
            }
            catch (Exception) {}

            // Holds at most one entry. Exceptions are swallowed, so a failure returns an empty
            // list.
            return res;
        }
    }
}
