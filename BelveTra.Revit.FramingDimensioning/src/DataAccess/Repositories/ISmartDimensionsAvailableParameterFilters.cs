/*
 * Declares a repository contract for filters that test an Element's Parameter against an object
 * value, reachable by category, optional match or id, and as category-keyed lists.
 */
using BelveTra.Common.Filtering;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Repository.Repositories;
using BelveTra.Repository.Repositories.Interfaces;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.DataAccess.Repositories
{
	public interface ISmartDimensionsAvailableParameterFilters:
		IGetRepositoryWithCategory<IFilterBy<Element, Parameter, object>>,
		IGetRepositoryWithMaybe<IFilterBy<Element, Parameter, object>>,
		IGetRepositoryWithId<IFilterBy<Element, Parameter, object>>
	{
		List<IFilterBy<Element, Parameter, object>> GetForCatagory(int categoryId);

		/// <summary>
		/// Takes no category, unlike the lookup above.
		/// </summary>
		List<IFilterBy<Element, Parameter, object>> Get();

		/// <summary>
		/// Only a getter is declared, but callers still receive the dictionary itself, keyed by
		/// integer category id.
		/// </summary>
		Dictionary<int, List<IFilterBy<Element, Parameter, object>>> CachedParametersByCategory { get; }
	}
}
