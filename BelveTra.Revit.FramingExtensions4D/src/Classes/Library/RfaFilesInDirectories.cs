namespace BelveTra.Revit.FramingExtensions4D.Classes.Library
{
    using Autodesk.Revit.DB;
    using System.Collections.Generic;
using System.IO;
using BelveTra.Utilities.FileUtils;
using System.Linq;
using BelveTra.ElementExtentions;
using BelveTra.ElementExtentions.FamilyLoaderOptions;

    /// <summary>
    /// Maps family file names without extension to all matching files in the given folders, top
    /// level only.
    /// </summary>
    public class RfaFilesInDirectories
    {
        protected Dictionary<string, List<string>> _familyNameToFileMap;

        public void Init(List<string> familyDirectories)
        {
            // Init replaces any previous map, so folders from earlier calls are dropped.
            this._familyNameToFileMap = new Dictionary<string, List<string>>();

            foreach (var directory in familyDirectories)
            {
                var files = new FileListProvider(directory, SearchOption.TopDirectoryOnly).GetObjectsFromPath(true);

                foreach (var file in files)
                {
                    var name = Path.GetFileNameWithoutExtension(file);

                    // The same file name in several folders keeps every path, in folder order;
                    // FindFamily uses the first.
                    if (this._familyNameToFileMap.ContainsKey(name))
                    {
                        this._familyNameToFileMap[name].Add(file);
                    }
                    else
                    {
                        this._familyNameToFileMap.Add(name, new List<string>() { file });
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty string, not null, when the name is unknown; the lookup is
        /// case-sensitive.
        /// </summary>
        protected string FindFamily(string familyName)
        {
            if (this._familyNameToFileMap.ContainsKey(familyName))
            {
                return this._familyNameToFileMap[familyName].FirstOrDefault();
            }

            return string.Empty;
        }

        /// <summary>
        /// Loads the family from the first matching file found in the library directories.
        /// </summary>
        /// <param name="doc">Document to load the family into.</param>
        /// <param name="familyName">Name of the family file without extension.</param>
        public Family LoadFamily(Document doc, string familyName)
        {
            Family family = null;

            try
            {
                if (!string.IsNullOrWhiteSpace(familyName))
                {
                    string path = FindFamily(familyName);

                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        // The result value is passed by reference but not read afterwards; only
                        // the returned family matters.
                        var result = LoadFamilyResult.ParameterNotFoundNotLoaded;

                        family = FamilyLoaderUtilities.LoadFamilyDoNotOverwriteParameters(
                            doc,
                            path,
                            false,
                            ref result,
                            string.Empty);
                    }
                }
            }
            catch
            {
            }
            return family;
        }

        /// <summary>
        /// Loads the named type from the first matching family file found in the library directories.
        /// </summary>
        /// <param name="doc">Document to load the family into.</param>
        /// <param name="familyName">Name of the family file without extension.</param>
        /// <param name="typeName">Name of the type as defined in the family file.</param>
        public FamilySymbol LoadTypeByNameInTxtFile(Document doc, string familyName,
            string typeName)
        {
            FamilySymbol symbol = null;

            try
            {
                if (!string.IsNullOrWhiteSpace(familyName))
                {
                    string path = FindFamily(familyName);

                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        // The load options are passed so an existing family in the document is not
                        // overwritten.
                        doc.LoadFamilySymbol(
                            path, typeName,
                            new FamilyLoadOptionsDoNotOvewrite(), out symbol);
                    }
                }
            }
            catch
            {
            }
            return symbol;
        }
    }
}
