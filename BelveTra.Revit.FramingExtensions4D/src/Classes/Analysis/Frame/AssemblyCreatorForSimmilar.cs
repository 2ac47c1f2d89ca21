/*
 * Collects framed walls (hosts with their frames) from the user's selection and adds the walls
 * whose profile matches a selected, non-unique host. It sorts them by level and id and hands them
 * to an assembly-creation callback. A matching path takes a selected assembly and disassembles the
 * assemblies of the walls identical to its host. The caller's list of walls is grown in place
 * before it is re-sorted. Any exception along these paths ends in Result.Failed and is not
 * rethrown.
 */
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.SelectionFilter;
using BelveTra.Geometry;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.IdenticalHosts;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.ProfileComparison;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using view = System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame
{
    public class AssemblyCreatorForSimmilar
    {

        /// <summary>
        /// Wires the default callback, FrameAssemblyCreator.CreateAssemblyMock, with a parameter
        /// provider built from the active document. All selection and processing then goes through
        /// the overload below.
        /// </summary>
        public static Result PromptToCreateAssemblyForSimilar(UIApplication uiApp)
        {
            var availableParamProv = SmartDimensionsAvailableParametersProvider.Create(uiApp.ActiveUIDocument.Document);
            return PromptToCreateAssemblyForSimilar(uiApp.ActiveUIDocument,
                new FrameAssemblyCreator(uiApp, availableParamProv).CreateAssemblyMock);
        }

        /// <summary>
        /// Taking the callback as a parameter lets the same selection-and-expansion path feed any
        /// assembly creator. An exception thrown while reading the selection returns Failed before
        /// anything is processed.
        /// </summary>
        public static Result PromptToCreateAssemblyForSimilar(UIDocument uiDoc, Func<List<WallAndFrames>, Result> createAssemblyCallback)
        {
            Result result = Result.Failed;

            try
            {
                List<StudInfo> stOrder;
                var framedHosts = FramedHostObjectSelectionManager.GetHostsAndFramesFromStudOrHost(uiDoc.Document, uiDoc, out stOrder, "", false, true, false, false, false);
                result = CreateAssemblyForSimilar(uiDoc, framedHosts, createAssemblyCallback);
            }
            catch
            {
                return Result.Failed;
            }

            return result;
        }

        /// <summary>
        /// An empty input list skips all work, never calls the callback and returns Failed.
        /// Otherwise the result is whatever the callback returns. Any exception outside the
        /// callback's try/finally is swallowed and also gives Failed.
        /// </summary>
        public static Result CreateAssemblyForSimilar(UIDocument uiDoc, List<WallAndFrames> frameHosts, Func<List<WallAndFrames>, Result> createAssemblyCallback)
        {
            Result result = Result.Failed;

            try
            {
                if (frameHosts.Any())
                {
                    var hosts = frameHosts.Select(x => x.FrameHost).ToList();
                    // Starts as the selected hosts and grows with each match, so it serves as the
                    // set that later matches are checked against. The loop below walks the
                    // unchanged hosts list, so it only visits the hosts that were selected.
                    var simmilarHosts = frameHosts.Select(x => x.FrameHost).ToList();

                    var directFrameHostsToProcess = new List<Element>();

                    foreach (var h in hosts)
                    {
                        // Hosts that the unique-frame filter marks as unique are not searched for
                        // identical walls.
                        if (!UniqueFrameFilter.IsUniqueFrame(h))
                        {
                            var simmilars = FrameHostSameProfileFinder.GetSimmilarHosts(uiDoc, h, FrameHostComaringOptions.GetFindIdenticalOptions());
                            // Drops hosts that are already selected or already found, so a wall is
                            // not added twice, even when it is identical to more than one selected host.
                            var simmilarHostsWithoutAssigned = simmilars.Where(x => simmilarHosts.All(y => y.ParentHost.Id != x.Id)).Cast<HostObject>();
                            var newHostsToProcess = simmilarHostsWithoutAssigned.Select(x => new FramingHost(x)).ToList();
                            simmilarHosts.AddRange(newHostsToProcess);
                            // The direct frame hosts are gathered separately because
                            // WallAndFrames.Get below is built from them.
                            directFrameHostsToProcess.AddRange(newHostsToProcess.Select(x => x.DirectFrameHost));
                        }
                    }

                    foreach (HostObject h in directFrameHostsToProcess)
                    {
                        var wall = WallAndFrames.Get(h);

                        // A matched wall with no frames is not appended, so the callback never
                        // gets a frameless match.
                        if (wall.Frames.Any())
                        {
                            frameHosts.Add(wall);
                        }
                    }

                    // The sorted result replaces the local reference. The caller's original list
                    // already holds the appended walls, but not in this order.
                    frameHosts = frameHosts.SortByLevelAndId();


                    // The finally hides the progress bar whether the callback returns or throws. A
                    // throw is then caught by the outer catch and turns into Failed.
                    try
                    {
                        return createAssemblyCallback(frameHosts);
                    }
                    finally
                    {
                        if (Ac.ProgressBar.Progress.IsShown)
                        {
                            Ac.ProgressBar.Progress.Hide();
                        }
                    }
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Takes one assembly from the current selection or prompts for it, then walks the frame
        /// hosts that assembly holds. Returns Succeeded as soon as any non-null host has been
        /// handled, even if some disassemble calls failed.
        /// </summary>
        public static Result PromptToDisassembleAssemblyForSimilar(UIDocument uiDoc)
        {
            Result transactionResult = Result.Failed;

            try
            {
                ISelectionFilter filter = new BelveTra.ElementUtils.SelectionFilter.ElementCategoryFilter(new BuiltInCategory[] { BuiltInCategory.OST_Assemblies });
                var assembly = SelectionUtils.GetElementFromSelectionOrPrompt(uiDoc.Document, filter, Ac.Mui.Localization.GetString("globalMessageSelectAssembliesToDissaemble"),
                    true) as AssemblyInstance;

                if (assembly != null)
                {
                    var lista = ExtractFrameRelatedDataFromElement.GetFrameHostFromAssemblie(assembly, FrameAssemblyType.Frame);

                    foreach (var l in lista)
                    {
                        if (l != null)
                        {
                            // For a non-unique host, only the assemblies of the similar hosts
                            // found are disassembled. The selected assembly is reached in this
                            // branch only if its own host is among them.
                            if (!UniqueFrameFilter.IsUniqueFrame(l))
                            {
                                var simmilars = FrameHostSameProfileFinder.GetSimmilarHosts(uiDoc, l, FrameHostComaringOptions.GetFindIdenticalOptions());
                                foreach (var s in simmilars)
                                {
                                    try
                                    {
                                        // A similar wall that has no assembly yields null and is
                                        // skipped. Failures are caught per wall, so one bad wall
                                        // does not stop the others.
                                        var simmilarAssembly = FrameAssemblyUtils.GetAssemblyInstanceFromFrame(WallAndFrames.Get(s as HostObject).Frames, uiDoc.Document);
                                        simmilarAssembly?.Disassemble();
                                    }
                                    catch { }
                                }


                            }
                            else
                            {
                                assembly.Disassemble();
                            }


                            // Set for every non-null host whatever the outcome of the disassemble
                            // calls, so it only signals that a host was processed.
                            transactionResult = Result.Succeeded;
                        }

                    }




                }
            }
            catch { }

            return transactionResult;
        }
    }
}
