/*
 * Wraps the sort-and-numbering model and keeps its four framing sort modes mutually exclusive.
 * Selecting one clears any other selected framing mode, while non-framing modes can be combined
 * freely.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.Numbering;
using BelveTra.CollectionExtensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.NumberingSetup.View.ViewModel
{
    public class SortAndNumberingConfigurationVm
    {
        public SortAndNumberingConfiguration Model { get; set; }

        public SortAndNumberingConfigurationVm(SortAndNumberingConfiguration model)
        {
            Model = model;

            // Handlers are attached only to the items present when the view model is built.
            model.Items.ForEach(x => x.PropertyChanged += IsSelectedChanged);
        }

        public List<MultiSelectSortNumberItemModel> Items { get => Model.Items;
            set => Model.Items = value;
        }

        private void IsSelectedChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MultiSelectSortNumberItemModel.IsSelected))
            {
                if (sender is MultiSelectSortNumberItemModel item && item.IsSelected)
                {
                    if (IsFraming(item))
                    {
                        // Clearing the others raises IsSelected changes again, but they arrive
                        // with IsSelected false and stop at the check above. For example,
                        // selecting by Id while by wall mark is selected unselects by wall mark.
                        Model.Items.Where(IsFraming).Where(x => x.Item != item.Item).ForEachExt(x => x.IsSelected = false);
                    }
                }
            }
        }

        /// <summary>
        /// True for the four structural framing sort modes; every other type counts as non-framing.
        /// </summary>
        private static bool IsFraming(MultiSelectSortNumberItemModel item)
        {
            if ((item.Item == SortAndNumberingType.SortStrFramingByAssemblyName
                 || item.Item == SortAndNumberingType.SortStrFramingById
                 || item.Item == SortAndNumberingType.SortStrFramingByWallMark)
                || item.Item == SortAndNumberingType.SortStructuralFramingFromStartToEnd)
            {
                return true;
            }

            return false;
        }
    }
}
