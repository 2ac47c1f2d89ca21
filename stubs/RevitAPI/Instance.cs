// Stand-in for the Revit host (RevitAPI): Instance, the base of placed instances (family instances, links, direct
// shapes), with its placement transform; Viewport places a view on a sheet.
namespace Autodesk.Revit.DB
{
    public class Instance : Element
    {
        public Instance(Document document) : base(document) { }
        public Transform Transform { get; set; } = Transform.Identity;
        public virtual Transform GetTransform() => new Transform(Transform);
        public Transform GetTotalTransform() => GetTransform();
    }

    public class DirectShape : Element
    {
        public DirectShape(Document document) : base(document) { }
    }

    public class Viewport : Element
    {
        public Viewport(Document document, ElementId sheetId, ElementId viewId, XYZ center, XYZ halfSize) : base(document)
        {
            SheetId = sheetId; ViewId = viewId; _center = center; _halfSize = halfSize;
        }

        private XYZ _center;
        private readonly XYZ _halfSize;
        public ViewportRotation Rotation { get; set; }
        public void SetBoxCenter(XYZ center) => _center = center;
        public ElementId SheetId { get; }
        public ElementId ViewId { get; }
        public XYZ GetBoxCenter() => _center;
        public Outline GetBoxOutline() => new Outline(_center - _halfSize, _center + _halfSize);
        /// <summary>A view goes on a sheet once, and no view goes on two sheets (schedules aside).</summary>
        public static bool CanAddViewToSheet(Document document, ElementId viewSheetId, ElementId viewId) =>
            document.GetElement(viewSheetId) is ViewSheet && document.GetElement(viewId) is View v && !(v is ViewSheet)
            && !System.Linq.Enumerable.Any(System.Linq.Enumerable.OfType<Viewport>(document.Elements), p => p.ViewId == viewId);
        /// <summary>The viewport gets the next detail number of the sheet, which the view reads too, and the view's name.</summary>
        public static Viewport Create(Document document, ElementId viewSheetId, ElementId viewId, XYZ point)
        {
            string number = (System.Linq.Enumerable.Count(System.Linq.Enumerable.OfType<Viewport>(document.Elements), p => p.SheetId == viewSheetId) + 1).ToString();
            var viewport = new Viewport(document, viewSheetId, viewId, point, XYZ.Zero) { OwnerViewId = viewSheetId, Category = Category.GetCategory(document, BuiltInCategory.OST_Viewports) };
            var view = document.GetElement(viewId);
            viewport.AddParameter(new Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER, "Detail Number", StorageType.String, number));
            viewport.AddParameter(new Parameter(BuiltInParameter.VIEW_NAME, "View Name", StorageType.String, view?.Name));
            if (view?.get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER) is Parameter p0) p0.Set(number);
            else view?.AddParameter(new Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER, "Detail Number", StorageType.String, number));
            return viewport;
        }
    }

    public enum ViewportRotation { None = 0, Clockwise = 1, Counterclockwise = 2 }

    /// <summary>A schedule placed on a sheet, at Point (its top-left corner).</summary>
    public class ScheduleSheetInstance : Element
    {
        private ScheduleSheetInstance(Document document) : base(document) { }
        public ElementId ScheduleId { get; private set; }
        public XYZ Point { get; set; }
        public static ScheduleSheetInstance Create(Document document, ElementId viewSheetId, ElementId scheduleId, XYZ origin) =>
            new ScheduleSheetInstance(document) { OwnerViewId = viewSheetId, ScheduleId = scheduleId, Point = origin };
    }

    public enum FamilyInstanceReferenceType { CenterLeftRight = 0, CenterFrontBack = 1, CenterElevation = 2, Left = 3, Right = 4, Front = 5, Back = 6, Bottom = 7, Top = 8, StrongReference = 9, WeakReference = 10, NotAReference = 11 }
    /// <summary>The older name of the family instance reference kinds (FamilyInstance.get_Reference).</summary>
    public enum SpecialReferenceType { Left = 0, CenterLR = 1, Right = 2, Front = 3, CenterFB = 4, Back = 5, Bottom = 6, CenterElevation = 7, Top = 8 }
}

namespace Autodesk.Revit.DB.Analysis
{
    /// <summary>A closed loop of points (energy analysis).</summary>
    public class Polyloop
    {
        private readonly System.Collections.Generic.List<XYZ> _points;
        public Polyloop(System.Collections.Generic.IEnumerable<XYZ> points) { _points = new System.Collections.Generic.List<XYZ>(points); }
        public System.Collections.Generic.IList<XYZ> GetPoints() => _points.ToArray();
    }
}
