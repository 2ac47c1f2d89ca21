/*
 * Finds the outlines of the openings in host objects such as walls by changing the model inside a
 * subtransaction, reading the analysis face and rolling the changes back. GetWallOpeningsOutlines
 * deletes inserts and removes sweeps and reveals, regenerates, gets the face from
 * HostObjectUtilities and passes it to the face-level overload. That overload turns each loop from
 * CurveArrayUtils.GetInnerEdgeLoops into an ExtendedOutline through the private edge-based
 * GetOutlineho. ExtendedOutline keeps the box, the sampled points used for size and location
 * queries, and the stable edge references its profile uid is built from. The static OPTIMIZATION
 * flag is shared state that changes how many regenerations GetWallOpeningsOutlines performs.
 */
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.WallUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.DataClasses;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.Extentions.Utilities
{
    public static class OpeningProfilesUtilities
    {
        #region OPTIMIZATIONS
        
        /// <summary>
        /// When true and the subtransaction was rolled back, GetWallOpeningsOutlines skips its
        /// second Regenerate and relies on the rollback alone; left at its default of false, it
        /// regenerates again after the rollback whenever it regenerated before reading the face.
        /// </summary>
        public static bool OPTIMIZATION_REPLACE_REGENERATE_WITH_ROLLBACK;

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds an axis-aligned box and a point sample from one edge loop. The box starts
        /// degenerate at the origin, the first edge replaces it with a box over its two endpoints,
        /// and each later edge grows it with AddPoint. Arcs add their midpoint and ellipses all
        /// their tessellated points, so a curved head that bulges past its endpoints is still
        /// inside the box. On any exception the partly built result is returned.
        /// </summary>
        private static ExtendedOutline GetOutlineho(EdgeArray ea, Element generatingElement)
        {
            var result = new ExtendedOutline(new Outline(XYZ.Zero, XYZ.Zero));
            try
            {
                // This is the identity transform, so every Inverse.OfPoint and OfPoint call below
                // returns its input point and the box stays in the edges' own model coordinates.
                var toprint = Transform.Identity;
                foreach (Edge e in ea)
                {
                    // Called before the curve is read; SetStableReference swallows its own
                    // failures, so an edge whose reference can't be converted still adds its
                    // points.
                    SetStableReference(generatingElement, result, e);
                    var datCurve = e.AsCurve();

                    // A box with both corners almost at the origin counts as not yet started.
                    // Example: a first edge from (1,0,0) to (3,0,4) gives the box (1,0,0)-(3,0,4),
                    // and a next edge ending at (5,0,-1) grows it through AddPoint to
                    // (1,0,-1)-(5,0,4).
                    if (result.OutLine.MaximumPoint.IsAlmostEqualTo(XYZ.Zero) && result.OutLine.MinimumPoint.IsAlmostEqualTo(XYZ.Zero))
                    {
                        var p1 = toprint.Inverse.OfPoint(datCurve.GetEndPoint(0));
                        var p2 = toprint.Inverse.OfPoint(datCurve.GetEndPoint(1));
                        BoundingBoxUtils.FixBBoxMinMax(ref p1, ref p2);
                        result.OutLine = new Outline(p1, p2);
                        result.PointsInOutline.Add(datCurve.GetEndPoint(0));
                        result.PointsInOutline.Add(datCurve.GetEndPoint(1));
                    }
                    else
                    {
                        result.OutLine.AddPoint(toprint.Inverse.OfPoint(datCurve.GetEndPoint(0)));
                        result.OutLine.AddPoint(toprint.Inverse.OfPoint(datCurve.GetEndPoint(1)));
                        result.PointsInOutline.Add(toprint.Inverse.OfPoint(datCurve.GetEndPoint(0)));
                        result.PointsInOutline.Add(toprint.Inverse.OfPoint(datCurve.GetEndPoint(1)));
                    }

                    // Only cyclic curves get extra samples; lines and other curves add just their
                    // endpoints.
                    if (datCurve.IsCyclic)
                    {
                        if (datCurve is Arc)
                        {
                            var arc = datCurve as Arc;
                            if (arc != null)
                            {
                                // Evaluate with normalized set to true takes 0.5 as the middle of
                                // the arc's parameter range, the point where an arch head is
                                // highest.
                                result.OutLine.AddPoint(toprint.Inverse.OfPoint(arc.Evaluate(0.5, true)));
                                result.PointsInOutline.Add(toprint.Inverse.OfPoint(arc.Evaluate(0.5, true)));
                            }
                        }
                        else if (datCurve is Ellipse)
                        {
                            var tess = datCurve.Tessellate();
                            foreach (var t in tess)
                            {
                                result.OutLine.AddPoint(toprint.Inverse.OfPoint(t));
                                result.PointsInOutline.Add(toprint.Inverse.OfPoint(t));
                            }
                        }
                    }
                }
                // After the loop the corners are mapped back through the transform, passed through
                // FixBBoxMinMax and used to build a new Outline that replaces the accumulated one.
                var p1New = result.OutLine.MinimumPoint;
                var p2New = result.OutLine.MaximumPoint;
                p1New = toprint.OfPoint(p1New);
                p2New = toprint.OfPoint(p2New);

                BoundingBoxUtils.FixBBoxMinMax(ref p1New, ref p2New);

                result.OutLine = new Outline(p1New,p2New);
            }
            catch
            {
                // ignored
            }

            return result;
        }

        /// <summary>
        /// Appends the stable representation string of the edge's reference and creates the list on
        /// first use. Any exception, for example from an edge whose Reference is null, is ignored,
        /// so the list can hold fewer entries than the loop has edges. These strings are what
        /// GenerateProfileUid joins.
        /// </summary>
        public static void SetStableReference(Element generatingElement, ExtendedOutline result, Edge e)
        {
            try
            {
                if (result.EdgeStableReferences == null)
                {
                    result.EdgeStableReferences = new List<string>();
                }
                result.EdgeStableReferences.Add(e.Reference.ConvertToStableRepresentation(generatingElement.Document));
            }
            catch
            {
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Determines whether [is valid opening category] [the specified el].
        /// </summary>
        /// <param name="el">The el.</param>
        /// <returns></returns>
        public static bool IsValidOpeningCategory(Element el)
        {
            // The category id is cast to BuiltInCategory; only the four cases listed return true,
            // and a null element, a null category or any exception gives false.
            try
            {
                if (el != null && el.Category != null)
                {
                    switch ((BuiltInCategory)el.Category.Id.IntegerValue)
                    {
                        case BuiltInCategory.OST_ArcWallRectOpening:
                        case BuiltInCategory.OST_GenericModel:
                        case BuiltInCategory.OST_Windows:
                        case BuiltInCategory.OST_Doors:
                            return true;
                    }
                }
            }
            catch
            {
                // ignored
            }
            return false;
        }

        /// <summary>
        /// Gets the outlineho.
        /// </summary>
        /// <param name="curves">The curves.</param>
        /// <returns></returns>
        public static ExtendedOutline GetOutlineho(List<Curve> curves)
        {
            // Uses the same accumulation as the edge-based overload, but endpoints come from
            // CurveUtils.GetEndPoint and no stable references are stored, so GenerateProfileUid on
            // this result falls back to a set uid or a new Guid.
            var result = new ExtendedOutline(new Outline(XYZ.Zero, XYZ.Zero));
            try
            {
                var toprint = Transform.Identity;
                foreach (var datCurve in curves)
                {
                    if (result.OutLine.MaximumPoint.IsAlmostEqualTo(XYZ.Zero) && result.OutLine.MinimumPoint.IsAlmostEqualTo(XYZ.Zero))
                    {
                        var p1 = toprint.Inverse.OfPoint(CurveUtils.GetEndPoint(datCurve, 0));
                        var p2 = toprint.Inverse.OfPoint(CurveUtils.GetEndPoint(datCurve, 1));
                        BoundingBoxUtils.FixBBoxMinMax(ref p1, ref p2);
                        result.OutLine = new Outline(p1, p2);
                        result.PointsInOutline.Add(CurveUtils.GetEndPoint(datCurve, 0));
                        result.PointsInOutline.Add(CurveUtils.GetEndPoint(datCurve, 1));
                    }
                    else
                    {
                        result.OutLine.AddPoint(toprint.Inverse.OfPoint(CurveUtils.GetEndPoint(datCurve, 0)));
                        result.OutLine.AddPoint(toprint.Inverse.OfPoint(CurveUtils.GetEndPoint(datCurve, 1)));
                        result.PointsInOutline.Add(toprint.Inverse.OfPoint(CurveUtils.GetEndPoint(datCurve, 0)));
                        result.PointsInOutline.Add(toprint.Inverse.OfPoint(CurveUtils.GetEndPoint(datCurve, 1)));
                    }

                    if (datCurve.IsCyclic)
                    {
                        if (datCurve is Arc)
                        {
                            var arc = datCurve as Arc;
                            if (arc != null)
                            {
                                result.OutLine.AddPoint(toprint.Inverse.OfPoint(arc.Evaluate(0.5, true)));
                                result.PointsInOutline.Add(toprint.Inverse.OfPoint(arc.Evaluate(0.5, true)));
                            }
                        }
                        else if (datCurve is Ellipse)
                        {
                            var tess = datCurve.Tessellate();
                            foreach (var t in tess)
                            {
                                result.OutLine.AddPoint(toprint.Inverse.OfPoint(t));
                                result.PointsInOutline.Add(toprint.Inverse.OfPoint(t));
                            }
                        }
                    }
                }
                var p1New = result.OutLine.MinimumPoint;
                var p2New = result.OutLine.MaximumPoint;
                p1New = toprint.OfPoint(p1New);
                p2New = toprint.OfPoint(p2New);

                BoundingBoxUtils.FixBBoxMinMax(ref p1New, ref p2New);

                result.OutLine = new Outline(p1New,p2New);
            }
            catch
            {
                // ignored
            }

            return result;
        }

        /// <summary>
        /// Gets the wall openings outlines.
        /// </summary>
        /// <param name="hostObject">The wall.</param>
        /// <param name="includeShadows">Include shadow inserts in outlines calculation</param>
        /// <returns></returns>
        public static List<ExtendedOutline> GetWallOpeningsOutlines(HostObject hostObject, bool includeShadows = true)
        {
            var result = new List<ExtendedOutline>();
            
            try
            {
                // Inserts are collected before the subtransaction; includeShadows is passed
                // through unchanged.
                var inserts = BaseProfileManager.GetHostObjectInserts(hostObject, includeShadows);
                // The deletions and regenerations below are made only so the face can be read; the
                // subtransaction is rolled back before the method returns.
                using (var st = new SubTransaction(hostObject.Document))
                {
                    st.Start();
                    
                    try
                    {       
                        var deletedWindows = false;
                        
                        foreach (var id in inserts)
                        {
                            var insertElem = CollectorUtils.GetElement(hostObject.Document, id);
                            // Inserts of the Specialty Equipment category are kept; each other
                            // insert is deleted and marks that a regeneration is needed.
                            if (!insertElem.IsElementOfCategory(BuiltInCategory.OST_SpecialityEquipment))
                            {
                                DocumentUtils.DeleteElement(insertElem);
                                deletedWindows = true;
                            }
                        }

                        // Its boolean result joins deletedWindows to decide whether a regeneration
                        // is needed; the argument is false here, while
                        // GetWallOpeningsOutlinesAndEdges passes true.
                        var isSweepsAndReveals = hostObject.RemoveSweepsAndReveals(false);      //for sweeps
                        var needRegenerate = deletedWindows || isSweepsAndReveals;

                        if (needRegenerate)
                        {
                            // Regenerate so the face read next reflects the deletions; it is
                            // skipped when nothing was deleted or removed.
                            hostObject.Document.Regenerate();
                        }

                        // If the returned object is not a Face, the as cast yields null, and the
                        // face overload then returns an empty list because null matches neither
                        // face type.
                        var geometryObject = HostObjectUtilities.GetFaceForOpeningAnalysis(hostObject);
                        result = GetWallOpeningsOutlines(geometryObject as Face, hostObject);

                        var isStRolledBack = false;
                        // The rollback runs only while the subtransaction is still in the Started
                        // state.
                        if (st.GetStatus() == TransactionStatus.Started)
                        {
                            st.RollBack();
                            isStRolledBack = true;
                        }

                        // Example: one window deleted with the flag false gives two regenerations,
                        // one before reading the face and one after the rollback; with the flag
                        // true and a successful rollback only the first one runs.
                        var canUseRollback = isStRolledBack && OPTIMIZATION_REPLACE_REGENERATE_WITH_ROLLBACK;
                        if (needRegenerate && !canUseRollback)
                        {
                            hostObject.Document.Regenerate();
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure inside rolls back and regenerates, and the outer catch keeps
                        // the method from throwing; result stays as last assigned, an empty list
                        // unless the face overload had already returned.
                        st.RollBack();
                        hostObject.Document.Regenerate();
                    }
                }
            }
            catch
            {
                // ignored
            }

            return result;
        }

        /// <summary>
        /// Gets the wall openings outlines.
        /// </summary>
        /// <param name="geometryObject">The geometry object.</param>
        /// <param name="generatingElement">Element which generates geometry</param>
        /// <returns></returns>
        public static List<ExtendedOutline> GetWallOpeningsOutlines(this Face geometryObject, Element generatingElement)
        {
            // Only planar and cylindrical faces are read; any other face type, or null, gives an
            // empty list.
            var listOfResultOutlines = new List<ExtendedOutline>();
            try
            {
                List<EdgeArray> edgeArrays;
                if (geometryObject is PlanarFace)
                {
                    var planarFace = geometryObject as PlanarFace;
                    if (planarFace.EdgeLoops != null)
                    {
                        if (!planarFace.EdgeLoops.IsEmpty)
                        {
                            // Each loop becomes an ExtendedOutline and is kept only when its
                            // outline is non-null and not empty.
                            edgeArrays = CurveArrayUtils.GetInnerEdgeLoops(planarFace.EdgeLoops);
                            foreach (var ea in edgeArrays)
                            {
                                var result = GetOutlineho(ea, generatingElement);
                                if (result != null)
                                {
                                    if (result.OutLine != null && !result.OutLine.IsEmpty)
                                    {
                                        listOfResultOutlines.Add(result);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (geometryObject is CylindricalFace)
                {
                    var cylindricalFace = geometryObject as CylindricalFace;
                    if (cylindricalFace.EdgeLoops != null)
                    {
                        if (!cylindricalFace.EdgeLoops.IsEmpty)
                        {
                            edgeArrays = CurveArrayUtils.GetInnerEdgeLoops(cylindricalFace.EdgeLoops);
                            foreach (var ea in edgeArrays)
                            {
                                var result = GetOutlineho(ea, generatingElement);
                                if (result != null)
                                {
                                    if (result.OutLine != null && !result.OutLine.IsEmpty)
                                    {
                                        listOfResultOutlines.Add(result);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
            return listOfResultOutlines;
        }

        /// <summary>
        /// Gets the wall openings as profiles. For SWEEP
        /// </summary>
        /// <param name="wall">The wall.</param>
        /// <returns></returns>
        public static List<Tuple<Outline, CurveArray>> GetWallOpeningsOutlinesAndEdges(HostObject wall)
        {
            // Includes shadow inserts, matching the default of GetWallOpeningsOutlines.
            return GetWallOpeningsOutlinesAndEdges(wall, BaseProfileManager.GetHostObjectInserts(wall, true));
        }

        /// <summary>
        /// Unlike GetWallOpeningsOutlines, every insert in the list is deleted, Specialty Equipment
        /// included, RemoveSweepsAndReveals gets true, and the regeneration always runs. Each loop
        /// yields a pair of its outline and a CurveArray of its edges' curves.
        /// </summary>
        public static List<Tuple<Outline, CurveArray>> GetWallOpeningsOutlinesAndEdges(this HostObject wall, IList<ElementId> insersts)
        {
            var edgeArrays = new List<EdgeArray>();
            var result = new List<Tuple<Outline, CurveArray>>();
            try
            {
                using (var st = new SubTransaction(wall.Document))
                {
                    st.Start();
                    try
                    {
                        foreach (var id in insersts)
                        {
                            var insertElem = CollectorUtils.GetElement(wall.Document, id);
                            DocumentUtils.DeleteElement(insertElem);
                        }
                        var hasSweeps = wall.RemoveSweepsAndReveals(true);
                        wall.Document.Regenerate();
                        var geometryObject = HostObjectUtilities.GetFaceForOpeningAnalysis(wall);

                        if (geometryObject is PlanarFace)
                        {
                            var planarFace = (geometryObject as PlanarFace);
                            if (planarFace.EdgeLoops != null)
                            {
                                if (!planarFace.EdgeLoops.IsEmpty)
                                {
                                    edgeArrays = CurveArrayUtils.GetInnerEdgeLoops(planarFace.EdgeLoops);
                                    foreach (var ea in edgeArrays)
                                    {
                                        // The outline comes from the GetOutline extension on the
                                        // edge loop rather than from GetOutlineho, so no points or
                                        // stable references are gathered here.
                                        var outLine = ea.GetOutline();
                                        if (outLine != null && !outLine.IsEmpty)
                                        {
                                            var curveArray = new CurveArray();
                                            foreach (Edge e in ea)
                                            {                                                
                                                curveArray.Append(e.AsCurve());
                                            }
                                            result.Add(new Tuple<Outline, CurveArray>(outLine, curveArray));
                                        }
                                    }
                                }
                            }
                        }
                        else if (geometryObject is CylindricalFace)
                        {
                            var cylindricalFace = geometryObject as CylindricalFace;
                            if (cylindricalFace.EdgeLoops != null)
                            {
                                if (!cylindricalFace.EdgeLoops.IsEmpty)
                                {
                                    edgeArrays = CurveArrayUtils.GetInnerEdgeLoops(cylindricalFace.EdgeLoops);
                                    foreach (var ea in edgeArrays)
                                    {
                                        var outLine = ea.GetOutline();
                                        if (outLine != null && !outLine.IsEmpty)
                                        {
                                            var curveArray = new CurveArray();
                                            foreach (Edge e in ea)
                                            {
                                                curveArray.Append(e.AsCurve());
                                            }
                                            result.Add(new Tuple<Outline, CurveArray>(outLine, curveArray));
                                        }
                                    }
                                }
                            }
                        }
                        // The model is rolled back and regenerated before returning, so the
                        // deletions above don't stay in the document.
                        if (st.GetStatus() == TransactionStatus.Started)
                        {
                            st.RollBack();
                        }
                        wall.Document.Regenerate();
                    }
                    catch (Exception)
                    {
                        st.RollBack();
                        wall.Document.Regenerate();
                    }
                }
            }
            catch
            {
                // ignored
            }
            return result;
        }
        #endregion
    }

    /// <summary>
    /// Every member except Profile carries XmlIgnore and _profileUid is private, so Profile is the
    /// only member XmlSerializer writes.
    /// </summary>
    public class ExtendedOutline
    {
        [System.Xml.Serialization.XmlIgnore]
        public Outline OutLine;
        [System.Xml.Serialization.XmlIgnore]
        public Element OpeningElement;
        [System.Xml.Serialization.XmlIgnore]
        public Plane OutlinePlane;
        /// <summary>
        /// True if this is a door (for SWEEP) 
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsDoor = false;
        /// <summary>
        /// Sample points gathered by GetOutlineho; GetWidthAndHeight sorts this list in place, so
        /// its order changes after each call.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<XYZ> PointsInOutline = new List<XYZ>();
        [System.Xml.Serialization.XmlIgnore]
        public List<string> EdgeStableReferences { get; set; }

        public SimpleProfileModel Profile;
        private string _profileUid;
        
        #region Constructor
        /// <summary>
        /// Parameterless constructor, as XmlSerializer needs; OutLine stays null here.
        /// </summary>
        public ExtendedOutline()
        {                
        }
        public ExtendedOutline(Outline outline)
        {
            OutLine = outline;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the Width and Height of the outlho IN PROJECT IF THIS VECTOR
        /// </summary>
        /// <param name="Width">The width.</param>
        /// <param name="Height">The height.</param>
        /// <param name="heightVec">The height vec.</param>
        /// <param name="widthVec">The width vec.</param>
        public void GetWidthAndHeight(ref double Width, ref double Height, XYZ heightVec, XYZ widthVec)
        {
            // Both outputs are zeroed first, so a failure such as First on an empty
            // PointsInOutline leaves Width and Height at 0.
            Width = 0;
            Height = 0;
            try
            {
                // After sorting with XYZ_ByDirectionComparer, the first and last points are
                // projected onto an unbounded line through the origin along heightVec and their
                // distance is the height. Example: with heightVec (0,0,1) and the ends of the sort
                // at z=1 and z=3.5, Height is 2.5.
                var heightLine = LineUtils.NewLineUnbound(XYZ.Zero, heightVec);
                var byHeightComparer = new XYZ_ByDirectionComparer(heightVec);
                PointsInOutline.Sort(byHeightComparer);

                Height = ProjectionUtils.GetPointProjected(heightLine, PointsInOutline.First()).DistanceTo(
                    ProjectionUtils.GetPointProjected(heightLine, PointsInOutline.Last()));

                var widthLine = LineUtils.NewLineUnbound(XYZ.Zero, widthVec);
                var byWidthComparer = new XYZ_ByDirectionComparer(widthVec);
                // The list is sorted again, so after the call it is ordered by the width comparer.
                PointsInOutline.Sort(byWidthComparer);
                
                Width = ProjectionUtils.GetPointProjected(widthLine, PointsInOutline.First()).DistanceTo(
                    ProjectionUtils.GetPointProjected(widthLine, PointsInOutline.Last()));
            }
            catch
            {
                // ignored
            }
        }
        /// <summary>
        /// Gets the location point for the insert  IN PROJECT SPACE 
        /// </summary>
        /// <param name="heightVec">The height vec.</param>
        /// <param name="widthVec">The width vec.</param>
        /// <returns></returns>
        public XYZ GetLocationPoint(XYZ heightVec, XYZ widthVec)
        {
            // Delegates to PointUtils with the same sample points and the two direction vectors.
            return PointUtils.GetLocationPointMiddlePointOnBottom(PointsInOutline, heightVec, widthVec);
        }

        /// <summary>
        /// A uid set here takes precedence over anything GenerateProfileUid would derive.
        /// </summary>
        public void SetProfileUid(string uid)
        {
            _profileUid = uid;
        }

        /// <summary>
        /// Returns, in order of precedence, the uid set through SetProfileUid, then the sorted
        /// stable references joined by "||", then a new Guid. Example: references ["b","a"] give
        /// "a||b", so the edge order of the loop doesn't change the result. The Guid is not stored,
        /// so that branch returns a different value on each call.
        /// </summary>
        public string GenerateProfileUid()
        {
            if (!String.IsNullOrWhiteSpace(_profileUid))
            {
                return _profileUid;
            }
            if (EdgeStableReferences != null && EdgeStableReferences.Any())
            {
                return EdgeStableReferences.OrderBy(x => x).Aggregate((x, y) => x + "||" + y);
            }
            return Guid.NewGuid().ToString();                
        }
        #endregion
    }
}
