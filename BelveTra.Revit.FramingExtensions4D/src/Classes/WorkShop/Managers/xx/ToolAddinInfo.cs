/*
 * Holds a Revit AddInId in one object so the identity of the running add-in can be passed around;
 * the constructor simply stores it.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx
{
    public class ToolAddinInfo
    {
        private AddInId _currentAddInId;
        public AddInId CurrentAddInId
        {
            get
            {
                return this._currentAddInId;
            }
            set
            {
                this._currentAddInId = value;
            }
        }

        public ToolAddinInfo(AddInId addinId)
        {
            this.CurrentAddInId = addinId;
        }

    }
}
