using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    /// <summary>
    /// One dimension row of a framing workshop view: its side, its distance from the frame on the
    /// sheet and its dimension type, saved by id, UID and name and found again by them.
    /// </summary>
    public class FrameDimensionConfigItem
    {
        public FrameDimensionType FrameDimensioningType { get; set; }

        public FrameDimensionPositionType PositionType { get; set; }

        /// <summary>Distance of the dimension line from the frame on the printed sheet (feet of paper).</summary>
        public double DistanceFromFrame { get; set; } = 10 / 304.8;

        public int DimensionTypeID { get; set; } = -1;

        public string DimensionTypeUID { get; set; } = "";

        public string DimensionTypeName { get; set; } = "";

        [XmlIgnore()]
        public ElementId DimensionTypeId
        {
            get => new ElementId(DimensionTypeID);
            set => DimensionTypeID = value?.IntegerValue ?? -1;
        }

        [XmlIgnore()]
        public List<ElementIdAndName> AllDimensionTypes { get; set; }

        public FrameDimensionConfigItem()
        {
        }

        public FrameDimensionConfigItem(FrameDimensionType type, FrameDimensionPositionType positionType)
        {
            FrameDimensioningType = type;
            PositionType = positionType;
        }

        /// <summary>
        /// The types to choose from; the saved type is picked among them by id, else by name.
        /// </summary>
        public void SetDimensionTypes(List<ElementIdAndName> allDimensionTypes)
        {
            AllDimensionTypes = allDimensionTypes;
            var saved = allDimensionTypes?.Find(x => x.ElementID != null && x.ElementID.IntegerValue == DimensionTypeID)
                ?? allDimensionTypes?.Find(x => !String.IsNullOrWhiteSpace(DimensionTypeName) && x.Name == DimensionTypeName);
            DimensionTypeId = saved?.ElementID ?? ElementId.InvalidElementId;
        }

        /// <summary>
        /// The saved dimension type by id, then UID, then name; null for the default type.
        /// </summary>
        public DimensionType GetDimensionType(Document doc)
        {
            var type = CollectorUtils.GetElement(doc, DimensionTypeId) as DimensionType
                ?? (String.IsNullOrEmpty(DimensionTypeUID) ? null : CollectorUtils.GetElement(doc, DimensionTypeUID) as DimensionType);
            if (type == null && !String.IsNullOrWhiteSpace(DimensionTypeName))
                type = DimensionUtils.GetLinearDimensionTypesInProject(doc)?.Find(x => x.Name == DimensionTypeName);
            return type;
        }

        /// <summary>
        /// The model distance of the dimension line from the frame in the view: the distance on
        /// the sheet times the view scale; with no distance set, the dimension type's snap distance.
        /// </summary>
        public double GetDimensionDistanceFromFrame(Document doc, DimensionType dimensionType, View view, Curve dimensionLine, ReferenceArray references)
        {
            double paperDistance = DistanceFromFrame;
            if (paperDistance <= 0 && dimensionType != null)
                paperDistance = dimensionType.get_Parameter(BuiltInParameter.DIM_STYLE_DIM_LINE_SNAP_DIST)?.AsDouble() ?? 0;
            return paperDistance * (view?.Scale ?? 1);
        }

        /// <summary>Stores the UID and name of the chosen type, so that it is found again in another project.</summary>
        public void UpdateTypeInfo(Document doc)
        {
            var type = CollectorUtils.GetElement(doc, DimensionTypeId);
            DimensionTypeUID = type?.UniqueId ?? "";
            DimensionTypeName = type?.Name ?? "";
        }
    }
}
