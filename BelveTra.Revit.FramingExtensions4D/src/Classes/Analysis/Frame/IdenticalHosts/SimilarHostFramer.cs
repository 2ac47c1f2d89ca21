/*
 * Frames one host the user picks with a Frame layer, then copies the resulting main frame onto
 * similar hosts. PromptToFrameIdentical narrows the pick to a single host, builds a framer and
 * calls Frame. Frame runs the secondary-assembly check, then the two-layer framing delegate, then
 * the unique-frame check. It then wraps the host's main frame in a WallAndFrames and hands it to
 * CopyFramesToSimilar. Exceptions are swallowed, and each method returns the result it had set so
 * far, which is Cancelled by default.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Actions;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.IdenticalHosts
{
    public class SimilarHostFramer
    {
        /// <summary>
        /// Bound once in the constructor to MultiHostFramingService.FrameHostObjectsTwoLayers. It
        /// takes the hosts, then a first and a second layer type, and returns a Revit Result.
        /// </summary>
        readonly Func<List<FramingHost>, FrameLayerType, FrameLayerType, Result> _frameHostObjectsTwoLayers;
        readonly UIDocument _uidoc;

        public SimilarHostFramer(UIDocument uiDoc)
        {
            _uidoc = uiDoc;
            // A new service is created for each framer, and the delegate keeps that instance alive
            // for the framer's lifetime.
            _frameHostObjectsTwoLayers = new MultiHostFramingService(uiDoc).FrameHostObjectsTwoLayers;
        }

        public static Result PromptToFrameIdentical
            (UIDocument uiDoc
            , string progresCaption
            )
        {
            var result = Result.Cancelled;
            try
            {
                var hosts = FramedHostObjectSelectionManager.PrompToSelectHostObjects(uiDoc);
                // The selection is cleared straight after the first prompt, so the second prompt
                // starts from an empty selection.
                SelectionUtils.ClearSelection(uiDoc);

                if (hosts.Any())
                {
                    // When the first prompt returns several hosts, the user is asked for one host,
                    // which replaces the earlier selection. An empty pick leaves it and cancels.
                    if (hosts.Count > 1)
                    {
                        var host2 = FramedHostObjectSelectionManager.PrompToSelectHostObject(uiDoc);

                        if (host2 != null)
                        {
                            hosts.Clear();
                            hosts.Add(host2);
                        }
                    }

                    // This is reached with more than one host only when the second pick returned
                    // null; that case ends as Cancelled.
                    if (hosts.Count == 1)
                    {
                        var framer = new SimilarHostFramer(uiDoc);
                        result = framer.Frame(new FramingHost(hosts.FirstOrDefault()), progresCaption);
                    }
                    else
                    {
                        result = Result.Cancelled;
                    }
                }
                else
                {
                    result = Result.Cancelled;
                }
            }
            catch
            {
            }
            return result;
        }

        public Result Frame
            (FramingHost selectedHost
            , string copyToSimilarProgressCaption
            )
        {
            var result = Result.Cancelled;
            try
            {
                // For a frame in a secondary assembly, the check shows a message and returns
                // false, so nothing is framed and the result stays Cancelled.
                if (UniqueFrameFilter.IsCommandAllowedToProceedMainSecondaryAssemblySituation(selectedHost))
                {
                    // Only the Frame layer is named; the second layer argument is
                    // FrameLayerType.INVALID.
                    result = _frameHostObjectsTwoLayers(new List<FramingHost> { selectedHost }, FrameLayerType.Frame, FrameLayerType.INVALID);

                    if (result == Result.Succeeded)
                    {
                        // This check runs after framing. A host flagged as a unique frame is
                        // therefore framed but not copied, and the method returns Succeeded.
                        if (UniqueFrameFilter.IsCommandAllowedToProceed(selectedHost))
                        {
                            var frame = selectedHost.GetMainFrame();
                            // With no main frame, there is nothing to copy and the framing result,
                            // Succeeded, is returned.
                            if (frame != null)
                            {
                                var wallAndFrames = new WallAndFrames(selectedHost);
                                wallAndFrames.AddFrame(frame);

                                // The copy result replaces the framing result as the method's
                                // return value.
                                return CopyFramesToSimilar.CopyToSimilar(wallAndFrames, _uidoc, copyToSimilarProgressCaption, CopyFrameOptions.GetDefaultOptions(_uidoc));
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
    }
}
