/*
 * Extension methods on IParsedElement read dimensions and end points from the element or from its
 * solid-derived location curve. They read CNC and framing parameters, falling back to the element
 * id or a second parameter. They also get and set typed values in AdditionalCachedProperties under
 * fixed string keys. The last two methods search the element's document for elements around the
 * beam. Getters tolerate a missing dictionary or key, but setters index the dictionary directly,
 * so it must exist before any setter is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.ElementExtentions.StorageClasses.CNC;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers
{
    public static class ParsedBeamExtentionMethods
    {
        public static double b(this IParsedElement parsedElement)
        {
            return ElementUtils.BeamUtils.GetB(parsedElement.E);
        }
        public static double h(this IParsedElement parsedElement)
        {
            return ElementUtils.BeamUtils.GetBeamD(parsedElement.E);
        }
        
        /// <summary>
        /// Takes the direction from LC_by_Solids, the curve derived from the solids, not from the
        /// element's own location.
        /// </summary>
        public static XYZ LoctionLineDirection(this IParsedElement parsedElement)
        {
            return Geometry.VectorUtils.GetVectorOfCurve(parsedElement.LC_by_Solids);
        }

        /// <summary>
        /// Parameter 0 selects the start of LC_by_Solids and parameter 1 selects the end.
        /// </summary>
        public static XYZ Start_P_by_Solids(this IParsedElement parsedElement)
        {
            return Geometry.CurveUtils.GetEndPoint(parsedElement.LC_by_Solids, 0);
        }
        public static XYZ End_P_by_Solids(this IParsedElement parsedElement)
        {
            return Geometry.CurveUtils.GetEndPoint(parsedElement.LC_by_Solids, 1);
        }


        public static string BeamCNCPartNameOrId(this IParsedElement parsedElement)
        {
            return CNCElementCollection.GetCNCPartNameOrId(parsedElement.E);
            
        }
        public static string BeamCNCPartNumberOrId(this IParsedElement parsedElement)
        {
            return CNCElementCollection.GetCNCPartNumberOrId(parsedElement.E);
        }

        public static string BeamCNCPartNumber(this IParsedElement parsedElement)
        {
            return ElementUtils.ParameterUtilsAc.GetParameterValueString(parsedElement.E, "CNC Part Number");

        }
        /// <summary>
        /// Starts from the element id, and only a parameter that parses as an integer replaces it.
        /// For example, "123" gives 123, while "12A", an empty value or an exception all give the
        /// id. The reassignment is needed because a failed TryParse sets numb to 0.
        /// </summary>
        public static int BeamCNCPartNumberOrIdInteger(this IParsedElement parsedElement)
        {
            
            try
            {
                int numb = parsedElement.E.Id.IntegerValue;
                var cncPN = ElementUtils.ParameterUtilsAc.GetParameterValueString(parsedElement.E, "CNC Part Number");
                if (!string.IsNullOrWhiteSpace(cncPN))
                {
                    if (!int.TryParse(cncPN, out numb))
                    {
                        numb = parsedElement.E.Id.IntegerValue;
                    }
                }
                    
                return numb;
            }
            catch
            {
                return parsedElement.E.Id.IntegerValue;
            }
        }
        /// <summary>
        /// Unlike the method above, a missing or blank parameter and any exception give -1 here,
        /// while an unparseable value such as "12A" still gives the element id.
        /// </summary>
        public static int BeamCNCPartNumberAsInt(this IParsedElement parsedElement)
        {

            try
            {
                int numb = -1;
                var cncPN = ElementUtils.ParameterUtilsAc.GetParameterValueString(parsedElement.E, "CNC Part Number");
                if (!string.IsNullOrWhiteSpace(cncPN))
                {
                    if (!int.TryParse(cncPN, out numb))
                    {
                        numb = parsedElement.E.Id.IntegerValue;
                    }
                }

                return numb;
            }
            catch
            {
                return -1;
            }
        }

        public static string FramingMemberType(this IParsedElement parsedElement)
        {
            return ElementUtils.ParameterUtilsAc.GetParameterValueString(parsedElement.E, "Framing Member Type");
        }
        public static string FramingMember(this IParsedElement parsedElement)
        {
            return ElementUtils.ParameterUtilsAc.GetParameterValueString(parsedElement.E, "Framing Member");
        }
        public static string HostMark(this IParsedElement parsedElement)
        {
            // The built-in parameter is tried first, and "FM HostMemberSortMark" is used only when
            // it is null or whitespace.
            string HostMark = ElementUtils.ParameterUtilsAc.GetParameterValueString(parsedElement.E, BuiltInParameter.STRUCTURAL_FRAMING_COIL_PHASE); 
            if (string.IsNullOrWhiteSpace(HostMark))
            {
                HostMark = ElementUtils.ParameterUtilsAc.GetParameterValueString(parsedElement.E, "FM HostMemberSortMark");
            }
            return HostMark;

        }

        //markings
        public static List<MarkingInfo> BeamMarkings(this IParsedElement parsedElement)
        {
            // A null dictionary or a missing key yields a new empty list that is not stored. A
            // stored value that is not a List<MarkingInfo> comes back as null through the as cast.
            if (parsedElement.AdditionalCachedProperties?.ContainsKey("Markings") ?? false)
                return (parsedElement.AdditionalCachedProperties["Markings"] as List<MarkingInfo>);
            else
                return new List<MarkingInfo>();
        }
                
        public static void BeamMarkings(this IParsedElement parsedElement, List<MarkingInfo> markings)
        {
            // A null argument is stored as an empty list, so a later read of the key returns a
            // list.
            if (markings == null)
                markings = new List<MarkingInfo>();
            parsedElement.AdditionalCachedProperties["Markings"] = markings;
        }

        public static FrameVectorBase FrameVectors(this IParsedElement parsedElement)
        {
            // Returns null rather than a default object when nothing is cached, so callers must
            // check the result.
            if (parsedElement.AdditionalCachedProperties?.ContainsKey("FrameVectors") ?? false)
                return parsedElement.AdditionalCachedProperties["FrameVectors"] as FrameVectorBase;
            else
                return null;
        }
        public static void FrameVectors(this IParsedElement parsedElement, FrameVectorBase frameVectors)
        {
            
           
            // Stores the value as given, including null.
            parsedElement.AdditionalCachedProperties["FrameVectors"] = frameVectors;
        }

        public static BoundaryPointsByFrame CornerPoints(this IParsedElement parsedElement)
        {
            if (parsedElement.AdditionalCachedProperties?.ContainsKey("CornerPoints") ?? false)
                return parsedElement.AdditionalCachedProperties["CornerPoints"] as BoundaryPointsByFrame;
            else
                return null;
        }
        public static void CornerPoints(this IParsedElement parsedElement, BoundaryPointsByFrame boundaryPoints)
        {
            parsedElement.AdditionalCachedProperties["CornerPoints"] = boundaryPoints;
        }

        //details on ends
        public static List<Element> DetailsOnStart(this IParsedElement parsedElement)
        {
            // A stored null is treated like a missing key, so callers always receive a list. The
            // same holds for DetailsOnEnd and DetailsOnBeam.
            if ((parsedElement.AdditionalCachedProperties?.ContainsKey("StructuralConnectorsOnStart") ?? false) && parsedElement.AdditionalCachedProperties["StructuralConnectorsOnStart"] != null)
                return (parsedElement.AdditionalCachedProperties["StructuralConnectorsOnStart"] as List<Element>);
            else
                return new List<Element>();
        }
        public static List<Element> DetailsOnEnd(this IParsedElement parsedElement)
        {
            if ((parsedElement.AdditionalCachedProperties?.ContainsKey("StructuralConnectorsOnEnd") ?? false) && parsedElement.AdditionalCachedProperties["StructuralConnectorsOnEnd"] != null)
                return (parsedElement.AdditionalCachedProperties["StructuralConnectorsOnEnd"] as List<Element>);
            else
                return new List<Element>();
        }
        
        /// <summary>
        /// Null is stored as given, and the matching getter then returns a fresh empty list.
        /// </summary>
        public static void DetailsOnStart(this IParsedElement parsedElement, List<Element> structuralConnectors)
        {
            parsedElement.AdditionalCachedProperties["StructuralConnectorsOnStart"] = structuralConnectors;
        }
        public static void DetailsOnEnd(this IParsedElement parsedElement, List<Element> structuralConnectors)
        {
            parsedElement.AdditionalCachedProperties["StructuralConnectorsOnEnd"] = structuralConnectors;
        }

        public static List<Element> DetailsOnBeam(this IParsedElement parsedElement)
        {
            if ((parsedElement.AdditionalCachedProperties?.ContainsKey("StructuralConnectorsOnBeam") ?? false) && parsedElement.AdditionalCachedProperties["StructuralConnectorsOnBeam"] != null)
                return (parsedElement.AdditionalCachedProperties["StructuralConnectorsOnBeam"] as List<Element>);
            else
                return new List<Element>();
        }
        public static void DetailsOnBeam(this IParsedElement parsedElement, List<Element> structuralConnectorsOnEnds)
        {
            // Writes under "StructuralConnectorsOnBeam", the key that DetailsOnBeam reads.
            parsedElement.AdditionalCachedProperties["StructuralConnectorsOnBeam"] = structuralConnectorsOnEnds;
        }

        public static List<Element> FindElementsByBeamBoundingBox(this IParsedElement parsedElement)
        {
            try
            {

                
                // Pads the box by the larger solid dimension. For H=0.5 and W=0.3, both corners
                // move 0.5 outward.
                var Dimension = new[] { parsedElement.H_by_Solids, parsedElement.W_by_Solids }.Max();
                // One corner starts at the start of TableFenceL and moves along the Left normal.
                // The other starts at the end of BoardTopOpositeFenceL and moves along the Right
                // normal, so the box spans the beam's length and widens to each side.
                var min = Geometry.CurveUtils.GetEndPoint(parsedElement.BP.TableFenceL, 0) + parsedElement.BP.Left.Normal * Dimension;
                var max = Geometry.CurveUtils.GetEndPoint(parsedElement.BP.BoardTopOpositeFenceL, 1) + parsedElement.BP.Right.Normal * Dimension;

                // Adjusts the two corners in place before they become the min and max of the
                // Outline.
                Geometry.BoundingBoxUtils.FixBBoxMinMax(ref min, ref max);
                Outline outLine = new Outline(min, max);
                var bbfilter = new BoundingBoxIntersectsFilter(outLine);

                //FindElements

                FilteredElementCollector colector = new FilteredElementCollector(parsedElement.E.Document);
                // Keeps every element in the document whose bounding box intersects the outline,
                // leaving out the beam itself.
                return colector.WherePasses(bbfilter).Excluding(new List<ElementId>() { parsedElement.E.Id }).ToElements().ToList();
            }
            catch
            {

            }
            // Any exception in the search yields an empty list instead of propagating.
            return new List<Element>();
        }

        public static List<Element> FindElementsByLocationPointInsideBoundary(this IParsedElement parsedElement)
        {
            try
            {
                // Uses the bounding-box search as a coarse first pass, then keeps only the
                // elements whose location point BP.IsPointInside accepts with a tolerance of
                // 0.017.
                var elements = FindElementsByBeamBoundingBox(parsedElement);
                if (!CollectionUtils.IsNullOrEmptyIList(elements)) 
                    return elements.FindAll(e => parsedElement.BP.IsPointInside(Geometry.LocationUtils.GetLocationPointPoint(e), true, 0.017));
            }
            catch
            {

            }
            // Reached when there are no candidates or when any element's test throws, so one
            // failure empties the whole result.
            return new List<Element>();
        }
    }
}
