using System.IO;
using BelveTra.Repository.Repositories.Implementations;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Numbering
{
    /// <summary>
    /// Read-only source of the shipped numbering setups, found under the library path for the
    /// current unit type.
    /// </summary>
    public class NumberingSetupRepositoryFromLibrary : GenericRepository<NumberingSetupConfiguration>
    {
        public override string GetPath()
        {
            return Path.Combine(
                ConfigAppDomain.GetComponentLibaryPath(),
                ConfigAppDomain.GetComponentLibraryUnitType(),
                "Numbering Setup Configurations");
        }

        public NumberingSetupRepositoryFromLibrary() : base(true)
        {
        }
    }
}
