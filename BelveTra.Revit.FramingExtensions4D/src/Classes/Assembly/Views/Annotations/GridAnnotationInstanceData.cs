/*
 * Holds one placed grid annotation so it can be resized later. GridAnnotationPlacer creates one
 * for each annotation it places, and its update pass recomputes the annotation line from the
 * stored grid plane, view and boundary, then moves the stored annotation onto that line.
 */
using Ac.Products.Licence;
using Ac.ProgressBar;
using BelveTra.CollectionExtensions;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.CreateElementUtils;
using BelveTra.ElementUtils.GridUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Dimensions;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Settings;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Utilities.AppDomainUtils;
using Autodesk.Revit.DB;
using View = Autodesk.Revit.DB.View;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement;
using BelveTra.Revit.FramingExtensions4D.NewFolder;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Views.Annotations
{
    public class GridAnnotationInstanceData
    {
        public GridPlane GridPlane { get; set; }
        public Line AnnotationLine { get; set; }
        public View View { get; set; }
        public FamilyInstance Annotation;
        /// <summary>
        /// All annotations placed in the same view by one placement call share one boundary object,
        /// so the update pass calls Apply on that shared object once per annotation.
        /// </summary>
        public ViewDimensionBoundary CropBoxBoundary { get; set; }
        public GridAnnotationInstanceData(GridPlane gridPlane, Line annotationLine, View view, FamilyInstance annotation, ViewDimensionBoundary cropBoxBoundary)
        {
            Annotation = annotation;
            GridPlane = gridPlane;
            AnnotationLine = annotationLine;
            View = view;
            CropBoxBoundary = cropBoxBoundary;
        }
    }
}
