/*
 * Equality tests that match layer configurations with one another and with live compound-structure
 * layers. Each overload first compares the material element id and both side flags: exterior of
 * core and in core boundary. The overloads that take a configuration then fall back to comparing
 * material names when both names are non-blank. Any exception, including one from a null
 * PersistedMaterial, gives false.
 */
using BelveTra.CompoundStructureExtensions.Classes;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Frame.Layers
{
  public class LayerComparer
  {
    /// <summary>
    /// If either configuration has no PersistedMaterial, the result is false. The name fallback
    /// here ignores the side flags. Two configurations with the same material name on opposite
    /// sides of the core therefore compare equal, and LayerFrames then treats them as one entry.
    /// </summary>
    public static bool IsEqual(HostObjectLayerForConfig x, HostObjectLayerForConfig layerConfig)
    {
      try
      {
        if (x != null && layerConfig != null)
        {
          if (x.PersistedMaterial != null && layerConfig.PersistedMaterial != null)
          {
            if (x.PersistedMaterial.MaterialElementId == layerConfig.PersistedMaterial.MaterialElementId
                && x.IsExteriorFromCore == layerConfig.IsExteriorFromCore
                && layerConfig.IsInCoreBoundary == x.IsInCoreBoundary)
            {
              return true;
            }
            if (!string.IsNullOrWhiteSpace(x.PersistedMaterial.Name) && !string.IsNullOrWhiteSpace(layerConfig.PersistedMaterial.Name))
            {
              if (x.PersistedMaterial.Name == layerConfig.PersistedMaterial.Name)
              {
                return true;
              }
            }
          }
        }
      }
      catch { }
      return false;
    }

    /// <summary>
    /// The name fallback requires both side flags to match, and it reads the layer's material name
    /// from the document.
    /// </summary>
    public static bool IsEqual(Document doc, HostObjectLayerConfigVM x, CompoundStructureLayerInfo csl)
    {
      try
      {
        if (x != null && csl is object && csl.Layer is object)
        {
          // A null PersistedMaterial on x throws at this line, and the catch returns false.
          if (csl.Layer.MaterialId == x.PersistedMaterial.MaterialElementId
                && csl.IsExteriorFromCore == x.IsExteriorFromCore
                && csl.IsInCoreBoundary == x.IsInCoreBoundary)
          {
            return true;
          }
          if (csl.IsExteriorFromCore == x.IsExteriorFromCore
                && csl.IsInCoreBoundary == x.IsInCoreBoundary)
          {
            var name = csl.GetMaterialName(doc);
            if (!string.IsNullOrWhiteSpace(x.PersistedMaterial.Name) && !string.IsNullOrWhiteSpace(name))
            {
              if (x.PersistedMaterial.Name == name)
              {
                return true;
              }
            }
          }
        }
      }
      catch { }
      return false;
    }

    /// <summary>
    /// Same rules as the HostObjectLayerConfigVM overload. RefreshLayers uses this one to find a
    /// configuration's layer among the host type's current layers.
    /// </summary>
    public static bool IsEqual(Document doc, HostObjectLayerForConfig x, CompoundStructureLayerInfo csl)
    {
      try
      {
        if (x != null && csl?.Layer is object)
        {
          if (csl.Layer.MaterialId == x.PersistedMaterial.MaterialElementId
                && csl.IsExteriorFromCore == x.IsExteriorFromCore
                && csl.IsInCoreBoundary == x.IsInCoreBoundary)
          {
            return true;
          }
          if (csl.IsExteriorFromCore == x.IsExteriorFromCore
                && csl.IsInCoreBoundary == x.IsInCoreBoundary)
          {
            var name = csl.GetMaterialName(doc);
            if (!string.IsNullOrWhiteSpace(x.PersistedMaterial.Name) && !string.IsNullOrWhiteSpace(name))
            {
              if (x.PersistedMaterial.Name == name)
              {
                return true;
              }
            }
          }
        }
      }
      catch { }
      return false;
    }

    /// <summary>
    /// No name fallback: the material id and both flags must all match. A null Layer on either
    /// argument throws, which gives false.
    /// </summary>
    internal static bool IsEqual(Document doc, CompoundStructureLayerInfo csl1, CompoundStructureLayerInfo cs2)
    {
      try
      {
        if (csl1 is object && cs2 is object)
        {
          if (csl1.Layer.MaterialId == cs2.Layer.MaterialId
                && csl1.IsExteriorFromCore == cs2.IsExteriorFromCore
                && csl1.IsInCoreBoundary == cs2.IsInCoreBoundary)
          {
            return true;
          }
        }
      }
      catch { }
      return false;
    }
  }
}
