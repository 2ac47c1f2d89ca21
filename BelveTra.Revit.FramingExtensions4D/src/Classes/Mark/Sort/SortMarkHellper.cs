/*
 * Sort-marks a list of elements with sort-mark configurations deserialized from XML files. Each
 * loaded configuration is applied in path order, and the document is regenerated after each one so
 * later configurations see the values written by earlier ones. The two entry points differ in
 * where the elements come from, caller list or provider, and in how the sort-mark parameter name
 * is set. They also differ in the result for an empty element set: Cancelled from SortMarkByXml,
 * Succeeded from SortMarkByXmlAndElementsProvider.
 */
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Controllers;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.MultiConfig;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;
using System;
using BelveTra.ElementUtils;
using BelveTra.Repository.Data.Factory.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort
{
    public static class SortMarkHellper
    {

        /// <summary>
        /// Sort mark elements by posibles exist config on the xml paths.
        /// </summary>
        /// <param name="doc">Context document.</param>
        /// <param name="xmlPaths">Paths to the exist xml configurations.</param>
        /// <param name="sortElements">Elements to sort mark.</param>
        public static Result SortMarkByXml(Document doc, List<string> xmlPaths, List<Element> sortElements = null)
        {
            try
            {
                // With a null or empty path list nothing is loaded or marked, and the method
                // returns Succeeded.
                if(xmlPaths !=null && xmlPaths.Count > 0)
                {
                    List<SMConfig> smConfigs = new List<SMConfig>();
                    foreach (var path in xmlPaths)
                    {
                        // A file that does not deserialize to an SMConfig is skipped, so the
                        // number of configurations applied can be smaller than the number of
                        // paths.
                        var loadedConfig = ApplicationData.DeserializeXml(typeof(SMConfig), path) as SMConfig;
                        if(loadedConfig != null)
                        {
                            // The sort-mark parameter name is derived from the file path, not from
                            // the parameter stored in the file.
                            loadedConfig.PredefinedParameters.ParameterSortMark.InternalName = SMConfig.GetParameterNameFormFileNameWAllPlus(path);
                            smConfigs.Add(loadedConfig);

                        }
                    }

                    // sortElements defaults to null; a null or empty list means there is
                    // nothing to sort.
                    if(sortElements == null || sortElements.Count == 0)
                    {
                        return Result.Cancelled;
                    }
                    var warnings = new List<Element>();
                    // Each configuration receives its own copy of the element list, so nothing the
                    // marker does to the list carries over to the next configuration.
                    foreach (var config in smConfigs)
                    {
                        SMNumbering.SortMarkElements(new DocumentContainer(new UIApplication(doc.Application)),
                        sortElements.ToList(), config, out warnings);
                        DocumentRefreshUtils.RegenerateDocument(doc);
                    }
                }
            }
            catch(Exception e)
            {
                // Any exception during loading or marking is turned into Failed; marks written by
                // configurations applied before the exception stay in the document.
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Sort mark elements by posibles exist config on the xml paths.
        /// </summary>
        /// <param name="doc">Context document.</param>
        /// <param name="xmlPaths">Paths to the exist xml configurations.</param>
        /// <param name="elementsProviderFactory">Factory of the provider that collects the elements to sort mark.</param>
        public static Result SortMarkByXmlAndElementsProvider(Document doc, List<string> xmlPaths, 
            IFactory<IValueProvider<Document, System.Collections.Generic.List<Autodesk.Revit.DB.Element>>> elementsProviderFactory)
        {
            try
            {
                // The provider is only constructed and queried when at least one path is given.
                if (xmlPaths != null && xmlPaths.Count > 0)
                {
                    var selector = elementsProviderFactory.Construct();
                    var providedElementsToSort = selector.Provide(doc); 
                    // A null or empty provider result leaves the document unchanged and returns
                    // Succeeded, unlike SortMarkByXml, which returns Cancelled for an empty list.
                    if (!CollectionUtils.IsNullOrEmptyIList(providedElementsToSort))
                    {
                        List<SMConfig> smConfigs = new List<SMConfig>();
                        foreach (var path in xmlPaths)
                        {
                            var loadedConfig = ApplicationData.DeserializeXml(typeof(SMConfig), path) as SMConfig;
                            if (loadedConfig != null)
                            {
                                // Here the sort-mark parameter is taken from the configuration's
                                // own ConfigurationParameter rather than from the file name.
                                loadedConfig.PredefinedParameters.ParameterSortMark.InternalName = loadedConfig.ConfigurationParameter.InternalName;
                                smConfigs.Add(loadedConfig);
                            }
                        }
                        if (providedElementsToSort.Count == 0)
                        {
                            return Result.Cancelled;
                        }
                        var warnings = new List<Element>();
                        foreach (var config in smConfigs)
                        {
                            SMNumbering.SortMarkElements(new DocumentContainer(new UIApplication(doc.Application)),
                            providedElementsToSort.ToList(), config, out warnings);
                            DocumentRefreshUtils.RegenerateDocument(doc);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                return Result.Failed;
            }
            return Result.Succeeded;
        }
    }
}
