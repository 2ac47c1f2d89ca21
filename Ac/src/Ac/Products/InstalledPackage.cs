using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ac.Products
{
    /// <summary>
    /// A package as installed in one folder: the product file found beside an assembly.
    /// </summary>
    public class InstalledPackageBase
    {
        public string Id { get; set; }
        public string Language { get; set; }
        public InstalledComponents InstalledComponents { get; set; } = new InstalledComponents();
    }

    public class InstalledComponents : List<InstalledComponent>
    {
        public InstalledComponent GetInstalledComponent(string id) => Find(c => c.Id == id);
    }

    public class InstalledComponent
    {
        public string Id { get; set; }
        /// <summary>Folder the component is installed in.</summary>
        public string ProgramLocation { get; set; }
    }

    public static class InstalledPackageAnalizer
    {
        /// <summary>
        /// The installation of the package that the assembly at assemblyLocation belongs to: the
        /// product file in its folder must describe the same package. Null otherwise.
        /// </summary>
        public static InstalledPackageBase GetInstalledPackage(Package package, string assemblyLocation)
        {
            string folder = Path.GetDirectoryName(assemblyLocation);
            Package installed = Package.Read(Path.Combine(folder, Package.ProductFileName));
            if (package?.Definition == null || installed?.Definition?.Id != package.Definition.Id)
                return null;
            var result = new InstalledPackageBase { Id = installed.Definition.Id, Language = installed.Definition.Language };
            result.InstalledComponents.AddRange(installed.Components.Select(c => new InstalledComponent { Id = c.Definition.Id, ProgramLocation = folder }));
            return result;
        }
    }
}
