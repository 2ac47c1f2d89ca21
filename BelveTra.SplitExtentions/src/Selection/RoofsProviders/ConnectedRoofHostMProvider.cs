/*
 * Lets the user pick roofs, turns each pick into an original split-host model, and collects
 * connection data between those hosts. Roof info stored in the document is read once and reused
 * for both selection prompts and for building the host models. If exactly one roof was picked, a
 * second prompt asks for a connected roof. That prompt hides the first roof, its original host and
 * every panel recorded on its sides. Pairs of hosts then go to
 * `ConnectionInfoBetweenHostsProvider`, and all returned entries are gathered into one list.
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
using BelveTra.SplitExtentions.Utilities;

namespace BelveTra.SplitExtentions.Selection.RoofsProviders
{
    public class ConnectedRoofHostMProvider : IProvider<List<ConnectedHostSplitModels>>
    {
        private DocumentContainer _docH;
        private string _messageSelectPrimary ;
        private string _messageSelectSecondaryConnected;
        private HostInfoPersistanceSchema _hostInfoPersistance;
        private LayoutCurvePersistanceSchema _curvePersistanceSchema;
        private IValueProvider<ConnectedHostSplitModels, List<ConnectedHostSplitModels>> _connectionInfoBetweenProvider;
        /// <summary>
        /// The layer type and the roof category are used by both selection calls and by both ways
        /// of building a host model in `ExtractOriginalHost`.
        /// </summary>
        private LayerType _layerType = LayerType.Roof;
        private BuiltInCategory _hostBic = BuiltInCategory.OST_Roofs;
        private string _actionTitle;
        private IMessageDialogService _messageDialogService;

        public ConnectedRoofHostMProvider(DocumentContainer docH, string actionTitle)
        {
            _docH = docH;
            _messageSelectPrimary = Localization.GetString("messageSelectRoof", "Please select roof.");
            _messageSelectSecondaryConnected = Localization.GetString("messageSelectConnectedRoof", "Please select connected roof");

            _hostInfoPersistance = HostInfoPersistanceSchema.CreateRoofSplitHostDataSchema();
            _curvePersistanceSchema = LayoutCurvePersistanceSchema.CreatePanelingLayoutCurveDataSchema();
            // A single connection provider is reused for every host pair examined in `Provide`.
            _connectionInfoBetweenProvider = new ConnectionInfoBetweenHostsProvider(_docH);
            _actionTitle = actionTitle;
            _messageDialogService = new MessageDialogService();
        }

        public List<ConnectedHostSplitModels> Provide()
        {
            var res = new List<ConnectedHostSplitModels>();

            try
            {
                // These stored host records are passed to both selection calls and to every
                // extraction, so the picks and the models built from them use the same data.
                var hostInfos = _hostInfoPersistance.GetAll(_docH.Doc);
                var roofs = HostSplitMUtils.GetOrSelectHostObjectWithPersistance(_docH, hostInfos, _hostBic, _messageSelectPrimary, false, null);

                if (!CollectionUtils.IsNullOrEmptyIList(roofs))
                {
                    var mainRoofs = new List<HostSplitM>();
                    // Each pick becomes a `HostSplitM` appended to `mainRoofs`. A pick that cannot
                    // be turned into a model adds nothing, so `mainRoofs` can be shorter than
                    // `roofs`.
                    ExtractOriginalHost(roofs, hostInfos, mainRoofs);

                    if (!CollectionUtils.IsNullOrEmptyIList(mainRoofs))
                    {
                        // The test is on the number of picks, not on the number of models built. A
                        // single pick, even if it expanded to several hosts, triggers the prompt
                        // for a connected roof.
                        if (roofs.Count == 1)
                        {
                            // The IDs to hide from the second prompt are the picked element
                            // itself, its resolved original host, and all panel GUIDs recorded on
                            // the host's sides.
                            var ignored = roofs.Select(x => x.Host.UniqueId).ToList();
                            ignored.AddRange(mainRoofs.Select(x => x.HostModel.HostElement.UniqueId).ToList());
                            foreach (var mainRoof in mainRoofs)
                            {
                                if (mainRoof.HostInfoPersistance != null && !CollectionUtils.IsNullOrEmptyIList(mainRoof.HostInfoPersistance.HostSides))
                                {
                                    foreach (var hostSide in mainRoof.HostInfoPersistance.HostSides)
                                    {
                                        if (!CollectionUtils.IsNullOrEmptyIList(hostSide.AllCreatedPanelsGuids))
                                            ignored.AddRange(hostSide.AllCreatedPanelsGuids);
                                    }
                                }
                            }
                            // The second pick is appended to the same `mainRoofs` list, so the
                            // first roof keeps index 0.
                            roofs = HostSplitMUtils.GetOrSelectHostObjectWithPersistance(_docH, hostInfos, _hostBic, _messageSelectSecondaryConnected, false, ignored);

                            if (!CollectionUtils.IsNullOrEmptyIList(roofs))
                                ExtractOriginalHost(roofs, hostInfos, mainRoofs);
                        }

                        // With fewer than two hosts, no pair is formed and the result stays empty
                        // without any dialog.
                        if (mainRoofs.Count > 1)
                        {
                            // Once an index is added to `processed`, it is never used again. With
                            // three hosts, i = 0 pairs with j = 1 and then j = 2, which marks
                            // every index. Only the pairs (0,1) and (0,2) are evaluated, so the
                            // first host is compared with each of the others but those others are
                            // not compared with one another.
                            var processed = new List<int>();
                            for (int i = 0; i < mainRoofs.Count; i++)
                            {
                                if (!processed.Any(x => x == i))
                                {
                                    for (int j = 0; j < mainRoofs.Count; j++)
                                    {
                                        if (!processed.Any(x => x == j))
                                        {
                                            if (i != j)
                                            {
                                                processed.Add(i);
                                                processed.Add(j);

                                                var filaments = _connectionInfoBetweenProvider.Provide(
                                                    new ConnectedHostSplitModels() 
                                                    { 
                                                        HostSplitM1 = mainRoofs[i], 
                                                        HostSplitM2 = mainRoofs[j] 
                                                    });

                                                if (!CollectionUtils.IsNullOrEmptyIList(filaments))
                                                {
                                                    res.AddRange(filaments);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // The error dialog appears only when at least two hosts were compared
                            // and no pair produced connection data.
                            if (CollectionUtils.IsNullOrEmptyIList(res))
                            {
                                _messageDialogService?.ShowOkDialog(_actionTitle,
                                Localization.GetString("messageNoCommonEdgeFoundBetweenRoofs"),
                                 MessageDialogResult.Error);
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            // Exceptions are swallowed above, so the caller gets the entries gathered before the
            // failure, or an empty list.
            return res;
        }

        /// <summary>
        /// Appends one host model per pick to `mainRoofs`, which may already hold models from an
        /// earlier selection.
        /// </summary>
        private void ExtractOriginalHost(List<HostSplitMSelectionData> roofs, List<HostInfo> hostInfos, List<HostSplitM> mainRoofs)
        {
            foreach (var roof in roofs)
            {
                var mainRoof = HostSplitMUtils.ExtractOriginalHost(_docH, roof, _layerType, hostInfos, _hostInfoPersistance, _curvePersistanceSchema, true, false);
                // An extracted original is added only if no host with the same `UniqueId` is
                // already in the list.
                if (mainRoof != null && !mainRoofs.Any(x => x.HostModel.HostElement.UniqueId == mainRoof.HostModel.HostElement.UniqueId))
                {
                    mainRoofs.Add(mainRoof);
                }
                else
                {
                    // When extraction returns null or a duplicate, a model is built straight from
                    // the picked element and its transform. This fallback is added without the
                    // `UniqueId` check.
                    var mainRoofHostExtracted = HostSplitM.Create(_docH, roof.Host, null, _hostInfoPersistance,
                            _curvePersistanceSchema, roof.Transform, _layerType, false, true, true);
                    if (mainRoofHostExtracted != null)
                        mainRoofs.Add(mainRoofHostExtracted);
                }
            }
        }
    }
}
