/*
 * Indexes family files from one directory by passing it as the only entry to the base Init, so
 * lookups search just that top-level folder.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Library
{
    using System.Collections.Generic;

    public class RfaFilesInMainLibraryDirectory : RfaFilesInDirectories
    {
        public RfaFilesInMainLibraryDirectory(string mainFamiliesDirectory)
        {
            this.Init(new List<string>() { mainFamiliesDirectory});
        }
    }
}
