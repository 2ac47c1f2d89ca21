// Stand-in for the Revit host (RevitAPI): views made for an assembly (AssemblyViewUtils). Each call adds
// a view, schedule or sheet to the document, tied to the assembly by its AssociatedAssemblyInstanceId.
namespace Autodesk.Revit.DB
{
    public enum AssemblyDetailViewOrientation { ElevationTop = 0, ElevationBottom = 1, ElevationLeft = 2, ElevationRight = 3, ElevationFront = 4, ElevationBack = 5, DetailSectionA = 6, DetailSectionB = 7, HorizontalDetail = 8 }

    public partial class ViewSection : View
    {
        internal ViewSection(Document document, AssemblyDetailViewOrientation orientation) : base(document, ViewType.Detail, ElementId.InvalidElementId) { Name = orientation.ToString(); new Viewer(this); }
    }

    public static class AssemblyViewUtils
    {
        private static T For<T>(T view, ElementId assemblyInstanceId) where T : View { view.AssociatedAssemblyInstanceId = assemblyInstanceId; return view; }

        public static View3D Create3DOrthographic(Document document, ElementId assemblyInstanceId) =>
            For(View3D.CreateIsometric(document, ElementId.InvalidElementId), assemblyInstanceId);
        /// <summary>A detail view looking at the assembly from the given side: its right, up and view directions in the assembly's axes.</summary>
        public static ViewSection CreateDetailSection(Document document, ElementId assemblyInstanceId, AssemblyDetailViewOrientation direction)
        {
            var t = (document.GetElement(assemblyInstanceId) as AssemblyInstance)?.GetTransform() ?? Transform.Identity;
            XYZ x = t.BasisX, y = t.BasisY, z = t.BasisZ, right, up;
            switch (direction)
            {
                case AssemblyDetailViewOrientation.ElevationTop: case AssemblyDetailViewOrientation.HorizontalDetail: right = x; up = y; break;
                case AssemblyDetailViewOrientation.ElevationBottom: right = x; up = y.Negate(); break;
                case AssemblyDetailViewOrientation.ElevationLeft: case AssemblyDetailViewOrientation.DetailSectionA: right = y.Negate(); up = z; break;
                case AssemblyDetailViewOrientation.ElevationRight: case AssemblyDetailViewOrientation.DetailSectionB: right = y; up = z; break;
                case AssemblyDetailViewOrientation.ElevationBack: right = x.Negate(); up = z; break;
                default: right = x; up = z; break;
            }
            var view = new ViewSection(document, direction) { RightDirection = right, UpDirection = up, ViewDirection = right.CrossProduct(up), Origin = t.Origin };
            view.CropBox.Transform = view.ViewTransform();
            return For(view, assemblyInstanceId);
        }
        public static ViewSchedule CreatePartList(Document document, ElementId assemblyInstanceId) =>
            For(ViewSchedule.CreateSchedule(document, ElementId.InvalidElementId), assemblyInstanceId);
        /// <summary>
        /// Builds the same plain schedule as CreatePartList, with no category, while Revit makes a
        /// material takeoff, whose rows and fields differ from a parts list.
        /// </summary>
        public static ViewSchedule CreateMaterialTakeoff(Document document, ElementId assemblyInstanceId) =>
            For(ViewSchedule.CreateSchedule(document, ElementId.InvalidElementId), assemblyInstanceId);
        public static ViewSchedule CreateSingleCategorySchedule(Document document, ElementId assemblyInstanceId, ElementId scheduleCategoryId) =>
            For(ViewSchedule.CreateSchedule(document, scheduleCategoryId), assemblyInstanceId);
        public static ViewSheet CreateSheet(Document document, ElementId assemblyInstanceId, ElementId titleBlockId) =>
            For(ViewSheet.Create(document, titleBlockId), assemblyInstanceId);
    }
}
