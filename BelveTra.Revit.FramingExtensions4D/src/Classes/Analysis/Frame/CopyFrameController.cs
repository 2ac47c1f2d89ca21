/*
 * Handles the assemblies around copying one frame to several hosts. Before copying it collects the
 * assemblies on the source and destination hosts, records the host of whichever assembly counts as
 * main by its owning views, and disassembles the rest. After copying it passes every affected host
 * to a callback, main host first, so assemblies can be built again. BeforeCopyOperation must run
 * first, because it stores the source, destinations and main host id that AfterCopyOperation
 * reads, and AfterCopy is called once per destination between the two. Each public method returns
 * Succeeded even when it catches an exception inside.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame
{
    public class CopyFrameController
    {
        private readonly UIDocument _uiDoc;
        private List<BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.ProfileComparison.ProfileComparerData> _destinations;
        private BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.ProfileComparison.ProfileComparerData _source;
        /// <summary>
        /// Taken from the global state when the controller is constructed; AfterCopyOperation calls
        /// it with the collected host list, main host first.
        /// </summary>
        private System.Func<List<BelveTra.Revit.FramingExtensions4D.Classes.Selection.WallAndFrames>, Result> _createAssemblyCallback = GLOBAL_STATE.CreateAssemblyCalback;

        // if IsNullOrInvalid means we didnt need to reset assembly scenario
        private ElementId _hostIdOfMainAssemblie = ElementId.InvalidElementId;

        public CopyFrameController(UIDocument uiDoc)
        {
            this._uiDoc = uiDoc;
        }
        /// <summary>
        /// Stores its arguments for AfterCopyOperation, then gathers the assemblies of all
        /// destination hosts plus the source host. When the source's assembly is the main one, its
        /// main element id is recorded and that assembly is updated in place instead of being
        /// disassembled. Otherwise the main assembly among all collected ones, if there is one,
        /// supplies the id. Every assembly still in the list is then disassembled.
        /// </summary>
        public Result BeforeCopyOperation(BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.ProfileComparison.ProfileComparerData source, List<BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.ProfileComparison.ProfileComparerData> destinations)
        {
            this._source = source;
            this._destinations = destinations;
            try
            {
                List<AssemblyInstance> sourceAndDestinationsAssemblies = GetAssembliesFromIdenticalHosts(destinations);
                List<AssemblyInstance> sourceHostAssembly = GetAssembliesFromIdenticalHosts(new List<BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.ProfileComparison.ProfileComparerData>() { source });
                // The combined list drives disassembly, while the separate source list is kept to
                // test whether the source owns the main assembly.
                sourceAndDestinationsAssemblies.AddRange(sourceHostAssembly);

                if (sourceHostAssembly.Any() && BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager.FramingAssemblyManagerUtils.IsMainAssemblieByOwningViews(sourceHostAssembly.FirstOrDefault()))
                {
                    _hostIdOfMainAssemblie = BelveTra.ElementUtils.AssemblyUtils.GetMainElementOfAssembly(sourceHostAssembly.FirstOrDefault()).Id;
                    // RemoveAll drops every entry with the source assembly's id, so a destination
                    // that shares that assembly is not disassembled either.
                    sourceAndDestinationsAssemblies.RemoveAll(x => x.Id == sourceHostAssembly.FirstOrDefault().Id);
                    BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.FrameAssemblyUpdater.UpdateFrameAssembly(sourceHostAssembly.FirstOrDefault());
                }
                else if (sourceAndDestinationsAssemblies.Any())
                {
                    AssemblyInstance mainAssemblie = BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager.FramingAssemblyManagerUtils.GetMainAssemblieByOwningViews(sourceAndDestinationsAssemblies);
                    if (mainAssemblie != null)
                    {
                        _hostIdOfMainAssemblie = BelveTra.ElementUtils.AssemblyUtils.GetMainElementOfAssembly(mainAssemblie).Id;
                    }
                }

                sourceAndDestinationsAssemblies.ForEach(x => x.Disassemble());
            }
            catch { }

            // Reached even after a caught exception, so CopyToIdentical always goes on to the copy
            // loop.
            return Result.Succeeded;
        }

        /// <summary>
        /// Per-destination hook called by CopyFrame after each copy. It returns Succeeded without
        /// using its arguments, and CopyFrame reports success only when this returns Succeeded.
        /// </summary>
        public Result AfterCopy(BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.ProfileComparison.ProfileComparerData destination, DataClasses.TotalFrame frame)
        {
            return Result.Succeeded;
        }

        /// <summary>
        /// Does nothing unless BeforeCopyOperation recorded a main host. Otherwise it resolves a
        /// WallAndFrames for every destination and for the source, skips hosts that give null, and
        /// passes the list to the assembly callback.
        /// </summary>
        public Result AfterCopyOperation()
        {
            try
            {
                if (_hostIdOfMainAssemblie != ElementId.InvalidElementId)
                {
                    List<BelveTra.Revit.FramingExtensions4D.Classes.Selection.WallAndFrames> wallAndFramesList = new List<Selection.WallAndFrames>();
                    foreach (BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.ProfileComparison.ProfileComparerData item in this._destinations)
                    {
                        BelveTra.Revit.FramingExtensions4D.Classes.Selection.WallAndFrames newWallAnFrameItem = BelveTra.Revit.FramingExtensions4D.Classes.Selection.WallAndFrames.Get(item.Host);
                        if (newWallAnFrameItem != null)
                        {
                            wallAndFramesList.Add(newWallAnFrameItem);
                        }
                    }
                    BelveTra.Revit.FramingExtensions4D.Classes.Selection.WallAndFrames sourceWallAndFrame = BelveTra.Revit.FramingExtensions4D.Classes.Selection.WallAndFrames.Get(this._source.Host);
                    if (sourceWallAndFrame != null)
                    {
                        wallAndFramesList.Add(sourceWallAndFrame);
                    }

                    if (wallAndFramesList.Any())
                    {
                        if (Ac.ProgressBar.Progress.IsShown)
                        {
                            Ac.ProgressBar.Progress.Hide(true);
                        }

                        // Moves the entry whose parent host is the recorded main host to the
                        // front. With destinations A and B, source S and B as main, [A, B, S]
                        // becomes [B, A, S]. All matching entries are removed, but only the first
                        // one found is put back.
                        BelveTra.Revit.FramingExtensions4D.Classes.Selection.WallAndFrames mainAssemblieFrame = wallAndFramesList.Find(x => x.FrameHost.ParentHost.Id == _hostIdOfMainAssemblie);
                        wallAndFramesList.RemoveAll(x => x.FrameHost.ParentHost.Id == _hostIdOfMainAssemblie);
                        if (mainAssemblieFrame != null)
                        {
                            wallAndFramesList.Insert(0, mainAssemblieFrame);
                        }

                        this._createAssemblyCallback(wallAndFramesList);
                    }

                }
            }
            catch { }
            return Result.Succeeded;
        }

        /// <summary>
        /// Looks up one assembly per host. It uses the direct frame host's assembly id when that id
        /// is valid, and otherwise the assembly found from the host's frames, skipping a null
        /// result. It is also called with a one-item list holding the source. An exception ends the
        /// loop, and the assemblies found so far are returned.
        /// </summary>
        private List<AssemblyInstance> GetAssembliesFromIdenticalHosts(List<BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.ProfileComparison.ProfileComparerData> destinations)
        {
            List<AssemblyInstance> assemblies = new List<AssemblyInstance>();
            try
            {
                foreach (var item in destinations)
                {
                    BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.FramingHost destinationHost = item.Host;
                    if (destinationHost.DirectFrameHost.AssemblyInstanceId != ElementId.InvalidElementId)
                    {
                        assemblies.Add(BelveTra.ElementUtils.CollectorUtils.GetElement(this._uiDoc.Document, destinationHost.DirectFrameHost.AssemblyInstanceId) as AssemblyInstance);
                    }
                    else
                    {
                        //5.0.26 every frame has created assemby - link to its 
                        AssemblyInstance assemblyInstance = BelveTra.Revit.FramingExtensions4D.Classes.Utils.FrameAssemblyUtils.GetAssemblyInstanceFromFrame(BelveTra.Revit.FramingExtensions4D.Classes.Selection.WallAndFrames.Get(destinationHost).Frames, this._uiDoc.Document);
                        if (assemblyInstance != null) assemblies.Add(assemblyInstance);
                    }
                }
            }
            catch { }

            return assemblies;
        }
    }
}
