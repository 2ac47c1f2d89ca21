/*
 * Frames the host elements of each selected assembly and adds the generated framing back into the
 * assembly. FrameAssemlies takes assemblies from the selection or a prompt and groups them into
 * main assemblies with their copies. For each group it frames only the main assembly's hosts,
 * through the two-layer service bound in the constructor. It then adds the new members to the main
 * assembly, persists its configuration, calls CommitAndStartAgain on the shared transaction and
 * tells the assembly manager that the main assembly changed. Groups finished before a cancel or an
 * error have already passed through CommitAndStartAgain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.MainAssembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Services.Frame
{
    public class AssemblyFramer
    {
        private readonly UIDocument _uiDoc;
        /// <summary>
        /// Bound once to FrameHostObjectsTwoLayers; each call passes the two layer types that the
        /// service should build.
        /// </summary>
        private readonly Func<List<FramingHost>, BelveTra.Revit.FramingExtensions4D.Frame.Layers.FrameLayerType, BelveTra.Revit.FramingExtensions4D.Frame.Layers.FrameLayerType, Result> _frameHostObject;
        /// <summary>
        /// Shared with every FrameAssemblyManager, and committed and restarted after each group.
        /// </summary>
        private readonly Transaction _tr;

        public AssemblyFramer(UIDocument uiDoc, Transaction tr)
        {
            _uiDoc = uiDoc;
            _frameHostObject = new MultiHostFramingService(uiDoc).FrameHostObjectsTwoLayers;
            _tr = tr;
        }

        public Result FrameAssemlies()
        {
            try
            {
                var assemblies = GetSelected();
                if (assemblies.Any())
                {
                    // Copies are not framed directly; only the main assembly of each group is
                    // processed below.
                    var mainAssembliesAndCopies = MainAssemblyAndCopiesUtils.GroupAssemblyInstancesFraming(assemblies);

                    foreach (var mainAssemblyAndCopies in mainAssembliesAndCopies)
                    {
                        var frameHostObjects = FrameAssemblyUtils.GetFrameHostFromAssemblyMembers(mainAssemblyAndCopies.MainAssemblie);

                        var frameObjectHosts = frameHostObjects.Select(x => new FramingHost(x)).ToList();

                        // Created before framing runs, but notified through MainAssemblyChanged
                        // only after the commit.
                        var frameAssemblyManager =
                            new Manager.Frame.FrameAssemblyManager(mainAssemblyAndCopies, _tr);

                        // Frame is passed as the first layer and INVALID as the second. Only
                        // Cancelled stops the loop; any other result, including Failed, goes on to
                        // member collection.
                        var framingResult = _frameHostObject.Invoke(frameObjectHosts,
                            BelveTra.Revit.FramingExtensions4D.Frame.Layers.FrameLayerType.Frame, BelveTra.Revit.FramingExtensions4D.Frame.Layers.FrameLayerType.INVALID);

                        if(framingResult == Result.Cancelled)
                            return framingResult;
                        
                        // Members are read back from the wrapped hosts after framing, not taken
                        // from the framing result.
                        var generatedMembers = frameObjectHosts.SelectMany(fh => Utils.FrameAssemblyUtilities.GetAllFrameElementsAsInFramingAssembly(fh, true))
                            .ToList();

                        var assembly = mainAssemblyAndCopies.MainAssemblie;

                        // Passed by ref, so assembly may refer to a different instance afterwards;
                        // the persisted info below uses that value.
                        AssemblyUtils.AddMembers(ref assembly, generatedMembers);

                        BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Persistance.FrameAssemblyInfo.PeristStatic(assembly,
                            assembly.Get().AssemblyConfiguration);

                        // The added members and persisted info are committed before the view
                        // refresh and the manager notification.
                        _tr.CommitAndStartAgain();

                        DocumentRefreshUtils.RefreshActiveView(_uiDoc);

                        frameAssemblyManager.MainAssemblyChanged();

                        // Checked once per group, after its commit, so stopping here leaves every
                        // finished group in place.
                        if (Ac.ProgressBar.Progress.IsShown && Ac.ProgressBar.Progress.WasTerminatedByUser)
                            return Result.Cancelled;
                        else
                            DocumentRefreshUtils.RefreshActiveView(_uiDoc);
                    }
                }
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // Revit raises this exception when the user aborts an interactive operation such
                // as a pick, so it maps to Cancelled and shows no error dialog.
                return Result.Cancelled;
            }
            catch (Exception ex)
            {
                TaskDialog.Show("Error", ex.Message);
                return Result.Failed;
            }

            // Also reached when nothing is selected, so Succeeded does not prove anything was
            // framed.
            return Result.Succeeded;
        }
        
        
        /// <summary>
        /// Cast throws if the helper returns anything that is not an AssemblyInstance; that
        /// exception reaches the general catch and gives Failed.
        /// </summary>
        private List<Autodesk.Revit.DB.AssemblyInstance> GetSelected()
        {
            var filter = new FrameHostAssemblySelectionFilter();

            var selectedAssemblies =
                SelectionUtils.GetSelectedElementsOrPrompt(_uiDoc, filter,
                    Ac.Mui.Localization.GetString("messageSelectFrameAssembly"));

            var frameHosts = selectedAssemblies.Cast<Autodesk.Revit.DB.AssemblyInstance>().ToList();

            return frameHosts;
        }
    }
}
