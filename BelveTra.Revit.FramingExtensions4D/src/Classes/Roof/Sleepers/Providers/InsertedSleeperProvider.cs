/*
 * Collects sleepers that were inserted earlier. An element qualifies only if it passes both a
 * structural-material filter and the sleeper schema's HasInfo check. Provide first takes matching
 * elements from the current selection and, when that is not enough, prompts the user to pick them.
 * It returns null when nothing is found or any step throws.
 */
using BelveTra.Common.Filtering.Implementations;
using BelveTra.Common.Filtering.Implementations.Filters.ElementFilters;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.Filtering.SelectionFilters;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.PersistanceUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.SideBeams;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers.Providers;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers.Providers
{	
	/// <summary>
	///	Selects inserted sleepers from the current selection or from user input.
	/// </summary>
	internal class InsertedSleeperProvider : IProvider<List<Element>>
	{
		#region Fields
		private readonly DocumentContainer _docH;
		private readonly IProvider<GeneralElementSchema<SleeperInsertionInfo>> _girderPersistanceSchemaProvider;
		private string _selectionMessage;

		/// <summary>
		/// Set from the constructor. It decides when the current selection is accepted and is
		/// passed on to the pick prompt.
		/// </summary>
		private int _count = 1;
		#endregion


		public InsertedSleeperProvider(DocumentContainer docH, IProvider<GeneralElementSchema<SleeperInsertionInfo>> girderPersistanceSchemaProvider, int count, string selectionMessage)
		{
			_docH = docH;
			_count = count;
			_girderPersistanceSchemaProvider = girderPersistanceSchemaProvider;
			_selectionMessage = selectionMessage;
		}



		#region IProvider Members
		/// <summary>
		///	Returns elenemts for insertion, either select them, or get already inserted so we can Refresh
		/// </summary>
		/// <returns></returns>
		public List<Element> Provide()
		{
			try
			{
				ISelectionFilter sf = new SelectionFilterWithIFilter(ConstructSelectionFilter());


				//	1) Try to get from user select
				var elements = SelectionUtils.GetElementsFromSelection(_docH.UiDoc, sf);
				// && binds tighter than ||. The user is prompted when the filtered selection is
				// empty, or when exactly one element is wanted and the selection does not hold
				// exactly one. With _count 0 and a null selection result, no prompt happens and
				// null is returned.
				if (elements?.Count == 0 || _count == 1 && elements?.Count != 1)
					elements = SelectionUtils.PromptUserToSelectInModelMultiEscape(_docH.UiDoc, ObjectType.Element, sf, _selectionMessage, false, _count);
				
				if (elements?.Count > 0) 
					return elements;

				//	4) Can't find 
				return null;
			}
			catch { }
			return null;
		}

		#endregion-//IProvider Members




		#region Utilities
		private IFilter<Element> ConstructSelectionFilter()
		{
			GeneralElementSchema<SleeperInsertionInfo> psc = _girderPersistanceSchemaProvider.Provide();

			ICompositionFilter<Element> fComp = new CompositeElementAndFilter<Element>();

			fComp.Filters.Add(GirderSideBeamsProvider.GetStrMaterialFilter());
			// Only elements that carry sleeper insertion data stored under this schema pass.
			fComp.Filters.Add(new ElementPredicateFilter(psc.HasInfo));

			return fComp;
		}
		#endregion-//Utilities
	}
}
