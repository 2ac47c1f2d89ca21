/*
 * Updates existing framed-part assemblies so that their members, their name and their stored type
 * data match the current frame beams and parts. The public static entry gets the assemblies behind
 * the framed-part hosts in the active document and sorts them by level and id. It then creates one
 * updater per assembly and calls the base Update on each one. All updaters share a single
 * configuration system and a single parameter provider. A progress bar with a cancel button wraps
 * the loop, and the error logger is reset before the loop and reported in the finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using Ac.ProgressBar;
using BelveTra.Revit.Extentions.GravityPoint;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Members;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Forms.AssemblyErrorReport;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Parts
{
    public class PartAssemblyUpdater : FrameAssemblyUpdater
    {
        /// <summary>
        /// The tagging manager is not passed to the base constructor; it is stored separately in
        /// _taggingManager.
        /// </summary>
        public PartAssemblyUpdater(MultiHostAssemblyInstanceInfo assemblyWithFrames, UIApplication uiApp, FrameAssemblyConfigurationSystem assemblyConfigurationSystem, ISmartDimensionsAvailableParameterFilters documentParametersProvider, ISmartTags taggingManager = null) : base(assemblyWithFrames, uiApp, assemblyConfigurationSystem, documentParametersProvider)
        {
            _taggingManager = taggingManager;
        }
        /// <summary>
        /// Any exception from selection or sorting is swallowed. assemblies then keeps its last
        /// assigned value, which is null if the first call threw, and the overload below does
        /// nothing for null.
        /// </summary>
        public static Result UpdateAssembly(UIApplication uiApp, ISmartTags taggingManager = null)
        {
            List<MultiHostAssemblyInstanceInfo> assemblies = null;
            try
            {
                assemblies = FramedHostObjectSelectionManager.GetAssembliesFromHostsFramedPart(uiApp.ActiveUIDocument);
                assemblies = SortUtilities.SortByLevelAndId(assemblies);
                SelectionUtils.ClearSelection(uiApp.ActiveUIDocument);
            } catch { }
            return UpdateAssembly(assemblies, uiApp, taggingManager);
        }

        /// <summary>
        /// Returns Cancelled only when the user cancels between assemblies. Otherwise it returns
        /// Succeeded, including when updates failed, because every exception is swallowed here.
        /// </summary>
        static Result UpdateAssembly(List<MultiHostAssemblyInstanceInfo> assemblies, UIApplication uiApp, ISmartTags taggingManager = null)
        {
            try
            {
                if (assemblies != null && assemblies.Count > 0)
                {
                    Progress.Show(FramingLocalizationUtils.GetString("messageUpdatingAssemblySheet"), true);

                    Progress.ShowCancelButton();

                    var count = 0;
                    AssemblyErrorLoger.Init();
                    // These are built once per run from the active document and reused by every
                    // updater in the loop.
                    var updateConfiguration = new FrameAssemblyConfigurationSystem(uiApp.ActiveUIDocument.Document);
                        var documentParametersProvider = SmartDimensionsAvailableParametersProvider.Create(uiApp.ActiveUIDocument.Document);
                    foreach (var item in assemblies)
                    {
                        if (item.Assembly != null)
                        {
                            // count only advances for items whose Assembly is not null, but the
                            // total is assemblies.Count. With 5 items where the second has no
                            // assembly, the last status shows 4 of 5.
                            Progress.SetStatus(string.Format(FramingLocalizationUtils.GetString("messageUpdatingMultipleAssemblySheet"), ++count, assemblies.Count));
                            Progress.SetTitle(string.Format(FramingLocalizationUtils.GetString("messageUpdatingMultipleAssemblySheet"), count, assemblies.Count) + ". " + string.Format(FramingLocalizationUtils.GetString("globalMessageWallMark"), item.Assembly.Name));

                            // A failing assembly is skipped so that the remaining assemblies are
                            // still updated.
                            try
                            {
                                var assemblyUpdater = new PartAssemblyUpdater(item, uiApp, updateConfiguration, documentParametersProvider, taggingManager);
                                assemblyUpdater.Update();
                            } catch { }
                        }
                        // Cancel is checked only after an assembly has finished, so the current
                        // update is never interrupted. Returning here still runs the finally
                        // block, which hides the progress bar and shows the error report.
                        if (Progress.IsShown && Progress.WasTerminatedByUser)
                        {
                            return Result.Cancelled;
                        }
                    }
                }
            } catch { } finally
            {
                if (Progress.IsShown)
                {
                    Progress.Hide(true);
                }

                AssemblyErrorLoger.ShowReportIfHasAnyItems();
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Rebuilds the stored assembly info from the workshop configuration, marks it as a
        /// FramedPart assembly and writes it onto AssemblyInstance.
        /// </summary>
        protected override void SetAssemblyExtendedData(DefaultWorkShopmanager conf)
        {
            var fai = new FrameAssemblyInfo(conf.GetConfigurationData());
            fai.FrameAssemblyType = FrameAssemblyType.FramedPart;
            fai.Perist(AssemblyInstance);
        }
        
        protected override void UpdateAssemblyName()
        {
            UpdateAssemblyNameFramingTools(AssemblyWithFrames, AssemblyWithFrames.GetMainFramingHost().DirectFrameHost, false, FrameAssemblyType.FramedPart);
        }
        /// <summary>
        /// Left empty, so this updater neither creates nor changes parts.
        /// </summary>
        protected override void UpdateParts()
        {
           
        }
        /// <summary>
        /// When CREATE_SAME_ASSEMBLIES is off, a gravity point is always inserted; otherwise the
        /// base rule decides.
        /// </summary>
        protected override bool IsInsertGravityPointRequired(DefaultWorkShopmanager conf)
        {
            if (IsGravityPointRequiredToSeparateEqualAssemblies())
            {
                return true;
            }

            return base.IsInsertGravityPointRequired(conf);
        }

        /// <summary>
        /// Only the first gravity point found among the members is marked. It gets a new GUID
        /// string on every call, so two calls never pass the same value.
        /// </summary>
        protected override void SetMarkParametersForGravityPoint(AssemblyInstance assembly)
        {
            var gravityPoint = GravityPointManager.FindGravityPoints(assembly.GetMembers()).FirstOrDefault();
            if (gravityPoint != null)
            {
                FrameMarker.SetFmHostSortMarkIfCreateSameAssemblies(gravityPoint, Guid.NewGuid().ToString());
            }
        }

        static bool IsGravityPointRequiredToSeparateEqualAssemblies()
        {
            return !GLOBAL_SETTINGS.CREATE_SAME_ASSEMBLIES;
        }
        /// <summary>
        /// Reconciles the assembly's membership with the current frame state. The out parameter
        /// receives the member list read before any add or remove. The return value is the list of
        /// members that belong in the assembly.
        /// </summary>
        protected override List<Element> UpdateMembers(out List<Element> assemblyMembers)
        {
            var framingHosts = AssemblyWithFrames.GetFrameHosts();
            var storedSuperComponents = AllFrameBeams.GetSuperComponents<FamilyInstance>();
            var correctMembers = framingHosts.GetSubComponents(AllFrameBeams, storedSuperComponents, true);
            correctMembers.AddRange(AllFrameBeams);
            // Duplicates are removed only among the sub-components and frame beams. The part-layer
            // elements and the hosts added next are appended without a check.
            correctMembers = correctMembers.DistinctByExt(x => x.Id).ToList();

            correctMembers.AddRange(PartAssmeblyCreator.GetPartAssemblyPartsFromPartHost(framingHosts));
            // The part host itself stays a member, as it was made one by PartAssmeblyCreator.
            correctMembers.AddRange(framingHosts.Select(x => x.DirectFrameHost));
            assemblyMembers = AssemblyInstance.GetMembers();
            var membersToAdd = new List<Element>();


            // GetChanges splits the difference between correctMembers and the current members into
            // elements to remove and elements to add, and the additions are then filtered.
            GetChanges(correctMembers, assemblyMembers, out var toRemove, out var aeeMembers);
            membersToAdd = FrameAssemblyUtilities.FilterOutElementsFromAssembly(aeeMembers);

            // Current members whose exclude parameter is true on the instance or the type are
            // removed even when they appear in correctMembers.
            toRemove.AddRange(assemblyMembers.FindAll(element =>
                element.GetParameterValueAsBooleanNotNullableInstanceOrType(GLOBAL_PARAMETERS.EXCLUDE_FROM_ASSEMBLY_IF_PARAMETER_TRUE)));

            var additionalElements = new List<Element>();
            additionalElements = AssemblyMembersManager.GetAdditonalElementsForFrameAssembly(framingHosts, additionalElements, correctMembers);
            // C# forbids using an out parameter inside a lambda, so a local copy is captured
            // instead. Additional elements that are already members are skipped.
            var assemblyMembersOutParameterInLambdaHack = assemblyMembers;
            membersToAdd.AddRange(additionalElements.FindAll(hostedByFrameH => assemblyMembersOutParameterInLambdaHack.All(assMember => assMember.Id != hostedByFrameH.Id)));

            // Adding happens before removing, and the document is regenerated afterwards so that
            // later steps see the new membership.
            AssemblyUtils.AddMembers(ref AssemblyInstance, membersToAdd);
            AssemblyUtils.RemoveMembers(ref AssemblyInstance, toRemove);
            AssemblyInstance.Document.RegenerateDocument();

            return correctMembers;
        }
    }
}
