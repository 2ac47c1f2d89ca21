/*
 * Converts an InsertedSleeperData into the storable SleeperInsertionInfo. The roof, face reference
 * and symbol become id strings, and the layout curve becomes a serializable curve.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers.DTO;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers.Persistance
{

    public class SleeperInsertionInfoFromDataProvider : IValueProvider<InsertedSleeperData, SleeperInsertionInfo>
    {
        public SleeperInsertionInfo Provide(InsertedSleeperData insertionData)
        {
            // Host ids become null when any link of the host chain is null, while Sleeper and its
            // Symbol must be non-null or this throws.
            SleeperInsertionInfo issid = new SleeperInsertionInfo()
            {
                    RoofGuid = insertionData.HostModel?.HostModel?.HostElement?.UniqueId,
                    FaceReferenceGuid = insertionData.HostModel?.HostModel?.SelectedFace?.FaceI?.StableReprezentationGuid,
                    SleeperSymbolGuid = insertionData.Sleeper.Symbol.UniqueId,
                    
                    LC = new SerializableCurveGeneral()
                    {
                            SerializableCurve = SerializableCurveFactory.Create(insertionData.LC)
                    },
            };


            return issid;
        }
    }
    
}
