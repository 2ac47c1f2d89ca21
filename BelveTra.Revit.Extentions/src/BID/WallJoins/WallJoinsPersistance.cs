using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using BelveTra.ElementUtils.ExtensibleStorageUtils;
using BelveTra.ElementUtils.WallUtils;
using BelveTra.Utilities.SerializationUtils;

namespace BelveTra.Revit.Extentions.BID.WallJoins
{
    /// <summary>
    /// Keeps the wall-end records of a wall (original points, gaps, joining walls) as XML in an
    /// extensible-storage entity on the wall itself. Writing needs an open transaction.
    /// </summary>
    public static class WallJoinsPersistance
    {
        public static string SchemaName = "WallJoinsInformation";
        public static Guid SchemaGuid = new Guid("6F0C0A52-3C4E-4F5B-9A77-2B1D4C8E5A10");
        public static string FieldName = "WallEnds";

        private static Schema GetSchema()
        {
            return SchemaUtils.GetOrCreateSchema(SchemaName, SchemaGuid, FieldName, "Wall ends changed by the wall joins tools");
        }

        /// <summary>
        /// Null when nothing was stored for the wall or the stored text cannot be read.
        /// </summary>
        public static WallEnds GetWallJoinInformation(Wall wall)
        {
            string info = SchemaUtils.GetEntityValueString(GetSchema(), wall, FieldName);
            if (string.IsNullOrEmpty(info))
                return null;
            var wallEnds = Serializer.DeserializeXml(info, typeof(SerializableDictionary<WallEndType, WallEndInformation>)) as SerializableDictionary<WallEndType, WallEndInformation>;
            if (wallEnds == null)
                return null;
            return new WallEnds(wall) { wallEnds = wallEnds };
        }

        public static void SetWallJoinInformation(Wall wall, WallEnds wallEnds)
        {
            SchemaUtils.SetSchemaEntity(GetSchema(), wall, FieldName, Serializer.SerializeXml(wallEnds.wallEnds));
        }
    }
}
