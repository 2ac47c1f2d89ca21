/*
 * Reads the library's details configurations from the "Details Configurations" folder under the
 * component library path and unit type. The main repository copies them into the user folder when
 * that folder holds none.
 */
using System.IO;
using BelveTra.Repository.Repositories.Implementations;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details
{
    public class FrameDetailsConfigurationRepositoryFromLibrary : GenericRepository<FrameDetailsConfiguration>
    {
        public override string GetPath()
        {
            var path = Path.Combine(
                    ConfigAppDomain.GetComponentLibaryPath(),
                    ConfigAppDomain.GetComponentLibraryUnitType(),
                    "Details Configurations");
            return path;
        }

        public FrameDetailsConfigurationRepositoryFromLibrary() : base(true)
        {
        }
    }
}
