/*
 * Specializes IGetRepositoryWithMaybe for DisplayModel items as the dimension types repository,
 * adding no members.
 */
using BelveTra.Common.Model;
using BelveTra.Repository.Repositories.Interfaces;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.DataRepositories
{
    public interface IDimensionTypesRepository : IGetRepositoryWithMaybe<DisplayModel>
    {
    }
}
