/*
 * A GUI-facing, XML-serializable record of one compound-structure layer: side and core flags,
 * function, index, material and two thickness values. Init copies these from a
 * CompoundStructureLayerInfo and its Material. InitThickness then fills the raw API width
 * (ThickensApi) and the unit-formatted Thickness string. Layers whose material id is one of the
 * dummy curtain-wall or external-layer ids are handled apart: they keep a PersistableMaterial that
 * holds only the id, and LayerThicknes is never set for them.
 */
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.Revit.FramingExtensions4D.NewFolder;
using BelveTra.Revit.UnitUtilities;
using Autodesk.Revit.DB;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Frame.Layers
{
  // Extended class for connecting with ViewModel GUI
  public class HostObjectLayerVm : IHostObjectLayerInfo
  {
    public bool IsInCoreBoundary
    {
      get
      {
        return _IsInCoreBoundary;
      }

      set
      {
        _IsInCoreBoundary = value;
      }
    }

    public bool IsExteriorFromCore
    {
      get
      {
        return _isPreCoreBoundary;
      }

      set
      {
        _isPreCoreBoundary = value;
      }
    }
    

    public PersistableMaterial PersistedMaterial { get; set; }

    private string _function;
    public string Function
    {
      get
      {
        return _function;
      }

      set
      {
        _function = value;
      }
    }

    private int _number;
    public int Number
    {
      get { return _number; }
      set
      {
        _number = value;
      }
    }


    private string _material;
    public string Material
    {
      get { return _material; }
      set
      {
        _material = value;
      }
    }


    /// <summary>
    /// Holds a width as text. Init stores the raw API value, and InitThickness replaces it with the
    /// document's display-unit string.
    /// </summary>
    private string _thickness;
    public string Thickness
    {
      get { return _thickness; }
      set
      {
        _thickness = value;
      }
    }


    /// <summary>
    /// The numeric width. It is set only for layers whose material id is not a dummy id.
    /// </summary>
    private double _layerThickness;
    public double LayerThicknes
    {
      get { return _layerThickness; }
      set
      {
        _layerThickness = value;
      }
    }


    /// <summary>
    /// True when PersistedMaterial is null or its id is not a dummy id. It is false only for the
    /// dummy curtain-wall or external-layer ids.
    /// </summary>
    [XmlIgnore]
    public bool LayerThicknessIsReadOnly
    {
      get
      {
        if (this.PersistedMaterial is object)
        {
          return !CompoundStructureLayerInfo.IsDummyCurtainWallLayerMaterialId(
           this.PersistedMaterial.MaterialElementId)
            && !CompoundStructureLayerInfo.IsDummyExternalLayersMaterialId(
           this.PersistedMaterial.MaterialElementId);
        }
        return true;
      }
    }



    /// <summary>
    /// The negation of LayerThicknessIsReadOnly, so it is true only for layers with a dummy
    /// material id.
    /// </summary>
    [XmlIgnore]
    public bool LayerIsNotDummy
    {
      get
      {
        return !LayerThicknessIsReadOnly;
      }
    }

    private bool _IsInCoreBoundary = false;
    private bool _isPreCoreBoundary = false;

    /// <summary>
    /// Stays -1 until InitThickness reads a width.
    /// </summary>
    [XmlIgnore]
    public double ThickensApi = -1;

    /// <summary>
    /// needed for XML
    /// </summary>
    public HostObjectLayerVm()
    {
    }

    public HostObjectLayerVm(CompoundStructureLayerInfo csl, Material mat)
    {
      this.Init(csl, mat);
    }

    /// <summary>
    /// The flags are copied first, then the material, function, index and raw width. The formatted
    /// thickness is added only when a material exists, because the document is taken from
    /// mat.Document.
    /// </summary>
    public void Init(CompoundStructureLayerInfo csl, Material mat)
    {
      this.IsExteriorFromCore = csl.IsExteriorFromCore;
      this.IsInCoreBoundary = csl.IsInCoreBoundary;

      Init(csl, mat, csl.Layer.Function.ToString(), csl.LayerIndex, csl.Layer.Width.ToString(), csl.Layer.MaterialId);
      try
      {
        if (mat is object)
        {
          InitThickness(mat.Document, csl);
        }
      }
      catch { }
    }

    private void Init(CompoundStructureLayerInfo csl, Material mat, string function, int number, string thickness, ElementId materialId)
    {
      this.InitMaterial(mat, materialId, csl);

      _function = function;
      _number = number;
      _thickness = thickness;
    }

    /// <summary>
    /// First wraps mat in a PersistableMaterial. When mat is null, a dummy id replaces that with a
    /// PersistableMaterial holding only the id. Any other id just copies the layer width into
    /// LayerThicknes.
    /// </summary>
    public void InitMaterial(Material mat, ElementId materialId, CompoundStructureLayerInfo csl)
    {
      try
      {
        PersistedMaterial = new PersistableMaterial(mat);
      }
      catch { }
      // Init for dummy csl
      try
      {
        if (mat is null)
        {
          if (CompoundStructureLayerInfo.IsDummyCurtainWallLayerMaterialId(materialId) ||
            CompoundStructureLayerInfo.IsDummyExternalLayersMaterialId(materialId))
          {
            PersistedMaterial = new PersistableMaterial
            {
              Id = materialId.IntegerValue
            };
          }

          if (mat is null && !CompoundStructureLayerInfo.IsDummyCurtainWallLayerMaterialId(materialId) &&
            !CompoundStructureLayerInfo.IsDummyExternalLayersMaterialId(materialId))
          {
            if (csl is object && csl.Layer is object)
            {
              LayerThicknes = csl.Layer.Width;
            }
          }
        }
      }
      catch { }

    }

    /// <summary>
    /// ThickensApi and Thickness are read from csl.Layer before the null check. A null Layer
    /// therefore throws and is swallowed, and the previous values stay.
    /// </summary>
    protected void InitThickness(Document doc, CompoundStructureLayerInfo csl)
    {
      try
      {

        ThickensApi = csl.Layer.Width;
        Thickness = MyUnit.ConvertLengthFromApiToVisibleStringValue(csl.Layer.Width, doc);
        if (csl.Layer is object)
        {
          if (!CompoundStructureLayerInfo.IsDummyCurtainWallLayerMaterialId(csl.Layer.MaterialId) &&
           !CompoundStructureLayerInfo.IsDummyExternalLayersMaterialId(csl.Layer.MaterialId))
          {
            LayerThicknes = csl.Layer.Width;
          }
        }
      }
      catch { }
    }
  }
}
