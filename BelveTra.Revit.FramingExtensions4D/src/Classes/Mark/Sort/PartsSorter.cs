/*
 * Applies sort-mark numbering to Revit parts whose original category equals the builtin category
 * reported by GLOBAL_STATE. The public constructor loads the document's default numbering setup.
 * The parameterless Process collects the matching parts under a progress bar and passes them to
 * the list overload. That overload copies each host's mark onto its part, then runs every selected
 * sort-mark configuration in turn; when none is selected, a fixed configuration file from the
 * component library is used instead. Without a numbering setup, both overloads return Succeeded
 * and change nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelveTra.ElementExtentions;
using BelveTra.Repository.Common;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Controllers;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.MultiConfig;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.Numbering;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities.AppDomainUtils;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.BimCore;
using BelveTra.GlobalConstants;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort
{
    public class PartsSorter
    {
        #region Variables
        readonly Document _doc;
        /// <summary>
        /// Both Process overloads treat null here as "nothing to do" rather than as an error.
        /// </summary>
        readonly NumberingSetupConfiguration _numberingSetupConfiguration;
        readonly string _progressCaption;
        #endregion
        
        #region Constructor
        
        public PartsSorter(Document doc)
            : this(doc, NumberingSetupRepository.GetRepository(doc).GetDefaultConfigItem())
        {
           
        }

        private PartsSorter(Document doc, NumberingSetupConfiguration numberingSetupConfiguration)
        {
            _doc = doc;
            _numberingSetupConfiguration = numberingSetupConfiguration;

            _progressCaption = FramingLocalizationUtils.GetString("globalCaptionPartsSortMark");
        }
        #endregion

        #region SortMark
        /// <summary>
        /// Shows a cancellable progress bar only if none is already up, but the finally block hides
        /// any bar that is showing, whatever the outcome. Any exception is turned into Failed, and
        /// Cancelled from the list overload is passed through.
        /// </summary>
        public Result Process()
        {

            if (_numberingSetupConfiguration != null)
            {
                if (!Ac.ProgressBar.Progress.IsShown)
                {
                    Ac.ProgressBar.Progress.Show(_progressCaption, true);
                    Ac.ProgressBar.Progress.ShowCancelButton();
                }
                try
                {
                    var list = GetAllProjectParts(_doc);
                    if (Process(list) == Result.Cancelled)
                        return Result.Cancelled;
                }
                catch
                {
                    return Result.Failed;
                }
                finally
                {
                    if (Ac.ProgressBar.Progress.IsShown)
                    {
                        Ac.ProgressBar.Progress.Hide(true);
                    }
                }
            }

            return Result.Succeeded;
        }

        public Result Process(List<Element> parts)
        {
            if (_numberingSetupConfiguration == null)
                return Result.Succeeded;
            // Runs before sorting, so each part already carries its host's mark when the
            // configurations are applied.
            parts.ForEach(x => CopyHostSortMarkParameterFromHostToPart(x as Part));
            return ApplySortMarkConfigurations(_numberingSetupConfiguration.SortParts, BuiltInCategory.OST_Parts, parts);
        }

        /// <summary>
        /// Reads the host's ALL_MODEL_MARK as a string and writes it to the part through
        /// FramingSortMarkUtils; a part without a host is left unchanged.
        /// </summary>
        public static void CopyHostSortMarkParameterFromHostToPart(Part p)
        {
            var host = p.GetPartsHost();
            if (host != null)
                FramingSortMarkUtils.SetHostMemberSortMark(host.GetParameterValueAsString(BuiltInParameter.ALL_MODEL_MARK), p);
        }

        List<Element> GetAllProjectParts(Document doc)
        {
            // Matches parts by DPART_ORIGINAL_CATEGORY_ID, the category of the element each part
            // was made from, compared for equality with the tool's builtin category id.
            var pvpHostPartTypeId = new ParameterValueProvider(new ElementId(BuiltInParameter.DPART_ORIGINAL_CATEGORY_ID));
            var evaluatorTypeIdIsBuiltinCategoryFraming = new FilterNumericEquals();
            var ruleHostPartTypeIdIsBuiltinCategoryFraming = new FilterElementIdRule(pvpHostPartTypeId,
                evaluatorTypeIdIsBuiltinCategoryFraming,
                new ElementId(GLOBAL_STATE.GetBuiltinCategoryOfTool()));

            var filterBuiltinCategoryFraming = new ElementParameterFilter(ruleHostPartTypeIdIsBuiltinCategoryFraming);

            return new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_Parts)
                .WhereElementIsNotElementType()
                .WherePasses(filterBuiltinCategoryFraming).ToList();
        }

        /// <summary>
        /// Configurations are applied in list order, each over the same host list. Empty hosts do
        /// nothing, and the method returns Succeeded in every case.
        /// </summary>
        private Result ApplySortMarkConfigurations(SortElementsBySortMarkConfiguration groupOfSortMarkConfigurations, BuiltInCategory bic, List<Element> hosts)
        {
            if (groupOfSortMarkConfigurations.Items.Any(x => x.IsSelected) && hosts.Any())
            {
                // Reads the configurations stored at the path linked in the numbering setup,
                // restricted to the given category.
                var repo = new SMConfigRepository(_numberingSetupConfiguration.LinkToSortMark.GetPath(), Category.GetCategory(_doc, bic), null, false, true);
                DeserializedObjectFromFile<SMConfig> smc;
                foreach (var activeConfiguration in groupOfSortMarkConfigurations.Items.Where(x => x.IsSelected))
                {
                    // Looks up by GUID first and falls back to the name, so a configuration whose
                    // GUID changed but whose name did not is still found; if neither matches,
                    // SortMark receives null and skips it.
                    smc = repo.Configurations.FirstOrDefault(x => x.Item.ConfigurationGUID == activeConfiguration.Item.Id);
                    if (smc == null)
                        smc = repo.Configurations.FirstOrDefault(x => x.Item.ConfigurationName == activeConfiguration.Item.Name);
                    SortMark(hosts, smc?.Item);
                }
            }
            // The library fallback runs only when hosts exist and no configuration is selected.
            if (hosts.Any() && !groupOfSortMarkConfigurations.Items.Any(x => x.IsSelected))
                SortByConfigurationInLibrary(hosts);

            return Result.Succeeded;
        }

        private void SortMark(List<Element> hosts, SMConfig smConfig)
        {

            if (smConfig == null)
                return;
            // For a configuration named A the status reads the caption, then ". ", then "A" in
            // double quotes.
            ProgressUtilities.SetStatus(_progressCaption + ". " + $@"""{smConfig.ConfigurationName}""");

            // Receives a copy of the host list, and the out value is discarded.
            SMNumbering.SortMarkElements(new DocumentContainer(new UIApplication(_doc.Application)),
                                             hosts.ToList(),
                                            smConfig, out var _);
        }

        private void SortByConfigurationInLibrary(List<Element> hosts)
        {
            var smConfig = GetDefaultConfigFromLibrary();
            if (smConfig != null)
            {
                SortMark(hosts, smConfig);
            }
        }

        /// <summary>
        /// Any exception while reading the file yields null, so SortByConfigurationInLibrary skips
        /// sorting instead of failing. The folder is the metric or imperial component library path.
        /// </summary>
        private static SMConfig GetDefaultConfigFromLibrary()
        {
            SMConfig smConfig = null;
            try
            {
                smConfig = new SMConfigRepository().DeserializeSingleSmConfigurationFromPath(Path.Combine(ConfigAppDomain.GetComponentLibaryPathToMetricOrImperial(), "PelreLia.Revit.BID.SortMark.Config.SMConfig-Parts-FM SortMark.xml"));
            }
            catch
            {

            }
            return smConfig;
        }
        #endregion
    }
}
