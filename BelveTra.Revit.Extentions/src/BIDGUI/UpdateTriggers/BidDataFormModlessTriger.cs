using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.BIDGUI.Forms;
using BelveTra.Revit.Extentions.Common;

namespace BelveTra.Revit.Extentions.BIDGUI.UpdateTriggers
{
    /// <summary>
    /// The model-change updater of the modeless bid data window (the Modify elements window's
    /// updater, registered and removed the same way): refreshes the rows of the changed elements.
    /// </summary>
    public class BidDataFormModlessTriger : ModifyModlessTriger, IUpdater
    {
        public FormBidData formBidData;

        public BidDataFormModlessTriger(AddInId addInId) : base(addInId) { }

        public void SetModifyForm(ref FormBidData formBidData)
        {
            this.formBidData = formBidData;
        }

        /// <summary>Skipped while the grid writes to the model itself (ExecuteUpdater off).</summary>
        public new void Execute(UpdaterData data)
        {
            if (formBidData == null || formBidData.IsDisposed || !formBidData.bidData.ExecuteUpdater)
                return;
            var elements = data.GetModifiedElementIds().Concat(data.GetAddedElementIds()).Select(id => _document.GetElement(id)).Where(e => e != null).ToList();
            var parameterNames = (formBidData.bidData.BidDataHolder.SelectedParameters ?? new System.Collections.Generic.List<ElementExtentions.ParameterInfo>()).Select(p => p.Name).ToList();
            formBidData.bidData.RefreshDataLIGHT(elements, parameterNames, data.GetAddedElementIds().Count > 0);
        }
    }
}
