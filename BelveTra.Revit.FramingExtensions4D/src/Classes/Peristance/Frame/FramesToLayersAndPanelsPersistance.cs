/*
 * Reads the host's string map from the frame data schema, or starts an empty one. It then
 * registers the layer to get the key names for its parts, overwrites or removes those keys,
 * records the updated layer list in the same map and stores the map back on the host. Only the
 * keys named for this layer change, which is why other layers' entries survive.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Utilities.SerializationUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Peristance.Frame
{
    /// <summary>
    /// Writes a frame into the frame data kept on its host (extensible storage): the frame's parts
    /// as XML under the names of its layer (read back by TotalFrameUtils.ReadLayerFrame), and the
    /// layer in the host's list of framed layers. Frames of other layers on the host stay.
    /// </summary>
    public class FramesToLayersAndPanelsPersistance
    {
        public void PersistOn(TotalFrame frame, Element host, HostObjectLayerForConfig layerConfig)
        {
            // The schema and its map field are fetched first, so the read and the write use the
            // same field.
            var schema = WallFrameDataPerisistance.GetOrCreateSchema();
            var field = schema.GetField(WallFrameDataPerisistance.FieldName);
            var entity = host.GetEntity(schema);
            IDictionary<string, string> stringMap = new Dictionary<string, string>();
            // An existing, valid entity supplies the current map. Otherwise a new entity of the
            // same schema starts with an empty map, so the first save on a host creates
            // everything.
            if (entity != null && entity.IsValid())
            {
                stringMap = entity.Get<IDictionary<string, string>>(field);
            }
            else
            {
                entity = new Entity(schema);
            }

            LayerFrames layerFrames = TotalFrameUtils.GetLayerFramesInfo(stringMap);
            // AddUpdate registers layerConfig in layerFrames and returns the names of its keys;
            // these names are the keys written below.
            var names = layerFrames.AddUpdate(layerConfig).DicNames;

            // The collection initializer calls Add for each pair, so two parts resolving to the
            // same name would throw ArgumentException before anything is written.
            var parts = new Dictionary<string, object>
            {
                { names.DefaultFrameInfo, frame.DefaultFrameInfo },
                { names.SideSegments, frame.SideSegments },
                { names.VerticalFrameSegmentGroups, frame.VerticalSegmentGroups },
                { names.MiddleStudManager, frame.MiddleStudManager },
                { names.TopLeftProfileSegmentGroup, frame.TopLeftProfileSegmentGroup },
                { names.TopRightProfileSegmentGroup, frame.TopRightProfileSegmentGroup },
                { names.CommonWallFrameInfo, frame.CommonWallFrameInfo },
                { names.TopProfileNodes, frame.TopProfileNodes },
                { names.BottomProfileNodes, frame.BottomProfileNodes },
                { names.BottomLeftProfileSegmentGroup, frame.BottomLeftProfileSegmentGroup },
                { names.BottomRightProfileSegmentGroup, frame.BottomRightProfileSegmentGroup },
                { names.BottomPad, frame.BottomPad },
                { names.TopCover, frame.TopCover },
                { names.FrameOpenings, frame.FrameOpenings },
                { names.TJoinsManger, frame.TJoinsManger },
                { names.NoggingManagers, frame.NoggingManagers },
                { names.VerticalNoggingManagers, frame.VerticalNoggingManagers },
                { names.CutOpeningNoggingManagers, frame.CutOpeningNoggingManagers },
                { names.NoggingManager, frame.NoggingManager },
                { names.NoggingManager2, frame.NoggingManager2 },
                { names.NoggingManager3, frame.NoggingManager3 },
                { names.NoggingManager4, frame.NoggingManager4 },
                { names.NoggingManager5, frame.NoggingManager5 },
                { names.NoggingManager6, frame.NoggingManager6 },
                { names.NoggingManager7, frame.NoggingManager7 },
                { names.NoggingManager8, frame.NoggingManager8 },
                { names.VerticalNoggingManager, frame.VerticalNoggingManager },
                { names.VerticalFreeNoggingManager, frame.VerticalFreeNoggingManager },
                { names.CutOpeningsManager, frame.CutOpeningsManager },
                { names.FrameDetailsId, frame.FrameDetailsId },
                { names.VerticalHoleManager, frame.VerticalHoleManager },
                { names.DetailsOnStudsJoistsManager, frame.DetailsOnStudsJoistsManager },
                { names.AdditionalDetailsManager, frame.AdditionalDetailsManager },
                { names.DetailsOnHorizontalManager, frame.DetailsOnHorizontalManager },
                { names.AdditionalElementsManager, frame.AdditionalElementsManager },
                { names.BracingManager, frame.BracingManager },
                { names.BracingGroupManager, frame.BracingGroupManager },
                { names.SplitsOfFrame, frame.SplitsOfFrame },
                { names.ExternalAdditionalFrameElements, frame.ExternalAdditionalFrameElements },
            };
            foreach (var part in parts)
            {
                // A part that is now null removes its key, so XML saved for it earlier is not read
                // back as if it still existed.
                if (part.Value == null)
                {
                    stringMap.Remove(part.Key);
                }
                else
                {
                    // Each part is stored as its own XML string, replacing any earlier value under
                    // that key.
                    stringMap[part.Key] = Serializer.SerializeXml(part.Value);
                }
            }

            // Runs after the parts are written, so the layer list goes into the same map that is
            // stored next.
            TotalFrameUtils.SaveLayerFramesToStringMap(stringMap, layerFrames);
            entity.Set(field, stringMap);
            // Nothing reaches the host until SetEntity; as a change to the document, it needs an
            // open Revit transaction.
            host.SetEntity(entity);
        }
    }
}
