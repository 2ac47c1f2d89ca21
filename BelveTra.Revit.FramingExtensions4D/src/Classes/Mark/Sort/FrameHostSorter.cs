/*
 * Applies sort-mark numbering to the frame hosts collected by AllProjectFrames, using the
 * document's default numbering setup. Proccess opens a cancellable progress window when none is
 * shown, passes the hosts to ApplySortMarkConfigurations, and hides any shown window in its
 * finally block. Each sort-mark item selected in the setup is looked up in a repository and run
 * through SMNumbering in turn. When no item is selected, one configuration file from the component
 * library, picked by the active tool's category, is used instead.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Controllers;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.Numbering;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.MultiConfig;
using System.IO;
using BelveTra.Utilities.AppDomainUtils;
using Ac.ProgressBar;
using BelveTra.Revit.Extentions.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort
{
    public class FrameHostSorter
    {
        private readonly Document _doc;
        /// <summary>
        /// When null, Proccess skips all sorting and still returns Succeeded.
        /// </summary>
        private readonly NumberingSetupConfiguration _numberingSetupConfiguration;
        private readonly string _progressCaption;

        /// <summary>
        /// Takes the numbering setup from the default item of the document's numbering repository.
        /// </summary>
        public FrameHostSorter(Document doc) : this(doc, NumberingSetupRepository.GetRepository(doc).GetDefaultConfigItem())
        {
        }

        private FrameHostSorter(Document doc, NumberingSetupConfiguration numberingSetupConfiguration)
        {
            _doc = doc;
            _numberingSetupConfiguration = numberingSetupConfiguration;
            _progressCaption = FramingLocalizationUtils.GetString("globalCaptionFrameHostSortMark", "");
        }

        /// <summary>
        /// Any exception from collecting hosts or sorting is caught and discarded, so the method
        /// then falls through to return Succeeded.
        /// </summary>
        public Result Proccess()
        {
            if (_numberingSetupConfiguration != null)
            {
                // An already shown progress window is reused rather than opened again.
                if (!Progress.IsShown)
                {
                    Progress.Show(_progressCaption, true);
                    Progress.ShowCancelButton();
                }

                try
                {
                    if (ApplySortMarkConfigurations(
                            _numberingSetupConfiguration.SortFrameHosts,
                            GLOBAL_STATE.GetBuiltinCategoryOfTool(),
                            AllProjectFrames.GetAllProjectFrameHostEvenNotFramedSingularCategory(_doc).ToList()
                        ) == Result.Cancelled)
                        return Result.Cancelled;
                }
                catch { }
                finally
                {
                    if (Progress.IsShown)
                        Progress.Hide(true);
                }
            }

            return Result.Succeeded;
        }

        private Result ApplySortMarkConfigurations(SortElementsBySortMarkConfiguration groupOfSortMarkConfigurations,
            BuiltInCategory bic, List<Element> hosts)
        {
            // The repository is only built when at least one item is selected and there is at
            // least one host.
            if (groupOfSortMarkConfigurations.Items.Any(x => x.IsSelected) && hosts.Any())
            {
                var smRepo = new SMConfigRepository(_numberingSetupConfiguration.LinkToSortMark.GetPath(), Category.GetCategory(_doc, bic));

                foreach (var activeConfiguration in groupOfSortMarkConfigurations.Items.Where(x => x.IsSelected))
                {
                    // Matches by GUID first, then falls back to name; if both fail, smConfig stays
                    // null and SortMark does nothing for that item.
                    var smConfig = smRepo.Configurations.FirstOrDefault(x => x.Item.ConfigurationGUID == activeConfiguration.Item.Id);
                    if (smConfig == null)
                        smConfig = smRepo.Configurations.FirstOrDefault(x => x.Item.ConfigurationName == activeConfiguration.Item.Name);

                    SortMark(hosts, smConfig?.Item);
                }
            }

            if (hosts.Any())
            {
                // With no item selected, the library default for the tool's category is applied
                // instead.
                if (!groupOfSortMarkConfigurations.Items.Any(x => x.IsSelected))
                {
                    SortByConfigurationInLibrary(hosts);
                }
            }

            return Result.Succeeded;
        }

        private void SortMark(List<Element> hosts, SMConfig smConfig)
        {
            if (smConfig != null)
            {
                // Status reads the caption, a full stop, then the configuration name in double
                // quotes.
                ProgressUtilities.SetStatus(_progressCaption + ". " + $"\"{smConfig.ConfigurationName}\"");
                var premarks = new List<Element>();
                // hosts.ToList() passes a new list, so the caller's list is not reordered or
                // changed by the numbering call.
                SMNumbering.SortMarkElements(new DocumentContainer(new UIApplication(_doc.Application)), hosts.ToList(), smConfig, out premarks);
            }
        }

        private void SortByConfigurationInLibrary(List<Element> hosts)
        {
            var smConfig = GetDefaultConfigFromLibrary();
            if (smConfig != null)
            {
                SortMark(hosts, smConfig);
            }
        }

        private static SMConfig GetDefaultConfigFromLibrary()
        {
            SMConfig smConfig = null;
            // A failed read leaves smConfig null, so SortByConfigurationInLibrary skips sorting.
            try
            {
                smConfig = new SMConfigRepository()
                    .DeserializeSingleSmConfigurationFromPath(Path.Combine(ConfigAppDomain.GetComponentLibaryPathToMetricOrImperial(), GetSortMarkFileName()));
            }
            catch { }
            return smConfig;
        }

        private static string GetSortMarkFileName()
        {
            // Floor is checked before roof, and any other tool falls through to the walls file.
            if (GLOBAL_STATE.IsFloor())
                return "PelreLia.Revit.BID.SortMark.Config.SMConfig-Floors-FM SortMark.xml";

            if (GLOBAL_STATE.IsRoof())
                return "PelreLia.Revit.BID.SortMark.Config.SMConfig-Roofs-FM SortMark.xml";

            return "PelreLia.Revit.BID.SortMark.Config.SMConfig-Walls-FM SortMark.xml";
        }
    }
}
