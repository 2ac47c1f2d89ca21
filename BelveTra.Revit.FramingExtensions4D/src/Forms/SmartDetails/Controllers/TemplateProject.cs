/*
 * Locates a template project from a saved path setting and opens it when the file exists and was
 * saved in the running Revit version. It then copies a requested type's family from it into the
 * current document. GetTemplateFileIfExists and GetTemplateDocument swallow exceptions and return
 * an empty string or null, so callers only learn whether a template was found.
 */
using System.Collections.Generic;
using System.IO;
using BelveTra.CommonControls.UI.RepositoriesUI.RepositoryPath.Model;
using BelveTra.ElementUtils;
using BelveTra.Repository.Data.Factory.Interfaces;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers
{
    // The repository-path settings of 005, not the smart details ConfigurationPathConfig of the enclosing namespace.
    using ConfigurationPathConfig = BelveTra.CommonControls.UI.RepositoriesUI.RepositoryPath.Model.ConfigurationPathConfig;

    public class TemplateProject
    {
        public TemplateProject()
        {
        }

        public IRepository<ConfigurationPathConfig> GetConfigureTemplateProjectRepository()
        {
            // A new repository over TemplateProjectPathSettings.xml in the application data folder
            // is built on each call.
            return ConfigurationPathConfig.ConstructRepository(BelveTra.Utilities.AppDomainUtils.ApplicationData.GetFileName(@"TemplateProjectPathSettings.xml", false), new DefaultSettingsFactory());
        }

        public static string GetTemplateFileIfExists()
        {
            try
            {
                var tpp = new TemplateProject();
                var repo = tpp.GetConfigureTemplateProjectRepository();
                // A null loaded configuration gives a null path, which the blank check turns into
                // string.Empty.
                string path = repo.Load()?.GetPath();
                if (!string.IsNullOrWhiteSpace(path))
                {
                    if (File.Exists(path))
                    {
                        return path;
                    }
                }
            }
            catch
            {
            }

            return string.Empty;
        }

        public static Document GetTemplateDocument(Document doc)
        {
            Document template = null;
            try
            {
                if (doc != null)
                {
                    var path = GetTemplateFileIfExists();
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        if (File.Exists(path))
                        {
                            // BasicFileInfo reads the file's header without opening the document.
                            // A null result, or a file saved in another version, leaves template
                            // null.
                            var createdWithNewerVersionInfo = BasicFileInfo.Extract(path);
                            if (createdWithNewerVersionInfo?.IsSavedInCurrentVersion ?? false)
                            {
                                template = doc.Application.OpenDocumentFile(path);
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return template;
        }

        public Element FindElementInTemplateDocumentAndLoadFamily(Document currentDoc, string typeUid, string familyName, string typeName, IEnumerable<BuiltInCategory> validCategories)
        {
            // The template path is resolved and OpenDocumentFile is called on every call.
            var templateDoc = GetTemplateDocument(currentDoc);
            // When the current document is the template itself, nothing is copied and null is
            // returned.
            if (templateDoc != null && !currentDoc.IsDocumentsEqual(templateDoc))
            {
                var tfp = new TypesFromOtherDocumentProvider(templateDoc, DetailSettings.SmartDetailsTransaction);
                return tfp.CopyTypeFamilyToCurrentDocument(currentDoc, typeUid, familyName, typeName, validCategories);
            }

            return null;
        }
    }
}
