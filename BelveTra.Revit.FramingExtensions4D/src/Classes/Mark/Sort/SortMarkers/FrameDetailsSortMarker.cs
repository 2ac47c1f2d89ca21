/*
 * Assigns each detail element the sort mark of the framing element that hosts it, then runs an
 * XML-configured sort-mark pass over those details. The factory stores the detail list, the
 * document, the config path under the library folder and the progress caption.
 * SortMarkWithProgress opens a cancellable progress window and calls SortMark, which runs
 * SortMarkFramingElements. That method drops details whose host is not valid, copies host
 * parameters onto each kept detail and writes the host's mark to it. It then regenerates and
 * commits the global transaction before handing the kept details to the virtual XML sort step. The
 * user's cancel request is checked after each detail and after each stage.
 */
using Ac.ProgressBar;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort.SortMarkers
{
    public class FrameDetailsSortMarker
    {
        #region private fields
        private readonly string _progressStatusCaption;
        private readonly Document _doc;
        private readonly string _progressCaptionAndStatusPeffix;
        /// <summary>
        /// This is the caller's own list, shrunk in place as details with invalid hosts are
        /// removed, so the caller sees the removals.
        /// </summary>
        private readonly List<Element> _allDetailsInProject;
        private readonly List<string> _xmlPaths = new List<string>();
        /// <summary>
        /// Extra host categories from the global state, read once when the marker is created.
        /// </summary>
        private readonly List<BuiltInCategory> _frameHostValidCategories = GLOBAL_STATE.GetBuiltinCategoriesOfTool(true);
        /// <summary>
        /// Keyed by host UniqueId, so a host shared by many details has its mark read once. A mark
        /// changed later in the same run is not re-read.
        /// </summary>
        private readonly Dictionary<string, string> _frameHostUidToFrameHostMarkCache = new Dictionary<string, string>();
        #endregion

        #region methods
        public FrameDetailsSortMarker()
        {
        }

        public static FrameDetailsSortMarker GetFrameDetailsSortMarker(Document doc, List<Element> details, string libraryPath, string progressCaption)
        {
            return new FrameDetailsSortMarker(details, doc, libraryPath, progressCaption);
        }

        private FrameDetailsSortMarker(List<Element> details, Document doc, string libraryPath, string progressCaptionAndStatusPeffix)
        {
            _allDetailsInProject = details;
            _doc = doc;
            _progressCaptionAndStatusPeffix = progressCaptionAndStatusPeffix;
            _progressStatusCaption = FramingLocalizationUtils.GetString("globalCaptionCollectingFrameDetails", "");
            // Only one XML config is used, and its path is not checked for existence here.
            _xmlPaths.Add(Path.Combine(libraryPath, "PelreLia.Revit.BID.SortMark.Config.SMConfig-Structural Framing-FM SortMark.xml"));
        }

        /// <summary>
        /// The finally block hides the progress window whether SortMark returns or throws. A thrown
        /// exception ends in Succeeded.
        /// </summary>
        public Result SortMarkWithProgress()
        {
            try
            {
                Progress.Show(_progressCaptionAndStatusPeffix, true);
                Progress.ShowCancelButton();
                return SortMark();
            }
            catch { }
            finally
            {
                if (Progress.IsShown)
                {
                    Progress.Hide(true);
                }
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Only Cancelled is passed through. A Failed result or an exception from the inner call is
        /// returned as Succeeded.
        /// </summary>
        public Result SortMark()
        {
            try
            {
                if (SortMarkFramingElements() == Result.Cancelled)
                {
                    return Result.Cancelled;
                }
            }
            catch { }
            return Result.Succeeded;
        }

        public Result SortMarkFramingElements()
        {
            SetProgressStatus(_progressStatusCaption);
            var frameElementsToCleanCncSortMark = new List<Element>();

            try
            {
                // The loop runs backwards so that RemoveAt(i) only shifts items already visited.
                // For example, with three details, removing index 2 leaves indices 0 and 1 in
                // place.
                for (int i = _allDetailsInProject.Count - 1; i >= 0; i--)
                {
                    Element detail = _allDetailsInProject[i];
                    Element detailHost = ElementInfoCS.GetHostElement(detail);
                    if (IsValidHost(detailHost))
                    {
                        // Host parameters are copied onto the detail before its sort mark is set.
                        ParameterCopier.CopyParametersFromConnectsToInsertedElement(detailHost, detail, GroupTypeId.AdskModelProperties, true, true);
                        string frameHostMark = GetFrameHostMarkFromDetailHost(detailHost);
                        FramingSortMarkUtils.SetHostMemberSortMark(frameHostMark, detail);
                        frameElementsToCleanCncSortMark.Add(detail);
                    }
                    else
                    {
                        _allDetailsInProject.RemoveAt(i);
                    }
                    // Cancelling inside the loop returns before the regeneration and the commit.
                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return Result.Cancelled;
                    }
                }
                // The document is regenerated and the global transaction committed before the XML
                // sort runs on the marked details.
                DocumentRefreshUtils.RegenerateDocument(_doc);
                GlobalTransaction.CommitTransactionWallPlus();

                if (Progress.IsShown && Progress.WasTerminatedByUser)
                {
                    return Result.Cancelled;
                }
            }
            catch
            {
                // Any exception in the loop or the commit returns Failed, and the XML sort is
                // skipped.
                return Result.Failed;
            }
            SetProgressStatus(FramingLocalizationUtils.GetString("globalCaptionSortingFrameDetails", ""));
            // The kept details arrive in reverse input order, because the loop runs backwards and
            // appends. For example, valid details [A, B, C] become [C, B, A].
            SortMarkFramingElements(frameElementsToCleanCncSortMark);
            // A cancel made during sorting is reported only after the sort call returns.
            if (Progress.IsShown && Progress.WasTerminatedByUser)
            {
                return Result.Cancelled;
            }
            else return Result.Succeeded;
        }

        /// <summary>
        /// A host is valid if it is non-null and is structural framing, a structural connection, or
        /// in any tool category from the global state.
        /// </summary>
        private bool IsValidHost(Element detailHost)
        {
            return detailHost != null && (CategoryUtils.IsElementOfCategory(detailHost, BuiltInCategory.OST_StructuralFraming) || CategoryUtils.IsElementOfCategory(detailHost, BuiltInCategory.OST_StructConnections) ||
                _frameHostValidCategories.Any(validFrameHostCategory => CategoryUtils.IsElementOfCategory(detailHost, validFrameHostCategory)));
        }

        /// <summary>
        /// A null host gives an empty string without touching the cache. Otherwise the parameter
        /// value is cached even when it is empty.
        /// </summary>
        private string GetFrameHostMarkFromDetailHost(Element detailHost)
        {
            if (detailHost != null)
            {
                if (_frameHostUidToFrameHostMarkCache.ContainsKey(detailHost.UniqueId))
                {
                    return _frameHostUidToFrameHostMarkCache[detailHost.UniqueId];
                }
                else
                {
                    string result = FramingParameterUtils.GetParameterValueAsString(detailHost, "FM HostMemberSortMark");
                    _frameHostUidToFrameHostMarkCache.Add(detailHost.UniqueId, result);
                    return result;
                }
            }
            else return string.Empty;
        }

        private void SetProgressStatus(string status)
        {
            // The status shows the fixed prefix on the first line and the current stage on the
            // next.
            Progress.SetStatus(_progressCaptionAndStatusPeffix + System.Environment.NewLine + status);
        }

        /// <summary>
        /// Subclasses can override this to change sorting. ToList hands the helper a separate copy
        /// of the list.
        /// </summary>
        protected virtual void SortMarkFramingElements(List<Element> allFrameElementsInProject)
        {
            SortMarkHellper.SortMarkByXml(_doc, _xmlPaths, allFrameElementsInProject.ToList());
        }
        #endregion
    }
}
