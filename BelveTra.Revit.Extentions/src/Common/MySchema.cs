/*
 * Names of the two extensible storage schemas; ParameterDataManager and RvtPersistence use each
 * one as both schema name and field name.
 */
namespace BelveTra.Revit.Extentions.Common {
    public class MySchema {
        public class ParameterDataManagerSchemaData {
            public static string SchemaName = "ParameterDataManager";
        }

        public class RvtPersistenceSchemaData {
            public static string SchemaName = "RvtPersistence";
        }
    }
}
