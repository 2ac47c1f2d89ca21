using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    /// <summary>
    /// The dimension rows of one kind of framing workshop view (a view type and frame layer), one
    /// item per dimension type: horizontal and stud rows at the bottom, vertical rows on the left.
    /// </summary>
    public class FrameDimensionConfig
    {
        public RevitAssemblyViewType AssemblyViewType { get; set; }

        [XmlIgnore()]
        public FrameLayerType LayerType { get; set; }

        public List<FrameDimensionConfigItem> FrameDimensionsConfigItems { get; set; } = new List<FrameDimensionConfigItem>();

        public GraphicsConfig ViewGraphicsConfig { get; set; } = new GraphicsConfig();

        [XmlIgnore()]
        public string IMAGE { get; set; }

        [XmlIgnore()]
        public bool ReadOnly { get; set; }

        [XmlIgnore()]
        public List<ElementIdAndName> AllDimensionTypes { get; set; }

        public FrameDimensionConfig()
        {
        }

        public FrameDimensionConfig(RevitAssemblyViewType assemblyViewType)
        {
            AssemblyViewType = assemblyViewType;
            AddMissingItems();
        }

        /// <summary>
        /// The row of the dimension type; a missing row is added with its default side.
        /// </summary>
        public FrameDimensionConfigItem GetDimensionParameters(FrameDimensionType type)
        {
            var item = FrameDimensionsConfigItems.Find(x => x.FrameDimensioningType == type);
            if (item == null)
            {
                item = new FrameDimensionConfigItem(type, type == FrameDimensionType.Vertical ? FrameDimensionPositionType.Left : FrameDimensionPositionType.Bottom);
                FrameDimensionsConfigItems.Add(item);
            }
            return item;
        }

        /// <summary>
        /// After reading: the view and layer it is for, every row present, and the saved dimension
        /// types found again in the document.
        /// </summary>
        public void InitAferDeserialized(Document doc, RevitAssemblyViewType assemblyViewType, FrameLayerType layerType)
        {
            AssemblyViewType = assemblyViewType;
            LayerType = layerType;
            AddMissingItems();
            if (doc != null)
            {
                foreach (var item in FrameDimensionsConfigItems)
                {
                    var type = item.GetDimensionType(doc);
                    item.DimensionTypeId = type?.Id ?? ElementId.InvalidElementId;
                }
            }
        }

        /// <summary>
        /// Before saving: each row keeps the UID and name of its dimension type.
        /// </summary>
        public void Persist(Document doc)
        {
            FrameDimensionsConfigItems.ForEach(x => x.UpdateTypeInfo(doc));
        }

        private void AddMissingItems()
        {
            foreach (FrameDimensionType type in Enum.GetValues(typeof(FrameDimensionType)))
                GetDimensionParameters(type);
        }
    }
}
