// Stand-in for the Revit host (RevitAPI): views and their types. ViewPlan.Create and
// View3D.CreateIsometric add a view of the given ViewFamilyType to the document.
namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Views keep their settings as plain properties; a plan view takes its view type from the
    /// family of the given ViewFamilyType, and its name and level from the given level.
    /// </summary>
    public enum ViewType { Undefined = 0, FloorPlan = 1, CeilingPlan = 2, Elevation = 3, ThreeD = 4, Schedule = 5, DrawingSheet = 6, DraftingView = 10, Legend = 11, AreaPlan = 116, EngineeringPlan = 115, Section = 117, Detail = 118, ColumnSchedule = 122 }

    public enum DisplayStyle { Undefined = 0, Wireframe = 1, HLR = 2, Shading = 3, ShadingWithEdges = 4, Rendering = 5, Realistic = 6, FlatColors = 7, RealisticWithEdges = 8 }

    public enum ViewFamily { Invalid = 0, ThreeDimensional = 102, Schedule = 105, Legend = 109, StructuralPlan = 112, Elevation = 113, Section = 114, Detail = 115, FloorPlan = 116, CeilingPlan = 117, Drafting = 119, Sheet = 120 }

    public class ViewFamilyType : ElementType
    {
        public bool ViewSpecific { get; set; }
        public ViewFamilyType(Document document, ViewFamily viewFamily) : base(document) { ViewFamily = viewFamily; }
        public ViewFamily ViewFamily { get; }
    }

    public partial class View : Element
    {
        protected View(Document document, ViewType viewType, ElementId typeId) : base(document)
        {
            ViewType = viewType;
            TypeId = typeId;
            Category = Category.GetCategory(document, BuiltInCategory.OST_Views);
            AddParameter(new Parameter(BuiltInParameter.VIEW_DETAIL_LEVEL, "Detail Level", StorageType.Integer, (int)ViewDetailLevel.Medium));
        }

        public ViewType ViewType { get; }
        /// <summary>The assembly the view was made for (AssemblyViewUtils), or invalid.</summary>
        public ElementId AssociatedAssemblyInstanceId { get; internal set; } = ElementId.InvalidElementId;
        public Level GenLevel { get; protected set; }
        public int Scale { get; set; } = 100;
        public bool IsTemplate { get; set; }
        public XYZ Origin { get; set; } = XYZ.Zero;
        public SketchPlane SketchPlane { get; set; }
        /// <summary>Its parameter, Detail Level, holds it as an integer.</summary>
        public ViewDetailLevel DetailLevel { get => (ViewDetailLevel)get_Parameter(BuiltInParameter.VIEW_DETAIL_LEVEL).AsInteger(); set => get_Parameter(BuiltInParameter.VIEW_DETAIL_LEVEL).Set((int)value); }
        public XYZ ViewDirection { get; set; } = XYZ.BasisZ;
        public XYZ UpDirection { get; set; } = XYZ.BasisY;
        public XYZ RightDirection { get; set; } = XYZ.BasisX;
        public ViewDiscipline Discipline { get; set; } = ViewDiscipline.Coordination;
        public DisplayStyle DisplayStyle { get; set; } = DisplayStyle.Wireframe;
        /// <summary>Drawn views have a discipline and a display style; sheets and schedules have none.</summary>
        public bool CanModifyViewDiscipline() => ViewType != ViewType.Schedule && ViewType != ViewType.DrawingSheet;
        public bool CanModifyDisplayStyle() => CanModifyViewDiscipline();
        /// <summary>A template of the same kind of view (not a sheet or schedule) may be applied.</summary>
        public bool IsValidViewTemplate(ElementId templateId) =>
            Document.GetElement(templateId) is View t && t.IsTemplate && t.ViewType == ViewType;
    }

    public class ViewPlan : View
    {
        private ViewPlan(Document document, ElementId typeId, Level level)
            : base(document, PlanType(((ViewFamilyType)document.GetElement(typeId)).ViewFamily), typeId)
        {
            GenLevel = level;
            LevelId = level.Id;
            Name = level.Name;
        }

        private static ViewType PlanType(ViewFamily family) =>
            family == ViewFamily.CeilingPlan ? ViewType.CeilingPlan : family == ViewFamily.StructuralPlan ? ViewType.EngineeringPlan : ViewType.FloorPlan;

        /// <summary>
        /// Any family other than ceiling or structural plan gives a floor plan in this stub, where
        /// Revit throws an ArgumentException for a family type that is not a plan type.
        /// </summary>
        public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId) =>
            new ViewPlan(document, viewFamilyTypeId, (Level)document.GetElement(levelId));

        /// <summary>The area scheme an area plan shows (null for other plans).</summary>
        public AreaScheme AreaScheme { get; set; }
    }

    /// <summary>A scheme of areas (gross, rentable...), shown by area plans.</summary>
    public class AreaScheme : Element
    {
        public AreaScheme(Document document) : base(document) { }
    }

    public partial class View3D : View
    {
        private View3D(Document document, ElementId typeId) : base(document, ViewType.ThreeD, typeId) { Name = "{3D}"; }

        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId) => new View3D(document, viewFamilyTypeId);

        private BoundingBoxXYZ _sectionBox;
        public bool IsSectionBoxActive { get; set; }
        public BoundingBoxXYZ GetSectionBox() => _sectionBox;
        public void SetSectionBox(BoundingBoxXYZ boundingBox) { _sectionBox = boundingBox; IsSectionBoxActive = boundingBox != null; }

        public bool IsLocked { get; private set; }
        public bool CanBeLocked() => !IsTemplate;
        /// <summary>
        /// Locks without checking CanBeLocked, so a template locks too in this stub, where Revit
        /// throws an InvalidOperationException for a view that cannot be locked.
        /// </summary>
        public void SaveOrientationAndLock() { IsLocked = true; }
        public void Unlock() { IsLocked = false; }
    }
}
