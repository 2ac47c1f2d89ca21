/*
 * Converts join configurations between the editing view model (CustomJoinVm, whose items carry
 * their own type) and connection objects whose items pair each join item with a type definition.
 * The ConvertToWithTypes overloads copy name, GUID and identity and wrap each item with its type.
 * When any item has no type, they refill the types of all items from a lookup connection, with
 * separate plan (not rotated) and side (Rotate90) templates. ConvertToTypeConfiguration goes the
 * other way and refreshes each type against the static document first.
 */
using System.Linq;
using BelveTra.CommonControls.UI.ItemsSelection;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Controlers
{
	public static class CustomConnectionToConnectionWithTypesConverter
	{
		/// <summary>
		/// Creates an empty target and hands it to the three-argument overload, so the result is
		/// never null.
		/// </summary>
		public static CustomConnectionBaseBase ConvertToWithTypes(CustomJoinVm from, CustomConnectionBaseBase lookupTypesFrom)
		{
			var to = new CustomConnectionBaseBase();
			return ConvertToWithTypes(from, to, lookupTypesFrom);
		}

		/// <summary>
		/// Настройки типов не совпадают, поскольку в модели присутствует две группы по 4 позиции, с настройками типов для вертикальной проекции и с настройками типов для горизотальной проекции.
		/// В окне добавления коннекшенов, присутствует только один набор настроек.
		/// Этот метод создает для каждого набора в модели свои настройки, дублируя их из группы настроект в выборе типов в окне для StructureLocationPlan и StructureLocationElevation, 
		/// если повороты одного или второго набора сформированы одинаково.
		/// В противном случае копирует настройку типа с вида StructureLocationPlan в вид StructureLocationElevation если поворот совпадает
		/// </summary>
		public static CustomConnectionBaseBase ConvertToWithTypes(CustomJoinVm from, CustomConnectionBaseBase to, CustomConnectionBaseBase lookupTypesFrom)
		{
			// If from or to is null, nothing is copied and to is returned as passed.
			if (from != null && to != null)
			{
				to.ConfigurationName = from.ConfigurationName;
				to.GUID = from.GUID;
				to.Identity = new CustomJoinTypeIdentity(from.Identity);

				if (lookupTypesFrom != null)
				{
					to.LinkWithConfiguration = lookupTypesFrom.LinkWithConfiguration;
				}

				var items = new ObservableCollectionEx<CustomJoinItemWithType>();
				var hasNotAssigned = false;
				foreach (var item in from.Items)
				{
					// Later steps work on the value CloneXML returns, not on the item taken from
					// from.Items.
					var newCopy = ObjectCopier.CloneXML(item);
					if (newCopy.TypeDefinition != null)
					{
						newCopy.TypeDefinition.IsDepthDefinedByExternalSources = newCopy.DepthByLayer;
						items.Add(new CustomJoinItemWithType { JoinItemDefinition = newCopy, TypeDefinition = newCopy.TypeDefinition });
					}
					else
					{
						// An item with no type gets an empty placeholder and sets the flag that
						// triggers the lookup pass below.
						items.Add(new CustomJoinItemWithType { JoinItemDefinition = newCopy, TypeDefinition = new SerializedTypeByDepth() });
						hasNotAssigned = true;
					}
				}

				// Once a single item lacks a type, every item is overwritten, including items that
				// already had one. Example: lookup has a typed non-rotated item A and no typed
				// rotated item, so plan = A and side = new from A, and all items end up built from
				// A.
				if (lookupTypesFrom != null && hasNotAssigned)
				{
					var tempPlanView = lookupTypesFrom.Items.Where(x => !x.JoinItemDefinition.Rotate90 && x.TypeDefinition != null).Select(x => x.TypeDefinition).FirstOrDefault();
					var tempSideView = lookupTypesFrom.Items.Where(x => x.JoinItemDefinition.Rotate90 && x.TypeDefinition != null).Select(x => x.TypeDefinition).FirstOrDefault();

					// Each template falls back to the other. If neither exists, side becomes an
					// empty type and plan is then built from it.
					if (tempSideView == null)
					{
						if (tempPlanView != null)
						{
							tempSideView = new SerializedTypeByDepth(tempPlanView);
						}
						else
						{
							tempSideView = new SerializedTypeByDepth();
						}
					}
					// By this point tempSideView is never null.
					if (tempPlanView == null)
					{
						tempPlanView = new SerializedTypeByDepth(tempSideView);
					}

					foreach (var item in items)
					{
						// The wrapper and its join item each receive their own newly constructed
						// type built from the template.
						if (item.JoinItemDefinition.Rotate90)
						{
							item.TypeDefinition = new SerializedTypeByDepth(tempSideView);
							item.JoinItemDefinition.TypeDefinition = new SerializedTypeByDepth(tempSideView);
						}
						else
						{
							item.TypeDefinition = new SerializedTypeByDepth(tempPlanView);
							item.JoinItemDefinition.TypeDefinition = new SerializedTypeByDepth(tempPlanView);
						}
					}
				}

				to.Items = items;
			}
			return to;
		}

		/// <summary>
		/// Unlike the overload above, this keeps from's JoinItemDefinition objects in the result.
		/// The depth flag and any lookup types are therefore written onto from's items too.
		/// customConnectionBase is dereferenced for each item, so it must be non-null whenever from
		/// has items.
		/// </summary>
		public static CustomConnectionBaseBase ConvertToWithTypes(CustomConnectionBaseBase from, CustomConnectionBaseBase lookupTypesFrom, CustomConnectionBase customConnectionBase)
		{
			var to = new CustomConnectionBaseBase();

			if (from != null)
			{
				to.ConfigurationName = from.ConfigurationName;
				to.GUID = from.GUID;

				if (lookupTypesFrom != null)
				{
					to.LinkWithConfiguration = lookupTypesFrom.LinkWithConfiguration;
				}
				to.Items = new ObservableCollectionEx<CustomJoinItemWithType>();
				to.Identity = new CustomJoinTypeIdentity(from.Identity);

				bool hasNotAssigned = false;
				foreach (var item in from.Items)
				{
					if (item.JoinItemDefinition.TypeDefinition != null)
					{
						// This writes the depth flag on the definition's type, which the wrapper
						// added next takes.
						item.JoinItemDefinition.TypeDefinition.IsDepthDefinedByExternalSources = item.JoinItemDefinition.DepthByLayer;
						to.Items.Add(new CustomJoinItemWithType { JoinItemDefinition = item.JoinItemDefinition, TypeDefinition = item.JoinItemDefinition.TypeDefinition });
					}
					else
					{
						// Untyped items are wrapped with the copy constructor and marked for the
						// lookup pass.
						to.Items.Add(new CustomJoinItemWithType(item));
						hasNotAssigned = true;
					}
				}

				if (lookupTypesFrom != null && hasNotAssigned)
				{
					var tempPlanView = lookupTypesFrom.Items.Where(x => !x.JoinItemDefinition.Rotate90 && x.TypeDefinition != null).Select(x => x.TypeDefinition).FirstOrDefault();
					var tempSideView = lookupTypesFrom.Items.Where(x => x.JoinItemDefinition.Rotate90 && x.TypeDefinition != null).Select(x => x.TypeDefinition).FirstOrDefault();

					if (tempSideView == null)
					{
						if (tempPlanView != null)
						{
							tempSideView = new SerializedTypeByDepth(tempPlanView);
						}
						else
						{
							tempSideView = new SerializedTypeByDepth();

							// With no typed item in the lookup, the side template takes the first
							// non-null TypeUID offered by customConnectionBase's combo list; the
							// plan template is then built from it.
							var firstOrDefault = customConnectionBase.ComboBoxRevitVMDataContext.Items.FirstOrDefault(x => x.TypeUID != null);

							if (firstOrDefault != null)
							{
								tempSideView.TypeUID = firstOrDefault.TypeUID;
							}
						}
					}
					if (tempPlanView == null)
					{
						tempPlanView = new SerializedTypeByDepth(tempSideView);
					}

					foreach (var item in to.Items)
					{
						if (item.JoinItemDefinition.Rotate90)
						{
							item.TypeDefinition = new SerializedTypeByDepth(tempSideView);
							item.JoinItemDefinition.TypeDefinition = new SerializedTypeByDepth(tempSideView);
						}
						else
						{
							item.TypeDefinition = new SerializedTypeByDepth(tempPlanView);
							item.JoinItemDefinition.TypeDefinition = new SerializedTypeByDepth(tempPlanView);
						}
					}
				}
				// Each item gets its own combo view model over the shared list, preselected by its
				// TypeUID, so item.TypeDefinition must be set by this point.
				foreach (var item in to.Items)
				{
					item.ComboBoxRevitVMDataContext = new ComboBoxRevitVM(customConnectionBase.ComboBoxRevitVMDataContext.Items, item.TypeDefinition.TypeUID);
				}
			}
			return to;
		}

		/// <summary>
		/// Reverse conversion. A null from yields an empty view model with no items collection
		/// assigned.
		/// </summary>
		public static CustomJoinVm ConvertToTypeConfiguration(CustomConnectionBaseBase from)
		{
			var to = new CustomJoinVm();
			if (from != null)
			{
				to.ConfigurationName = from.ConfigurationName;
				to.GUID = from.GUID;
				to.Items = new ObservableCollectionEx<ItemInJoinVm>();
				foreach (var item in from.Items)
				{
					// Refreshes type info against GLOBAL_SETTINGS.DocumentStatic, then stores the
					// wrapper's type on the join item before adding that item, so the view model
					// sees the refreshed type.
					item.TypeDefinition.UpdateTypeInfo(GLOBAL_SETTINGS.DocumentStatic, false);

					item.JoinItemDefinition.TypeDefinition = item.TypeDefinition;
					to.Items.Add(item.JoinItemDefinition);
				}
				to.Identity = new CustomJoinTypeIdentity(from.Identity);
			}
			return to;
		}
	}
}
