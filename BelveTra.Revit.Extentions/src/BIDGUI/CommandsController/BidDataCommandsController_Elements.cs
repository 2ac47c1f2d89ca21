/*
 * Registers the bid data grid's element commands: after the base controller's own commands, each
 * command name from GlobalConstants is bound to the matching click handler of the UcBidData
 * control given to the constructor.
 */
using BelveTra.Revit.Extentions.BIDGUI.UserControls;

namespace BelveTra.Revit.Extentions.BIDGUI.CommandsController
{
    /// <summary>The grid's commands and those that change the elements of the rows.</summary>
    public class BidDataCommandsController_Elements : BidDataCommandsController
    {
        public BidDataCommandsController_Elements(UcBidData bidData) : base(bidData) { }

        public override void AddCommandsToCommandManager()
        {
            // Called first, so the base controller's grid commands are in the command manager
            // before the element commands are added beside them.
            base.AddCommandsToCommandManager();
            AddCommand(GlobalConstants.menuItemDeleteRows, BidData.menuItemDeleteRows_Click);
            AddCommand(GlobalConstants.menuItemCopyValue, BidData.menuItemCopyValue_Click);
            AddCommand(GlobalConstants.menuItemSortMark, BidData.menuItemSortMark_Click);
            AddCommand(GlobalConstants.menuItemCopyHostElementMark, BidData.menuItemCopyHostElementMark_Click);
            AddCommand(GlobalConstants.menuItemSetSwingDirection, BidData.menuItemSetSwingDirection_Click);
            AddCommand(GlobalConstants.menuItemCreateSchedule, BidData.menuItemCreateSchedule_Click);
            AddCommand(GlobalConstants.menuItemChangeValue, BidData.menuItemChangeValue_Click);
        }
    }
}
