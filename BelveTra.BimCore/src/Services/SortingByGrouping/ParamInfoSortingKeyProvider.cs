/*
 * Builds a sorting key for a BIM element from one parameter: the element's Revit element goes
 * through the element value provider, and that result through the formatter. The sort order it
 * carries is read by the sorter, which sorts descending only for Descending and ascending
 * otherwise.
 */
using System.Data.SqlClient;
using Autodesk.Revit.DB;
using BelveTra.Common.Grouping;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.BimCore.Models.BimElement;

namespace BelveTra.BimCore.Services.SortingByGrouping;

public class ParamInfoSortingKeyProvider : ISortingKeyProvider<IBimElement>
{
    public string Guid { get; set; }
    public string Name { get; set; }
    public IValueProvider<object, object> KeyValueFormatter { get; set; } = new BelveTra.Common.ValueProviders.Implementations.GenericEmptyValueProvider<object>();

    public IValueProvider<Element, object> KeyValueProviderByElement { get; set; } = new EmptyValueProvider<Element, Parameter, object>();
	public SortOrder Order { get; set; } = SortOrder.Unspecified; // отвечает за тип сортировки: по возрастанию или убыванию
	public string SplitValueCharacter { get; set; }
	public int TakeSplitMember { get; set; }
    public int NumberOfLetters { get; set; }
	public IValueProvider<IBimElement, object> KeyValueProvider { get; set; }

	/// <summary>
	/// The formatter is not a constructor argument; unless it is set afterwards, the default empty
	/// value provider stays in place.
	/// </summary>
	public ParamInfoSortingKeyProvider(
		string name,
		string guid,
		IValueProvider<Element, object> keyValueProviderByElement,
		SortOrder order)
	{
		Name = name;
		Guid = guid;
		KeyValueProviderByElement = keyValueProviderByElement;
		Order = order;
	}
	public object Provide(IBimElement item)
        => KeyValueFormatter.Provide(KeyValueProviderByElement.Provide(item.E));

    /// <summary>
    /// Returns the name, so the key shows as its name wherever it is converted to text.
    /// </summary>
    public override string ToString() => Name;
}
