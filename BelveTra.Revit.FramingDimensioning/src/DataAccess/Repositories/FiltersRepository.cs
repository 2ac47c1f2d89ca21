/*
 * Builds a fixed in-memory catalogue of filter providers once, at construction, keyed by string
 * id, and serves it either as a full list or as a lookup by id that yields an empty Maybe for
 * unknown ids.
 */
namespace BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;

using BelveTra.CollectionExtensions;
using BelveTra.Common.Model;
using BelveTra.Revit.FramingDimensioning.Common.Providers;
using BelveTra.Revit.FramingDimensioning.Common.Providers.FilterProviders;
using BelveTra.Repository.Repositories.Interfaces;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Repository for getting pre-defined filters
/// </summary>
public class FiltersRepository : IGetRepositoryWithMaybe<DisplayModel<IFilterProvider>>, IGetRepositoryWithId<DisplayModel<IFilterProvider>>
{
	/// <summary>
	/// Declared nullable but always filled by the constructor, so the null-forgiving reads in both
	/// Get methods hold.
	/// </summary>
	private Dictionary<string, DisplayModel<IFilterProvider>>? _filters = null;

	/// <summary>
	/// Constructor
	/// </summary>
	public FiltersRepository()
	{
		this.Initialize();
	}

	/// <inheritdoc/>
	public List<DisplayModel<IFilterProvider>> Get()
		=> this._filters!.Values.ToList();

	private void Initialize()
	{
		this._filters = new()
		{
			{ "1", new(
				"1",
				"Equals",
				new TextEqualFilterProvider()) }
		};
	}

	/// <inheritdoc/>
	public Maybe<DisplayModel<IFilterProvider>> Get(string id)
	{
		// A null id throws here rather than returning None.
		if (!this._filters!.ContainsKey(id.ToString()))
		{
			return Maybe<DisplayModel<IFilterProvider>>.None();
		}

		// The key is known to exist at this point, so indexing cannot throw.
		return Maybe<DisplayModel<IFilterProvider>>.Some(this._filters[id]);
	}
}
