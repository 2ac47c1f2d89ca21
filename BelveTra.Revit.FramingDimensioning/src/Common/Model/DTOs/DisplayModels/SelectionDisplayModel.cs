/*
 * Holds the selected DisplayModel, which starts as a new empty instance rather than null.
 */
using BelveTra.Common.Model;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.Common.Model.DTOs.DisplayModels
{
    public class SelectionDisplayModel
    {
        public SelectionDisplayModel()
        {
            SelectedModel = new DisplayModel();
        }

        public DisplayModel SelectedModel { get; set; }
    }
}
