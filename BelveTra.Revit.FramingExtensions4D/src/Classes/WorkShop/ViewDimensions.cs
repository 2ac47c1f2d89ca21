using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.PersistanceUtils;
using BelveTra.Revit.FramingExtensions4D.NewFolder;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    /// <summary>
    /// The record of what the tools dimensioned in a view (beside ViewTags): the grid annotations
    /// and spot elevations placed, and the offsets the dimensioning measured; kept as XML on the
    /// view.
    /// </summary>
    public class ViewDimensions
    {
        private static readonly GeneralElementSchema<ViewDimensions> Storage = new GeneralElementSchema<ViewDimensions>(
            new Guid("9D4C2B71-3E5A-4F86-B0D2-6C1E8A7F3D54"), "ViewDimensions", "What the tools dimensioned in a view", "ViewDimensions");

        [XmlIgnore]
        public ElementId ViewId { get; private set; } = ElementId.InvalidElementId;

        public List<ViewGridInstance> GridAnnotationInstances { get; set; } = new List<ViewGridInstance>();

        public ViewSpotDimensions SpotDimensions { get; set; } = new ViewSpotDimensions();

        /// <summary>How far the sheathing stands out of the frame, as the dimensioning measured it.</summary>
        public double SheetingOffset { get; set; }

        public double LeftSideLenghtenedTopOrBottom { get; set; }

        /// <summary>The record stored on the view; an empty one when nothing is stored.</summary>
        public static ViewDimensions GetViewDimensions(View view)
        {
            var result = Storage.GetInfo(view) ?? new ViewDimensions();
            result.ViewId = view.Id;
            return result;
        }

        public void Persist(View view)
        {
            Storage.SaveInfo(view, this);
            ViewId = view.Id;
        }

        /// <summary>Deletes the dimensions drawn in the view (they are made again by the update).</summary>
        public void DeleteDimensions(Document doc)
        {
            var spots = SpotDimensions.SpotDimensions.Select(x => x.SpotDimension.Id).ToList();
            var ids = new FilteredElementCollector(doc).OfClass(typeof(Dimension)).Cast<Dimension>()
                .Where(d => d.OwnerViewId == ViewId && !spots.Contains(d.Id.IntegerValue)).Select(d => d.Id).ToList();
            if (ids.Count > 0)
                doc.Delete(ids);
        }

        /// <summary>Deletes the recorded grid annotations from the document and empties the record.</summary>
        public void DeleteGridAnnotations(Document doc)
        {
            Delete(doc, GridAnnotationInstances.Select(x => x.GridAnnotationInView));
            GridAnnotationInstances.Clear();
        }

        /// <summary>Deletes the recorded spot elevations from the document and empties the record.</summary>
        public void DeleteSpotDimensions(Document doc)
        {
            Delete(doc, SpotDimensions.SpotDimensions.Select(x => x.SpotDimension));
            SpotDimensions.SpotDimensions.Clear();
        }

        private static void Delete(Document doc, IEnumerable<PersistableElement> elements)
        {
            var ids = elements.Where(x => x != null).Select(x => doc.GetElement(new ElementId(x.Id)))
                .Where(e => e != null).Select(e => e.Id).ToList();
            if (ids.Count > 0)
                doc.Delete(ids);
        }
    }

    /// <summary>A grid drawn in a view: the grid of the model and its annotation in the view.</summary>
    public class ViewGridInstance
    {
        public PersistableElement GridInModel { get; set; }

        public PersistableElement GridAnnotationInView { get; set; }
    }

    /// <summary>The spot elevations placed in a view.</summary>
    public class ViewSpotDimensions
    {
        public List<SpotDimensionInstance> SpotDimensions { get; set; } = new List<SpotDimensionInstance>();
    }

    /// <summary>A spot elevation placed in a view.</summary>
    public class SpotDimensionInstance
    {
        public PersistableElement SpotDimension { get; set; }
    }
}
