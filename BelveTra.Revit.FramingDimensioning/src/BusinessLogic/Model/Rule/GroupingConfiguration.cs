/*
 * Holds three dimension group selections, which the constructor fills so the array is set as soon
 * as the object exists.
 */
using BelveTra.Common.Model;
using BelveTra.Revit.FramingDimensioning.Common.Model.DTOs.DisplayModels;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule
{
    public class GroupingConfiguration
    {
        public GroupingConfiguration()
        {
            Initialize();
        }

        public SelectionDisplayModel[] DimensionGroups { get; set; }

        private void Initialize()
        {
            // Each slot gets its own SelectionDisplayModel and DisplayModel built from "0" and an
            // empty string, so changing one group leaves the others untouched.
            DimensionGroups = new SelectionDisplayModel[]{
                new SelectionDisplayModel{ SelectedModel = new DisplayModel("0", string.Empty)},
                new SelectionDisplayModel{ SelectedModel = new DisplayModel("0", string.Empty)},
                new SelectionDisplayModel{ SelectedModel = new DisplayModel("0", string.Empty)},
            };
        }
    }
}
