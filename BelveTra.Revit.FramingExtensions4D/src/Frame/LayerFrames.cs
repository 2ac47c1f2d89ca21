/*
 * Keeps the list of layer configurations for a framed host type, stops duplicates by matching
 * entries through LayerComparer, and rebinds each stored entry to the host type's current
 * compound-structure layers. AddUpdate and Remove change the list. RefreshLayers points each
 * entry's MainLayer at the layer that matches it in HostObjectProfileUtilities.GetAllLayers and
 * keeps the role string the entry had before. Adding and refreshing both end in
 * RefreshLayerDicNames, which applies the entry's naming prefix again. Every method swallows
 * exceptions, so a failure can leave the list partly updated instead of throwing.
 */
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Frame
{
  public class LayerFrames
  {
    /// <summary>
    /// Starts as an empty list so Find and Add work at once. If the setter is given null, later
    /// calls throw inside their try blocks and do nothing.
    /// </summary>
    private List<HostObjectLayerForConfig> _framedLayers = new List<HostObjectLayerForConfig>();
    public List<HostObjectLayerForConfig> FramedLayers
    {
      get
      {
        return _framedLayers;
      }

      set
      {
        _framedLayers = value;
      }
    }

    public LayerFrames()
    {
    }

    /// <summary>
    /// Returns the instance the caller should keep using. If an equal entry is already stored, that
    /// entry comes back and the argument is dropped. Otherwise the argument is appended and
    /// returned. A null argument returns null.
    /// </summary>
    public HostObjectLayerForConfig AddUpdate(HostObjectLayerForConfig layerConfig)
    {
      try
      {
        if (layerConfig != null)
        {
          var old = FramedLayers.Find(x => LayerComparer.IsEqual(x, layerConfig));
          if (old == null)
          {
            FramedLayers.Add(layerConfig);
            RefreshLayerDicNames(layerConfig);
          }
          else
          {
            // forceUpdate is true so the prefix is applied even when the stored entry has no bound
            // MainLayer. MainLayer is not serialized, so entries loaded from XML have none.
            RefreshLayerDicNames(old, true);
            return old;
          }
        }
      }
      catch
      {
      }
      return layerConfig;

    }

    /// <summary>
    /// If the host type has no layers, every entry keeps its old binding. An entry with no matching
    /// layer gets a null MainLayer, and its role string is lost.
    /// </summary>
    public void RefreshLayers(HostObjAttributes frameHostType)
    {
      try
      {
        var allLayers = HostObjectProfileUtilities.GetAllLayers(frameHostType);
        if (allLayers is object && allLayers.Count > 0)
        {
          foreach (var layer in FramedLayers)
          {
            if (layer is object)
            {
              // The role string is saved before MainLayer is replaced so it carries over to the
              // newly matched layer object.
              var lastType = "";
              try
              {
                if (layer.MainLayer?.FrameLayerType != null)
                {
                  lastType = layer.MainLayer.FrameLayerType;
                }
              }
              catch { }

              // Uses the overload that compares the material id first and then the material name,
              // for layers on the same side and in the same core state.
              layer.MainLayer = allLayers.FirstOrDefault(x => LayerComparer.IsEqual(frameHostType.Document, layer, x));

              try
              {
                if (layer.MainLayer is object)
                {
                  layer.MainLayer.FrameLayerType = lastType;
                }
              }
              catch { }

              // No force flag here, so entries left without a match get no prefix update.
              RefreshLayerDicNames(layer);
            }
          }
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Removes the literal "SideSegments" from the current SideSegments name and re-adds what is
    /// left as the prefix. For example, "ABCSideSegments" gives "ABC". The name "SideSegments"
    /// alone gives blank text, which is skipped. A null DicNames throws and is swallowed.
    /// </summary>
    private static void RefreshLayerDicNames(HostObjectLayerForConfig layer, bool forceUpdate = false)
    {
      try
      {
        if (layer.MainLayer is object || forceUpdate)
        {
          var sideSegmentsPreffix = layer.DicNames.SideSegments.Replace("SideSegments", string.Empty);
          if (!string.IsNullOrWhiteSpace(sideSegmentsPreffix))
          {
            layer.DicNames.AddPreffix(sideSegmentsPreffix);
          }
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Removes every stored entry that compares equal, not only the same instance. With the name
    /// fallback, that can include entries for other materials that share the name.
    /// </summary>
    public void Remove(HostObjectLayerForConfig layerConfig)
    {
      try
      {
        if (layerConfig != null)
        {
          FramedLayers.RemoveAll(x => LayerComparer.IsEqual(x, layerConfig));
        }
      }
      catch
      {
      }
    }
  }
}
