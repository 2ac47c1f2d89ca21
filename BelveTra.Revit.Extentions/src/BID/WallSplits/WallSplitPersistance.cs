using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using BelveTra.ElementUtils.ExtensibleStorageUtils;
using BelveTra.Utilities.SerializationUtils;

namespace BelveTra.Revit.Extentions.BID.WallSplits
{
    /// <summary>
    /// Reads the split records of a wall, kept as XML in an extensible-storage entity on the wall
    /// (as the wall joins keep their ends, WallJoinsPersistance).
    /// </summary>
    public static class WallSplitPersistance
    {
        public static string SchemaName = "WallSplitsInformation";
        public static Guid SchemaGuid = new Guid("0B7E5C3A-9D21-4F6E-8C4B-5A1E2D3F4C61");
        public static string FieldName = "WallSplits";

        /// <summary>
        /// The stored records, or none when nothing was stored for the wall or the stored text
        /// cannot be read.
        /// </summary>
        public static WallSplitPersitInformation GetWallSplitsInformation(Wall wall)
        {
            Schema schema = SchemaUtils.GetOrCreateSchema(SchemaName, SchemaGuid, FieldName, "Wall splits of the bid tools");
            string info = SchemaUtils.GetEntityValueString(schema, wall, FieldName);
            WallSplitPersitInformation stored = string.IsNullOrEmpty(info) ? null
                : Serializer.DeserializeXml(info, typeof(WallSplitPersitInformation)) as WallSplitPersitInformation;
            return stored ?? new WallSplitPersitInformation();
        }
    }
}
