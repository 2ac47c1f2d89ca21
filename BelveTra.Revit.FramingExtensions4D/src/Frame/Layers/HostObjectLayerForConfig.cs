/*
 * Adds to the GUI layer model a binding to a live compound-structure layer (MainLayer, left out of
 * XML), a naming dictionary and a layer number. The public constructor looks up the layer's
 * Material in the document and initializes the base from it. It then seeds DicNames with a prefix
 * made from the material id and the two side flags, and stores the layer and its displayed
 * thickness.
 */
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.NewFolder;
using Autodesk.Revit.DB;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Frame.Layers
{
  public class HostObjectLayerForConfig : HostObjectLayerVm
  {


    [XmlIgnore]
    public CompoundStructureLayerInfo MainLayer { get; set; }

    public NamesInDictionary DicNames = new NamesInDictionary();
    public int AgaLayerNumber { get; set; } = -99;

    public HostObjectLayerForConfig()
    {
    }

    private HostObjectLayerForConfig(CompoundStructureLayerInfo csl, Material mat, ElementId materialId) : base(csl, mat)
    {
      DicNames.AddPreffix(GetLayerGuid(csl, materialId));
    }

    /// <summary>
    /// Example: material id 123, exterior true and in core false give "123TrueFalse". A null layer
    /// or id gives an empty string.
    /// </summary>
    public static string GetLayerGuid(CompoundStructureLayerInfo csl, ElementId materialId)
    {
      if (csl == null || materialId == null)
      {
        return string.Empty;
      }
      return materialId.IntegerValue.ToString() +
        csl.IsExteriorFromCore.ToString() + csl.IsInCoreBoundary.ToString();
    }

    public HostObjectLayerForConfig(Document doc, CompoundStructureLayerInfo csl) : this(csl, CollectorUtils.GetElement(doc, csl.Layer.MaterialId) as Material, csl.Layer.MaterialId)
    {
      this.MainLayer = csl;
      InitThickness(doc, csl);
    }

    /// <summary>
    /// Returns 0 when no layer is bound, as after an XML load, because MainLayer is not serialized.
    /// </summary>
    public double GetCurrentLayerWidth()
    {
      if (this.MainLayer?.Layer is object)
      {
        return MainLayer.Layer.Width;
      }
      return 0;
    }
  }
}
