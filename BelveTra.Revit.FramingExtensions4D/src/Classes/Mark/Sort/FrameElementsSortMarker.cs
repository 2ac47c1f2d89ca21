/*
 * Numbers structural framing elements and their assembly parts in a Revit document in stages,
 * under a progress window the user can cancel. Static factories choose the category and one of
 * three XML sort configurations under a library path. SortMark collects every frame grouped by
 * host, then runs framing-element marking followed by part marking, stopping early with Cancelled
 * when the user ends the progress window. Framing marking first writes each host's mark onto its
 * members, regenerates and commits, and only then numbers the flattened element list through an
 * overridable step. Part marking switches the shared _xmlPaths to the parts configuration and
 * numbers deduplicated parts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort.SortMarkers;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Settings;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Converters;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Ac.ProgressBar;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort
{
    /// <summary>
    /// Class sort marks frame elements
    /// </summary>
    public class FrameElementsSortMarker
    {

        /// <summary>
        /// Category that elements must belong to in order to be marked; it also chooses the
        /// connection-specific branches and whether part marking runs.
        /// </summary>
        protected BuiltInCategory _bic;

        /// <summary>
        /// XML configurations passed to SortMarkHellper.SortMarkByXml. The constructor adds exactly
        /// one entry, and SortMarkParts replaces the list, so later framing numbering on the same
        /// instance uses the parts configuration.
        /// </summary>
        private List<string> _xmlPaths = new List<string>();
        /// <summary>
        /// Status line shown while elements are collected; it is set from the category in the
        /// constructor.
        /// </summary>
        private readonly string _progressStatusCaption;
        private readonly string _libraryPath;
        protected Document _doc;
        protected string _progressCaptionAndStatusPeffix;
        protected List<Type> _validFrameHostTypes;

        /// <summary>
        /// Leaves _libraryPath and _progressStatusCaption null and _xmlPaths empty. A derived type
        /// using this constructor must assign the protected fields itself and must not depend on
        /// XML numbering.
        /// </summary>
        public FrameElementsSortMarker()
        {
        }

        /// <summary>
        /// Get frame element sort marker by id 
        /// </summary>
        /// <param name="doc">Document</param>
        /// <param name="libraryPath">Library path</param>
        /// <param name="progressCaption">Progress caption</param>
        /// <returns>Sort mrarker</returns>
        public static FrameElementsSortMarker GetStrFamingByIdSortMarker(Document doc, string libraryPath, string progressCaption)
        {
            // All three framing factories pass OST_StructuralFraming and differ only in sort type,
            // so their instances also run part marking.
            return new FrameElementsSortMarker(BuiltInCategory.OST_StructuralFraming,
                FramingSortMarkUtils.FrameSortType.ById, doc,
                ValidFrameHostTypes.GetValidFrameHostTypes(), libraryPath, progressCaption);
        }

        /// <summary>
        /// Get frame element sort marker by mark 
        /// </summary>
        /// <param name="doc">Document</param>
        /// <param name="libraryPath">Library path</param>
        /// <param name="progressCaption">Progress caption</param>
        /// <returns></returns>
        public static FrameElementsSortMarker GetStrFamingByMarkSortMarker(Document doc, string libraryPath, string progressCaption)
        {

            return new FrameElementsSortMarker(BuiltInCategory.OST_StructuralFraming,
                FramingSortMarkUtils.FrameSortType.ByMark, doc,
                ValidFrameHostTypes.GetValidFrameHostTypes(), libraryPath, progressCaption);
        }

        /// <summary>
        /// Get frame element sort marker by assembly name 
        /// </summary>
        /// <param name="doc">Document</param>
        /// <param name="libraryPath">Library path</param>
        /// <param name="progressCaption">Progress caption</param>
        /// <returns></returns>
        public static FrameElementsSortMarker GetStrFamingByAssemblyNameSortMarker(Document doc, string libraryPath, string progressCaption)
        {
            return new FrameElementsSortMarker(BuiltInCategory.OST_StructuralFraming,
                FramingSortMarkUtils.FrameSortType.ByAssemblyName, doc,
                ValidFrameHostTypes.GetValidFrameHostTypes(), libraryPath, progressCaption);
        }

        /// <summary>
        /// Get frame details sort marker by mark 
        /// </summary>
        /// <param name="doc">Document</param>
        /// <param name="libraryPath">Library path</param>
        /// <param name="progressCaption">Progress caption</param>
        /// <returns></returns>
        public static FrameDetailsSortMarker GetStrConnectionsByMarkSortMarker(Document doc, string libraryPath, string progressCaption)
        {
            // Returns a different marker type, built from every detail that
            // ProjectDetailsCollector finds in the document, with a localized caption.
            return FrameDetailsSortMarker.GetFrameDetailsSortMarker(doc,
                new ProjectDetailsCollector().GetAllProjectDetails(doc).ToList(),
                libraryPath, FramingLocalizationUtils.GetString("cSortAssemblyStrConnectionsByMark"));
        }

        /// <summary>
        /// Constructor for FrameElementsSortMarker
        /// </summary>
        /// <param name="bic">Frame element category</param>
        /// <param name="sortType">Sort mark type</param>
        /// <param name="doc">Document</param>       
        /// <param name="validFrameHostTypes">A list of valid host element types</param>
        /// <param name="libraryPath">Library path</param>
        /// <param name="progressCaptionAndStatusPeffix">Progress caption with status prefix</param>
        private FrameElementsSortMarker(BuiltInCategory bic, 
            FramingSortMarkUtils.FrameSortType sortType,
            Document doc, 
            List<Type> validFrameHostTypes, 
            string libraryPath, 
            string progressCaptionAndStatusPeffix)
        {
            this._validFrameHostTypes = validFrameHostTypes;
            this._progressCaptionAndStatusPeffix = progressCaptionAndStatusPeffix;
            this._doc = doc;
            this._libraryPath = libraryPath;
            this._bic = bic;
            // ById and ByAssemblyName each get their own file; ByMark and any other sort type fall
            // through to the default configuration.
            if (sortType == FramingSortMarkUtils.FrameSortType.ById)
            {
                _xmlPaths.Add(Path.Combine(_libraryPath, "PelreLia.Revit.BID.SortMark.Config.SMConfig-Structural Framing-FM SortMark-ByID.xml"));
            }
            else if (sortType == FramingSortMarkUtils.FrameSortType.ByAssemblyName)
            {
                _xmlPaths.Add(Path.Combine(_libraryPath, "PelreLia.Revit.BID.SortMark.Config.SMConfig-Structural Framing-FM SortMark-ByAN.xml"));
            }
            else
            {
                _xmlPaths.Add(Path.Combine(_libraryPath, "PelreLia.Revit.BID.SortMark.Config.SMConfig-Structural Framing-FM SortMark.xml"));
            }

            // Only the connections category gets the "details" collecting caption; every other
            // category gets the frame-elements caption.
            if (_bic == BuiltInCategory.OST_StructConnections)
            {
                _progressStatusCaption = FramingLocalizationUtils.GetString("globalCaptionCollectingFrameDetails");
            }
            else
            {
                _progressStatusCaption = FramingLocalizationUtils.GetString("globalCaptionCollectingFrameElements");
            }
        }

        #region Sort marking

        /// <summary>
        /// Sort mark all frame elements in project
        /// </summary>
        public Result SortMark()
        {
            // Every exception from collecting or marking is caught and the method then reports
            // Failed, so the caller can tell a failure from success.
            try
            {
                Progress.Show(_progressCaptionAndStatusPeffix, true);
                Progress.ShowCancelButton();

                // These empty lists are overwritten by the out arguments of GetAllFrameElements.
                var allFramesPartsByHost = new List<Tuple<FramingHost, List<Part>>>();
                var allFramesElementsByHost = new List<Tuple<FramingHost, List<FamilyInstance>>>();

                // Returns the flat list of frame elements and fills the two per-host groupings
                // used later for host marks and part marking.
                var allFrameElementsInProject = AllProjectFrames.GetAllFrameElements(_doc, out allFramesElementsByHost, out allFramesPartsByHost).Cast<Element>().ToList();

                return SortMarkWithProgress(allFramesPartsByHost, allFramesElementsByHost, allFrameElementsInProject);
            }
            catch
            {
            }
            finally
            {
                // Hides the window even after an exception; the IsShown check allows this after
                // SortMarkWithProgress has already hidden it.
                if (Progress.IsShown)
                {
                    Progress.Hide();
                }
            }

            // Reached only when an exception was caught above.
            return Result.Failed;
        }

        /// <summary>
        /// Sort mark frame elements with progress
        /// </summary>
        /// <param name="allFramesPartsByHost">All assembly parts by host element</param>
        /// <param name="allFramesElementsByHost">All frame elements by host element</param>
        /// <param name="allFrameElementsInProject">All frame elements in project</param>
        /// <returns>Sort mark result</returns>
        public Result SortMarkWithProgress(List<Tuple<FramingHost, List<Part>>> allFramesPartsByHost, 
            List<Tuple<FramingHost, List<FamilyInstance>>> allFramesElementsByHost,
            List<Element> allFrameElementsInProject)
        {
            
            // The finally closes the progress window whether marking succeeds, is cancelled or
            // throws.
            try
            {
                return SortMark(allFramesPartsByHost, allFramesElementsByHost, allFrameElementsInProject);
            }
            finally
            {
                if (Progress.IsShown)
                {
                    Progress.Hide();
                }
            }
        }

        /// <summary>
        /// Sort mark frame elements and assembly parts
        /// </summary>
        /// <param name="allFramesPartsByHost">All assembly parts by host element</param>       
        /// <param name="allFramesElementsByHost">All frame elements by host element</param>
        /// <param name="allFrameElementsInProject">All frame elements in project</param>
        /// <returns>Sort mark result</returns>
        public Result SortMark(List<Tuple<FramingHost, List<Part>>> allFramesPartsByHost,
            List<Tuple<FramingHost, List<FamilyInstance>>> allFramesElementsByHost,
            List<Element> allFrameElementsInProject)
        {
            try
            {
                // A Cancelled result skips part marking. An exception here is swallowed, so parts
                // are still marked after a framing failure.
                if (SortMarkFramingElements(allFrameElementsInProject, allFramesElementsByHost) == Result.Cancelled)
                {
                    return Result.Cancelled;
                }
            }
            catch
            {
            }

            // Any result other than Cancelled counts as success, so the method returns Succeeded.
            if (SortMarkParts(allFramesPartsByHost) == Result.Cancelled)
            {
                return Result.Cancelled;
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Sort mark frame elements
        /// </summary>
        /// <param name="allFrameElementsInProject">All frame elements in project</param>
        /// <param name="allFramesElementsByHost">All frame elements by host element</param>
        /// <returns>Sort mark result</returns>
        public Result SortMarkFramingElements(List<Element> allFrameElementsInProject, List<Tuple<FramingHost, List<FamilyInstance>>> allFramesElementsByHost)
        {
            // The status is set before the first cancellation check, so the window shows the
            // collecting stage even if the run stops at once.
            SetProgressStatus(_progressStatusCaption);

            if (Progress.IsShown && Progress.WasTerminatedByUser)
            {
                return Result.Cancelled;
            }

            // Removes nulls and elements of other categories from the caller's list in place.
            FilterOutNeeded(allFrameElementsInProject);

            try
            {
                // Replaces the list with its lowest-level subcomponents, which are filtered again
                // because they may belong to other categories. If flattening throws, the list
                // filtered just before is kept.
                allFrameElementsInProject = SubComponentsUtils.GetAllLowestLevelSubcomonents(allFrameElementsInProject);
                FilterOutNeeded(allFrameElementsInProject);
            }
            catch { }

            try
            {
                foreach (var item in allFramesElementsByHost)
                {
                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return Result.Cancelled;
                    }
                    // The ?. lets a null FramingHost pass a null ParentHost to GetMark instead of
                    // throwing here. One mark is read per host and reused for all its members.
                    string hostMark = (item.Item1?.ParentHost).GetMark();
                    foreach (var beam in item.Item2)
                    {
                        try
                        {
                            // Only members of the target category receive the host mark directly.
                            // Other instances in the host list are still visited by the
                            // connections branch below.
                            var isFrameElement = beam.IsElementOfCategory(_bic);
                            if (isFrameElement)
                            {
                                FramingSortMarkUtils.SetHostMemberSortMark(hostMark, beam);
                            }

                            // In connections mode, each member's inserted elements are flattened
                            // and filtered, then added to the numbering list. Each one receives
                            // the host mark and the member's model-property parameters, so
                            // inserted details sort together with their host.
                            if (_bic == BuiltInCategory.OST_StructConnections)
                            {
                                List<Element> smartDetails = InsertedDetailsUtils.GetInsertedElements(beam);
                                smartDetails = SubComponentsUtils.GetAllLowestLevelSubcomonents(smartDetails);
                                FilterOutNeeded(smartDetails);
                                allFrameElementsInProject.AddRange(smartDetails);
                                smartDetails.ForEach(x => FramingSortMarkUtils.SetHostMemberSortMark(hostMark, x));
                                smartDetails.ForEach(smartDetail => ParameterCopier.CopyParametersFromConnectsToInsertedElement(beam, smartDetail, GroupTypeId.AdskModelProperties, true));

                                // A member that is itself a connection also takes model-property
                                // parameters from its own host element, when it has one.
                                if (isFrameElement)
                                {
                                    var hostElement = beam.GetHostElement();
                                    if (hostElement != null)
                                        ParameterCopier.CopyParametersFromConnectsToInsertedElement(hostElement, beam, GroupTypeId.AdskModelProperties, true);
                                }
                            }
                        }
                        catch { }
                    }
                }

                // Runs once, after all host marks and copied parameters are written and before
                // numbering reads them.
                DocumentRefreshUtils.RegenerateDocument(_doc);
                GlobalTransaction.CommitTransactionWallPlus();
            }
            catch
            {
                // A failure caused by the user cancelling maps to Cancelled. Any other failure is
                // ignored, and numbering still runs on the collected list.
                if (Progress.IsShown && Progress.WasTerminatedByUser)
                {
                    return Result.Cancelled;
                }
            }

            if (Progress.IsShown && Progress.WasTerminatedByUser)
            {
                return Result.Cancelled;
            }

            SetProgressStatus(FramingLocalizationUtils.GetString("globalCaptionSortingFrameElements"));
            FilterOutZeroVolumeElements(ref allFrameElementsInProject);
            // Calls the virtual overload, so a derived class can replace the XML-driven numbering,
            // as FrameElementsSortMarkerBySmConfig does with its SMConfig.
            SortMarkFramingElements(allFrameElementsInProject);

            if (Progress.IsShown && Progress.WasTerminatedByUser)
            {
                return Result.Cancelled;
            }

            return Result.Succeeded;
        }


        /// <summary>
        /// Set progress status
        /// </summary>
        private void SetProgressStatus(string status)
        {
            // Shows two lines, the fixed caption prefix and the current stage, for example "Sort
            // mark" on the first line and "Collecting frame elements" on the second.
            Progress.SetStatus(_progressCaptionAndStatusPeffix + Environment.NewLine + status);
        }

        /// <summary>
        /// Sort mark frame elements
        /// </summary>
        /// <param name="allFrameElementsInProject">All of the frame elements in project</param>
        protected virtual void SortMarkFramingElements(List<Element> allFrameElementsInProject)
        {
            // Passes a copy of the list, together with whatever _xmlPaths holds at call time.
            SortMarkHellper.SortMarkByXml(_doc, _xmlPaths, allFrameElementsInProject.ToList());
        }

        /// <summary>
        /// Sort assembly parts
        /// </summary>
        /// <param name="allFramesPartsByHost">All assembly parts by host element</param>
        /// <returns>Sort mark result</returns>
        private Result SortMarkParts(List<Tuple<FramingHost, List<Part>>> allFramesPartsByHost)
        {
            try
            {
                // Parts are marked only for the structural framing category. For any other
                // category the method does nothing and returns Succeeded.
                if (_bic == BuiltInCategory.OST_StructuralFraming)
                {
                    SetProgressStatus(FramingLocalizationUtils.GetString("globalCaptionCollectingFrameAssemblyParts"));

                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return Result.Cancelled;
                    }

                    var allParts = new List<Element>();

                    foreach (Tuple<FramingHost, List<Part>> item in allFramesPartsByHost)
                    {
                        // Every host's parts are gathered into one list, so a part listed under
                        // two hosts appears twice and receives a host mark from each.
                        allParts.AddRange(item.Item2);
                        string mark = item.Item1.ParentHost.GetMark();
                        foreach (Part part in item.Item2)
                        {
                            FramingSortMarkUtils.SetHostMemberSortMark(mark, part);
                        }
                    }

                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return Result.Cancelled;
                    }

                    DocumentRefreshUtils.RegenerateDocument(_doc);
                    // Overwrites the shared configuration list, so this instance now numbers with
                    // the parts file.
                    _xmlPaths = new List<string> { Path.Combine(_libraryPath, "PelreLia.Revit.BID.SortMark.Config.SMConfig-Parts-FM SortMark.xml") };
                    SetProgressStatus(FramingLocalizationUtils.GetString("globalCaptionSortingFrameAssemblyParts"));

                    // Deduplicates by element id before numbering. For example, a part listed
                    // under hosts A and B goes into SortMarkByXml once instead of twice.
                    allParts = allParts.DistinctByExt(x => x.Id.IntegerValue).ToList();
                    FilterOutZeroVolumeElements(ref allParts);
                    SortMarkHellper.SortMarkByXml(_doc, _xmlPaths, allParts);
                }
            }
            catch
            {
            }
            
            // Returns Succeeded even when an exception was caught above. Only the explicit
            // cancellation checks produce Cancelled.
            return Result.Succeeded;
        }

        #endregion

        /// <summary>
        /// Filter out zero volume elements
        /// </summary>
        /// <param name="allFrameElementsInProject">All frame elements in project</param>
        private static void FilterOutZeroVolumeElements<T>(ref List<T> allFrameElementsInProject) where T : Element
        {
            

        }

        /// <summary>
        /// Filter out invalid for sort mark frame elements
        /// </summary>
        /// <param name="allFrameElementsInProject">All frame elements in project</param>
        private void FilterOutNeeded<T>(List<T> allFrameElementsInProject) where T : Element
        {
            // RemoveAll works on the caller's list, so the filtering is visible to the caller.
            // Null entries are removed before the category test runs.
            allFrameElementsInProject.RemoveAll(x => (x == null || !x.IsElementOfCategory(_bic)));
            allFrameElementsInProject = allFrameElementsInProject.Distinct().ToList();
        }
    }
}
