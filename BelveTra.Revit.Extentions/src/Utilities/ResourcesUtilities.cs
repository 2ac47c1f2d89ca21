using System.Collections.Generic;
using System.Linq;
using System.Resources;

namespace BelveTra.Revit.Extentions.Utilities
{
    public static class ResourcesUtilities
    {
        /// <summary>
        /// The resource manager of the list with the given base name, or null.
        /// </summary>
        public static ResourceManager GetResourceManager(List<ResourceManager> resourceManagers, string baseName)
        {
            return resourceManagers?.FirstOrDefault(r => r != null && r.BaseName == baseName);
        }
    }
}
