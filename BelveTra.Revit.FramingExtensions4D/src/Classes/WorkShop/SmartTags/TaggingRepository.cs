using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingDimensioning.DataAccess.ConfigurationRepositories;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags
{
    /// <summary>
    /// The tagging configurations on disk (one "Name.xml" per configuration in the folder set by
    /// SaveTaggingConfigPath) and the tag types of the current document.
    /// </summary>
    public class TaggingRepository
    {
        private static string _taggingConfigPath;
        private static ConfigurationFileRepository<TaggingConfiguration> _repository;
        private static List<TaggingConfiguration> _taggingConfigs;
        private static List<FamilySymbol> _documentTagTypes = new List<FamilySymbol>();

        public static void SaveTaggingConfigPath(string path)
        {
            if (path != _taggingConfigPath)
            {
                _taggingConfigPath = path;
                _repository = null;
                _taggingConfigs = null;
            }
        }

        /// <summary>With useCache the repository made before for the same folder is returned.</summary>
        public static ConfigurationFileRepository<TaggingConfiguration> GetRepository(bool useCache)
        {
            if (!useCache || _repository == null)
                _repository = new ConfigurationFileRepository<TaggingConfiguration>(_taggingConfigPath);
            return _repository;
        }

        /// <summary>With useCache the configurations read before are returned, else the folder is read again.</summary>
        public static List<TaggingConfiguration> GetTaggingConfigs(bool useCache)
        {
            if (!useCache || _taggingConfigs == null)
                _taggingConfigs = GetRepository(useCache).Get();
            return _taggingConfigs;
        }

        /// <summary>The configurations as the choices of a tagging template: ID and name.</summary>
        public static List<GuidAndName> GetAllTaggingConfigs(bool useCache)
        {
            return GetTaggingConfigs(useCache).Select(c => new GuidAndName(c.ID.ToString(), c.Name)).ToList();
        }

        public static void LoadDocumentTagTypes(Document doc)
        {
            _documentTagTypes = new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>()
                .Where(f => f.Family.FamilyCategory != null && f.Family.FamilyCategory.IsTagCategory).ToList();
        }

        /// <summary>
        /// The document's tag types for the tag categories of an element category, as a new list:
        /// the type's element id and its "Family : Type" name.
        /// </summary>
        public static List<GuidAndName> GetTagTypes(int category)
        {
            var tagCategories = TaggingRule.GetCategoryTagFromCategory(category).Select(c => (int)c).ToList();
            return _documentTagTypes.Where(f => tagCategories.Contains(f.Family.FamilyCategory.Id.IntegerValue))
                .Select(f => new GuidAndName(f.Id.IntegerValue.ToString(), f.FamilyName + " : " + f.Name)).ToList();
        }
    }
}
