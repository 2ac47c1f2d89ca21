using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using BelveTra.Utilities.SerializationUtils;

namespace BelveTra.Revit.Extentions.Migrate2013.Schedules
{
    /// <summary>
    /// What a schedule view was made from: the UID of the configuration that created it, kept on
    /// the view so the configuration finds and updates it next time.
    /// </summary>
    public class ScheduleInfo
    {
        public string ConfigurationUID { get; set; }

        public ScheduleInfo()
        {
        }

        public ScheduleInfo(string configurationUID)
        {
            ConfigurationUID = configurationUID;
        }

        /// <summary>
        /// Stores this info as XML under ScheduleInfoDataPersistance.FieldName on the view; needs an
        /// open transaction.
        /// </summary>
        public void PersistOn(ViewSchedule view)
        {
            Schema schema = ScheduleInfoDataPersistance.GetOrCreateSchema();
            var entity = new Entity(schema);
            IDictionary<string, string> map = new Dictionary<string, string>();
            map[ScheduleInfoDataPersistance.FieldName] = Serializer.SerializeXml(this);
            entity.Set(ScheduleInfoDataPersistance.FieldName, map);
            view.SetEntity(entity);
        }
    }
}
