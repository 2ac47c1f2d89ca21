/*
 * Holds one lock flag for a grid group, false unless set through the property or the bool
 * constructor. VGridSchema serializes this object to XML for its ExtendInfo field, and
 * GroupingSchema hands it to MepSchemaSubclass.
 */
using BelveTra.Revit.Extentions.InsertElements.Grouping;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Grouping;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Binding;

namespace BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Schemas
{
    public class LockedGroupExtendInfo
    {
        public bool GroupLocked
        {
            set
            {
                _groupLocked = value;
            }
            get
            {
                return _groupLocked;
            }
        }
        bool _groupLocked = false;

        public LockedGroupExtendInfo()
        {
        }

        public LockedGroupExtendInfo(bool lockGroup)
        {
            _groupLocked = lockGroup;
        }
    }
}
