using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using BelveTra.Common.Filtering.Implementations;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Implementations.ElementValues;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Analyzers.PositionAnalyzers.BeamPositionAnalyzer.AllRaftersByNama;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.Repository.Data.Factory.Interfaces;
using BelveTra.Utilities;
using Level = Autodesk.Revit.DB.Level;


namespace BelveTra.GeometryAnalyzer.Analyzers.PositionAnalyzers.RafterBeamsHostLookup
{
    #region Roof belongs to beam

    /// <summary>
    /// Check whether roof intersects with beam or not
    /// </summary>
    public class RoofBelongsToBeamByStardEndSolidsIntersection : IFilter<Element>
    {
        #region IFilter

        /// <summary>
        /// Name and Guid only satisfy IFilter. Belongs never reads them.
        /// </summary>
        public string Name { get; set; }
        public string Guid { get; set; }

        #endregion

        /// <summary>
        /// RAfter beam parser
        /// </summary>
        public IParsedBeam PB { get; set; }

        /// <summary>
        /// Radius for start and end solids
        /// </summary>
        public double Radius = 0.03280839895;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pb"></param>
        public RoofBelongsToBeamByStardEndSolidsIntersection(IParsedBeam pb)
        {
            // The parsed beam is fixed per instance, so a new filter is needed for each beam.
            PB = pb;
        }

        /// <summary>
        /// Check whether roof intersects with beam or not
        /// </summary>
        /// <param name="roof"></param>
        /// <returns></returns>
        public bool Belongs(Element roof)
        {
            try
            {
                // The beam curve whose two ends are probed with small spheres.
                var lc_by_solids = PB.LC_by_Solids;

                // Cheat on slove geometry transformation (if ends minus radius for solids
                if (lc_by_solids.ApproximateLength > Radius * 2.5)
                {
                    // Curves longer than 2.5 × Radius are shortened by Radius at each end, so each
                    // sphere sits Radius inside the tip. With Radius 0.0328 the threshold is about
                    // 0.082. Shorter curves are left as they are, so the spheres are not pushed
                    // past each other.
                    lc_by_solids = lc_by_solids.LenthenCurve(-Radius, -Radius);
                }

                // Start point of the possibly shortened curve, parameter 0.
                var b = SolidUtilities.CreateSphereAt(CurveUtils.GetEndPoint(lc_by_solids, 0), Radius);

                // End point, parameter 1.
                var c = SolidUtilities.CreateSphereAt(CurveUtils.GetEndPoint(lc_by_solids, 1), Radius);

                var filter1 = new ElementIntersectsSolidFilter(b);
                var filter2 = new ElementIntersectsSolidFilter(c);
                // Both spheres must touch the roof. Touching at only one end of the beam is
                // rejected.
                var filter = new LogicalAndFilter(filter1, filter2);

                // Any exception during the geometry step counts as not belonging.
                return filter.PassesFilter(roof);
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Reset
        /// </summary>
        public void Reset()
        {
        }
    }

    /// <summary>
    /// Check whether roof intersects with beam or not
    /// </summary>
    public class RoofBelongsToBeamByElementInstersection : IFilter<Element>
    {
        #region IFilter

        public string Name { get; set; }
        public string Guid { get; set; }

        #endregion

        /// <summary>
        /// RAfter beam parser
        /// </summary>
        public IParsedBeam PB { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pb"></param>
        public RoofBelongsToBeamByElementInstersection(IParsedBeam pb)
        {
            PB = pb;
        }

        /// <summary>
        /// Check whether roof intersects with beam or not
        /// </summary>
        /// <param name="roof"></param>
        /// <returns></returns>
        public bool Belongs(Element roof)
        {
            try
            {
                // A filter cached under this key on the parsed beam is reused. Otherwise one is
                // built from the beam element for this call.
                var filter = PB.AdditionalCachedProperties.ContainsKey("ElementIntersectsElementFilter") ? PB.AdditionalCachedProperties["ElementIntersectsElementFilter"] as ElementIntersectsElementFilter : null;

                if (filter == null)
                {
                    // This filter is not written back to the cache, so it is rebuilt for every
                    // roof tested.
                    filter = new ElementIntersectsElementFilter(PB.E);
                }

                // The collector is limited to this one roof id, so Any() reports whether this roof
                // alone passes.
                var fillteredElementCollectorOne = new FilteredElementCollector(PB.E.Document, new List<ElementId>() { roof.Id });
                // Elements outside the Roofs category never pass, whatever their geometry.
                fillteredElementCollectorOne.OfCategory(BuiltInCategory.OST_Roofs).WherePasses(filter);

                if (fillteredElementCollectorOne.Any())
                    return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Reset
        /// </summary>
        public void Reset()
        {
        }
    }

    /// <summary>
    /// Check whether roof intersects with beam or not
    /// </summary>
    public class RoofBelongsToBeamByBoundingBoxFilter : IFilter<Element>
    {
        #region IFilter

        public string Name { get; set; }
        public string Guid { get; set; }

        #endregion

        /// <summary>
        /// RAfter beam parser
        /// </summary>
        public IParsedBeam PB { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pb"></param>
        public RoofBelongsToBeamByBoundingBoxFilter(IParsedBeam pb)
        {
            PB = pb;
        }

        /// <summary>
        /// Check whether roof intersects with beam or not
        /// </summary>
        /// <param name="roof"></param>
        /// <returns></returns>
        public bool Belongs(Element roof)
        {
            try
            {
                // The combined point filter is built once per parsed beam and cached, then reused
                // for every roof.
                var filter = PB.AdditionalCachedProperties.ContainsKey("BoundingBoxContainsPointFilterLogicalAndFilter") ? PB.AdditionalCachedProperties["BoundingBoxContainsPointFilterLogicalAndFilter"] as LogicalAndFilter : null;

                if (filter == null)
                {
                    var list = new List<ElementFilter>();
                    // Tolerance passed to each BoundingBoxContainsPointFilter, ten times the
                    // sphere radius used by the end-point check.
                    var offset = 0.3280839895;

                    // Every point sampled on the beam curve gets its own filter.
                    foreach (var p in PB.LC_by_Solids.GetCurvePointsAll())
                    {
                        list.Add(new BoundingBoxContainsPointFilter(p, offset));
                    }

                    // The roof's bounding box, within the tolerance, must contain every curve
                    // point, not just some of them.
                    filter = new LogicalAndFilter(list);
                    PB.AdditionalCachedProperties["BoundingBoxContainsPointFilterLogicalAndFilter"] = filter;
                }

                var fillteredElementCollectorOne = new FilteredElementCollector(PB.E.Document, new List<ElementId>() { roof.Id });
                fillteredElementCollectorOne.OfCategory(BuiltInCategory.OST_Roofs).WherePasses(filter);

                if (fillteredElementCollectorOne.Any())
                    return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Reset
        /// </summary>
        public void Reset()
        {
        }
    }

    /// <summary>
    /// Enammerate and return all constructors to check whether roof belongs to beam or not
    /// </summary>
    public class RoofBelongsToBeamFilterFactory : IFactory<ICompositionFilter<Element>, IParsedBeam>
    {
        /// <summary>
        /// Constructor providing logic whether roof belongs to beam
        /// </summary>
        /// <param name="helper"></param>
        /// <returns></returns>
        public ICompositionFilter<Element> Construct(IParsedBeam helper)
        {
            // All three checks must pass for a roof to belong. The cheap bounding-box test is
            // added first and the sphere test last.
            ICompositionFilter<Element> filter = new CompositeElementAndFilter<Element>();

            #region Filters could be used

            // Bounding box contains roof points
            filter.Filters.Add(new RoofBelongsToBeamByBoundingBoxFilter(helper));

            // Beam element intersect roof element 
            filter.Filters.Add(new RoofBelongsToBeamByElementInstersection(helper));

            // Start and end solids intersect element
            filter.Filters.Add(new RoofBelongsToBeamByStardEndSolidsIntersection(helper));

            #endregion

            return filter;
        }
    }

    #endregion
}
