using System.Linq;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.BIDGUI.CommandsController;
using BelveTra.Revit.Extentions.BIDGUI.UserControls;
using BelveTra.Revit.Extentions.BIDGUI.Utils;

namespace BelveTra.Revit.Extentions.BIDGUI.ElementViewController
{
    /// <summary>Shows the elements of the selected rows in the model (selects them and zooms to them).</summary>
    public class ElementViewControl
    {
        public const string menuItemShowElements = "menuItemShowElements";
        readonly UcBidData _bidData;
        readonly string _elementColumn;
        readonly DocumentContainer _docHolder;

        public ElementViewControl(UcBidData bidData, string elementColumn, DocumentContainer docHolder)
        {
            _bidData = bidData;
            _elementColumn = elementColumn;
            _docHolder = docHolder;
        }

        /// <summary>Adds its command to the grid's commands.</summary>
        public void InitializeConroller()
        {
            _bidData.CommandsController?.AddCommand(menuItemShowElements, (s, e) => ShowSelectedElements());
        }

        public void ShowSelectedElements()
        {
            var ids = BidDataUtils.GetSelectedElements(_bidData.dataGridView).Select(el => el.Id).ToList();
            if (ids.Count == 0)
                return;
            _docHolder.ActiveUiDocument.Selection.SetElementIds(ids);
            _docHolder.ActiveUiDocument.ShowElements(ids);
        }
    }
}
