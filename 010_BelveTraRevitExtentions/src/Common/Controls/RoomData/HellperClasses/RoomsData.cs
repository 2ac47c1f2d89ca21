using System;
using System.Collections.Generic;
using System.Linq;
using AppDomainUtils = BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses
{
    /// <summary>
    /// The room data settings (yes/no options by name), kept as XML in the application data
    /// folder.
    /// </summary>
    public class RoomsData
    {
        public List<RoomsDataProperty> Properties = new List<RoomsDataProperty>();

        /// <summary>The room data command is offered for a selection of rooms only.</summary>
        public static bool SetShowRoomDataMenu(List<Autodesk.Revit.DB.Element> selectedElements, Autodesk.Revit.UI.UIApplication uiApp)
        {
            return selectedElements != null && selectedElements.Count > 0 && selectedElements.TrueForAll(e => e is Autodesk.Revit.DB.Architecture.Room);
        }

        /// <summary>
        /// The settings read from the file; when it cannot be read, new empty settings if
        /// createNew is set, else null.
        /// </summary>
        public static RoomsData init(bool createNew, string fileName)
        {
            try
            {
                var result = AppDomainUtils.ApplicationData.DeserializeXml(typeof(RoomsData), fileName) as RoomsData;
                if (result != null)
                    return result;
            }
            catch (Exception)
            {
            }
            return createNew ? new RoomsData() : null;
        }

        /// <summary>The option's value; false when it is not set.</summary>
        public bool GetPropertyValue(string name)
        {
            return Properties.FirstOrDefault(p => p.Name == name)?.Value ?? false;
        }
    }

    public class RoomsDataProperty
    {
        public string Name;
        public bool Value;
    }
}
