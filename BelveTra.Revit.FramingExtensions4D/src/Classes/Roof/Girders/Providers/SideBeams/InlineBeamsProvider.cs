/*
 * Finds the run of beams that continue a given beam along the same line. Structural framing
 * instances are collected inside an outline from InlineSearchBoundigBoxOutlineProvider and reduced
 * by the shared side-beam selection filter. Only beams whose location curve lies on the given
 * beam's unbound curve within 0.001 and that have the same type are kept. When fewer than two
 * candidates survive the early checks, or an exception occurs, a list holding only the given beam
 * is returned.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Geometry;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.Boundary;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.SideBeams
{
    public class InlineBeamsProvider : IValueProvider<Element, List<Element>>
    {
        private DocumentContainer _docH;
        private IValueProvider<Autodesk.Revit.DB.Element, Outline> _searchBoundigBoxOutlineProvider;

        public InlineBeamsProvider(DocumentContainer docH)
        {
            _docH = docH;
            _searchBoundigBoxOutlineProvider = new InlineSearchBoundigBoxOutlineProvider(docH);
        }

        public List<Element> Provide(Element item)
        {
            try
            {
                Outline outline = _searchBoundigBoxOutlineProvider.Provide(item);

                BoundingBoxIntersectsFilter boundingBoxFilter = new BoundingBoxIntersectsFilter(outline);
                FilteredElementCollector col = new FilteredElementCollector(_docH.Doc);

                List<Element> beams = col.OfCategory(BuiltInCategory.OST_StructuralFraming)
                    .WhereElementIsNotElementType()
                    .WherePasses(boundingBoxFilter)
                    .ToList();

                // Both count checks fall through to the single-beam fallback, so a lone beam is
                // treated as its own run.
                if (beams.Count > 1)
                {
                    IFilter<Element> allowedBeamsFilter = GirderSideBeamsProvider.ConstructSelectionFilter(_docH);
                    beams.RemoveAll(x => !allowedBeamsFilter.Belongs(x));

                    if (beams.Count > 1)
                    {
                        Curve ic = LocationUtils.GetLocationCurveCurve(item);
                        // Making the curve unbound lets collinear beams lying beyond the given
                        // beam's ends still count as on its line.
                        ic.MakeUnbound();
                        ElementId typeid = item.GetTypeId();

                        // A candidate is removed if its curve leaves the line by more than 0.001
                        // or its type id differs. Example: a same-line beam of another size is
                        // dropped.
                        beams.RemoveAll(x =>
                        !CurveUtils.IsOnCurve(LocationUtils.GetLocationCurveCurve(x), ic, 0.001)
                        || x.GetTypeId().IntegerValue != typeid.IntegerValue
                        );

                        // The filtered list is returned as is, even if the line and type tests
                        // leave it empty.
                        return beams;
                    }
                }
            }
            catch
            {

            }

            // Fallback result: the given beam alone.
            return new List<Element>() { item };
        }
    }
}
