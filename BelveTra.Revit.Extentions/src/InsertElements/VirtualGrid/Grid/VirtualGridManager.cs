using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.InsertElements.Grouping;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Binding;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Schemas;
using BelveTra.Utilities.SerializationUtils;

namespace BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Grid
{
    /// <summary>
    /// One virtual grid in a space: the placeholder instances that share the picked one's GroupID,
    /// with the grid settings and extend info stored on it (placement-grid schema).
    /// </summary>
    public class VirtualGridManager : IVirtualGridManager, IVirtualGrid
    {
        public VirtualGridInfo GridInfo { get; private set; }
        public IVirtualGrid VGrid => this;
        public SpatialElement Space { get; }
        public LockedGroupExtendInfo ExtendedInfo { get; private set; }
        public bool IsLocked
        {
            get => ExtendedInfo != null && ExtendedInfo.GroupLocked;
            set => ExtendedInfo = new LockedGroupExtendInfo(value);
        }
        public string VGridID { get; }
        public List<InsertedElement> VgElements { get; }
        public IElementInsertion InsertManager { get; set; }

        /// <summary>
        /// GridInfo stays null when the picked instance holds no grid settings.
        /// </summary>
        public VirtualGridManager(FamilyInstance vg, IElementInsertion insertManager, SpatialElement space, bool overwriteExisting = false)
        {
            InsertManager = insertManager;
            Space = space;
            VGridID = RvtGroup.GetGroupID(vg);
            Schema schema = VGridSchema.GetSchema();
            Entity entity = schema != null ? vg.GetEntity(schema) : null;
            if (entity != null && entity.IsValid())
            {
                GridInfo = Serializer.DeserializeXml(entity.Get<string>(VGridSchema.gridInfo), typeof(VirtualGridInfo), true) as VirtualGridInfo;
                ExtendedInfo = Serializer.DeserializeXml(entity.Get<string>(VGridSchema.extendInfo), typeof(LockedGroupExtendInfo), true) as LockedGroupExtendInfo;
            }
            VgElements = RvtGroup.GetGroupElementsXY_VGGrid(RvtGroup.GetGroupElementsVG(space, VGridID));
        }

        public void SetInfo(VirtualGridInfo info)
        {
            GridInfo = info;
        }

        /// <summary>
        /// The height of the grid point above the space's level.
        /// </summary>
        public void RecalculateDiffuserElevation(XYZ gridPoint)
        {
            Level level = Space.GetLevel();
            GridInfo.Diffuser_Elevation = gridPoint.Z - (level != null ? level.Elevation : 0);
        }

        /// <summary>
        /// The points of the grid's placeholders by cell; a cell without one stays null.
        /// </summary>
        public XYZ[,] GetCoords()
        {
            var coords = new XYZ[VgElements.Select(e => e.XIndex).DefaultIfEmpty(0).Max(), VgElements.Select(e => e.YIndex).DefaultIfEmpty(0).Max()];
            foreach (InsertedElement ie in VgElements)
                coords[ie.XIndex - 1, ie.YIndex - 1] = ie.Point;
            return coords;
        }

        /// <summary>
        /// Binds the grid's placeholders to the group placed on them.
        /// </summary>
        public void BindToGroup(string groupId)
        {
            RvtGroup.MakeGroupSubcomponents(VgElements, VGridID, GridInfo, Space,
                new GroupToGroupBinding(GroupToGroupBindingType.PlaceHolderToObject, groupId), ExtendedInfo);
        }
    }
}
