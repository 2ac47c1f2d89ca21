using System;
using System.IO;

namespace BelveTra.Utilities.Extensions
{
    public static class DirectoryInfoExtensions
    {
        /// <summary>  
                     /// Gets previous folder in  tree
                     /// </summary>  
                     /// <param name="directory">The directory</param>  
                     /// <returns>Previous folder</returns>  
        public static DirectoryInfo GetPrevious(this DirectoryInfo directory)
        {
            // Cuts at the last backslash; a trailing backslash returns the same folder, and a root
            // drive gives "C:".
            int index = directory.FullName.LastIndexOf('\\');
            return new DirectoryInfo(directory.FullName.Substring(0, index));
        }
    }
}
