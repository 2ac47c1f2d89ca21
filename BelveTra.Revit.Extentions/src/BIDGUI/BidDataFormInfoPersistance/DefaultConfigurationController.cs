/*
 * Loads per-category defaults from a library folder into the data-grid filter. SetCategoryData
 * sets a category id first, and its BuiltInCategory name then picks the files: <name>.xml holds
 * the default parameter list and grouping_<name>.xml the default selection. Each load copies the
 * library file to the application-data file that the ElementInfoBidDataController names, then
 * reads it back from there. AddDefaultConfigurations scans the folder and lists each named
 * grouping file for the category that has exactly one matching parameter file.
 */
using BelveTra.ElementExtentions;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using BelveTra.Utilities;
using AppDomainUtils = BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.Extentions.BIDGUI.BidDataFormInfoPersistance
{
    public class DefaultConfigurationController
    {
        /// <summary>
        /// Stays zero until SetCategoryData runs; every file name these methods build comes from
        /// this value.
        /// </summary>
        int CategoryId = 0;
        string _folder;
        ElementInfoBidDataController _elementInfoControler;
        public DefaultConfigurationController(ElementInfoBidDataController elementInfoControler, string folder)
        {
            _elementInfoControler = elementInfoControler;
            _folder = folder;
        }
        public void SetCategoryData(int categoryId)
        {
            CategoryId = categoryId;
        }
        /// <summary>
        /// Only a set with exactly one category changes CategoryId. An empty or multi-category set
        /// leaves the previous value, and so does a null set, whose exception is swallowed.
        /// </summary>
        public void SetCategoryData(HashSet<ElementId> categories)
        {
            try
            {
                if (categories.Count == 1)
                {
                    CategoryId = categories.FirstOrDefault().IntegerValue;
                }
            }
            catch (Exception)
            {
            }
        }
        public void SetDefaultSelectedParameters(Group groupingSelectedParameters, ref ElementFilter elementFilter)
        {
            string fileFolder = Path.Combine(_elementInfoControler.LibraryLocation, _folder);
            string categoryIdString = GetCategoryIdString();

            if (String.IsNullOrEmpty(categoryIdString))
            {
                return;
            }

            // A category such as OST_Walls gives OST_Walls.xml in the library folder.
            string fullFileName = Path.Combine(fileFolder, categoryIdString + ".xml");

            string fullFileNameAppData = AppDomainUtils.ApplicationData.GetFilePath(_elementInfoControler.selectedParametersFileName);

            InputOutputUtilities.CopyFile(fullFileName, fullFileNameAppData);
            Thread.Sleep(400); // Avoid exception

            // This reads the same application-data file that the copy just wrote, so the copy must
            // come first.
            List<ParameterInfo> selectedParameters = (List<ParameterInfo>)AppDomainUtils.ApplicationData.DeserializeXml(typeof(List<ParameterInfo>), _elementInfoControler.selectedParametersFileName);
            // Each parameter becomes a field in the single given group and is appended to
            // elementFilter.Fields, which must already exist; names already present are added
            // again.
            if (selectedParameters != null)
            {
                foreach (ParameterInfo parameterInfo in selectedParameters)
                {
                    Field field = new Field();
                    field.Name = parameterInfo.Name;
                    field.mlCode = parameterInfo.mlCode;
                    field.GroupCollection = new List<string> { groupingSelectedParameters.Name };
                    elementFilter.Fields.Add(field);
                }
            }
        }

        string GetCategoryIdString()
        {
            // Casting an int to an enum does not throw, so this returns the member name, or the
            // number's digits when no member has that value.
            try
            {
                BuiltInCategory id = (BuiltInCategory)CategoryId;
                return id.ToString();
            }
            catch (Exception)
            {
            }
            return null;
            
        }
        public void SetDefaultFilterSelected(ElementFilter filter, ref ElementFilterSelected filterSelected)
        {
            string fileFolder = Path.Combine(_elementInfoControler.LibraryLocation, _folder);
            string categoryIdString = GetCategoryIdString();
            if (String.IsNullOrEmpty(categoryIdString))
            {
                return;
            }
            string groupingFileName = "grouping_" + categoryIdString + ".xml";

            string fullFileName = Path.Combine(fileFolder, groupingFileName);

            string fullFileNameAppData = AppDomainUtils.ApplicationData.GetFilePath(_elementInfoControler.groupingFileName);

            InputOutputUtilities.CopyFile(fullFileName, fullFileNameAppData);
            Thread.Sleep(400); // Avoid exception

            // DeserializeSelected reads filter.SerializationName, so the copied grouping file is
            // picked up only when that name equals the controller's groupingFileName.
            filterSelected = filter.DeserializeSelected();
        }
        public void AddDefaultConfigurations(ref System.Data.DataTable dt)
        {
            try
            {
                // This takes the part after the first underscore, so OST_Walls gives Walls. A name
                // with no underscore throws, and the catch adds no rows.
                string categoryName = GetCategoryIdString().Split('_')[1];

                string fileFolder = System.IO.Path.Combine(_elementInfoControler.LibraryLocation, _folder);
                string[] files = System.IO.Directory.GetFiles(fileFolder);
                // Each file name without its extension is split on underscores. The first part
                // must be grouping, and the category is part two of a two-part name or part three
                // of a longer one, so grouping_Walls and grouping_OST_Walls both match Walls.
                var query = files.Select(item => new { item, fn = System.IO.Path.GetFileNameWithoutExtension(item) }).
                    Select(a => new { aa = a, sa = a.fn.Split('_') }).
                    Select(a => new { a, grouping = a.sa.Length > 0 ? a.sa[0] : "" }).
                    Select(a => new { aaa = a, cat = a.a.sa.Length == 2 ? a.a.sa[1] : a.a.sa.Length > 2 ? a.a.sa[2] : "" }).

                    Where(a => a.aaa.grouping == "grouping" && a.cat == categoryName).

                    Select(a => new { a.aaa.a.aa.fn, a.cat, FullName = a.aaa.a.aa.item });
                
                foreach (var item in query)
                {
                    ElementFilterSelected filterSelected = ElementFilterSelected.DeserializeXml(item.FullName);
                    if (filterSelected == null)
                    {
                        continue;
                    }
                    if (string.IsNullOrEmpty(filterSelected.ConfigurationName))
                    {
                        continue;
                    }
                    // Substring(9) drops the nine-character grouping_ prefix, so
                    // grouping_OST_Walls pairs with any file named OST_Walls, whatever its
                    // extension.
                    var pairedFiles = files.Select(item1 => new { item1, fn = System.IO.Path.GetFileNameWithoutExtension(item1) }).Where(a => a.fn == item.fn.Substring(9)).Select(a => new { a.fn, FullName = a.item1 });
                    // A row is added only when exactly one such file exists. Its path, the
                    // configuration name, a null and true fill the first four columns of dt.
                    if (pairedFiles.Count() == 1)
                    {
                        string itemFile = "";
                        foreach (var pairedFile in pairedFiles)
                        {
                            itemFile = pairedFile.FullName.ToString();
                        }
                        dt.Rows.Add(itemFile, filterSelected.ConfigurationName, null, true);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
