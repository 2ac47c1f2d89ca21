/*
 * Plain serializable record of a sleeper's insertion: roof and face reference ids, symbol id and
 * serializable layout curve.
 */
using BelveTra.ElementUtils.StorageClasses;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers.Persistance
{
    public class SleeperInsertionInfo
    {

        public string RoofGuid { get; set; }

        public string FaceReferenceGuid { get; set; }

        public string SleeperSymbolGuid { get; set; }
        

        public SerializableCurveGeneral LC { get; set; }

    }
}
