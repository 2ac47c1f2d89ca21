/*
 * Gathers what cuts into a host element into three lists of one ElementOpeningsInfo:
 * family-instance openings, system openings, and the opening outlines with edge loops that the
 * host reports. CollectOpenings first works out a direction for the host and uses it to size
 * framing and generic-model openings along the host. It then hands the same direction to
 * GetSequenceStartingWithNotHorizontalLine, which uses GetLineSequenceWithChangedStart to rotate
 * each opening's edge loop so that it begins at a non-horizontal edge. Both list helpers return
 * new lists and leave their input untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.ExplodeWall;
using BelveTra.ElementExtentions;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.ElementUtils;
using BelveTra.SplitExtentions.SplitBusinessLogic;
using BelveTra.ElementUtils.SystemOpeningUtils;

namespace BelveTra.SplitExtentions.Models
{
    public class ElementOpeningsInfo
    {
        #region Public singleton methods region

        /// <summary>
        /// Walls supply inserts only through GetInserts. Other hosts also get their hosted system
        /// openings appended, matched to the host through GetHostElement. An insert in none of the
        /// handled categories lands in no list, but its id still goes to the outline query at the
        /// end.
        /// </summary>
        public static ElementOpeningsInfo CollectOpenings(HostObject hostObject)
        {
            ElementOpeningsInfo output = new ElementOpeningsInfo();
            List<Element> inserts = hostObject.GetInserts();
            if (!(hostObject is Wall))
            {
                inserts.AddRange(SystemOpeningUtilities.GetHostedSystemOpenings(hostObject, (x) => x.GetHostElement()));
            }

            // Stays null for non-wall hosts, so the arc handling further down applies only to
            // walls.
            Curve hostOjectLocationLine = null;
            XYZ hostObjectDirection = null;
            if (hostObject is Wall)
            {
                hostOjectLocationLine = hostObject.GetLocationCurveCurve();
                hostObjectDirection = hostOjectLocationLine.GetVectorOfCurve();
            }
            else
            {
                hostObjectDirection = hostObject.GetHostObjectStartToEndDirectionFraming();
            }

            if (inserts != null && inserts.Count > 0)
            {
                foreach (var insert in inserts)
                {
                    FamilyInstance dop = null;
                    Opening sop = null;
                    BuiltInCategory insertCategory = BuiltInCategory.INVALID;

                    if (insert.Category != null)
                    {
                        // A category id that matches none of the cases leaves both casts null, so
                        // the insert is skipped.
                        insertCategory = (BuiltInCategory)insert.Category.Id.IntegerValue;
                        switch (insertCategory)
                        {
                            case BuiltInCategory.OST_WindowsCurtSysMullionCut:
                            case BuiltInCategory.OST_GenericModelCurtSysMullionCut:
                            case BuiltInCategory.OST_StairsLandingSketchLine:
                            case BuiltInCategory.OST_StairsSketchLine:
                            case BuiltInCategory.OST_DoorsCurtSysMullionCut:
                            case BuiltInCategory.OST_Opening:
                                // The as-cast yields null when an element in these categories is
                                // not an Opening, which also skips it.
                                sop = insert as Opening;
                                break;
                            case BuiltInCategory.OST_GenericModel:
                            case BuiltInCategory.OST_StructuralFraming:
                            case BuiltInCategory.OST_Doors:
                            case BuiltInCategory.OST_Windows:
                                dop = insert as FamilyInstance;
                                break;
                        }
                    }

                    if (dop != null)
                    {
                        //Assumes that all factual elements via wall opening is doors and windows
                        var dopHost = dop.GetHostElement();
                        // A family instance without a host element is not recorded.
                        if (dopHost != null)
                        {
                            OpeningInformation oi = new OpeningInformation(dop);
                            // For structural framing and generic models, the outline that
                            // OpeningInformation built is replaced by one made here from the
                            // family's depth and location point.
                            if (insertCategory == BuiltInCategory.OST_StructuralFraming
                                || insertCategory == BuiltInCategory.OST_GenericModel)
                            {
                                double depth = double.MinValue;
                                double height = double.MinValue;
                                SystemOpeningUtilities.GetWidthAndHeight(insert as FamilyInstance, ref depth, ref height);
                                XYZ location = insert.GetLocationPoint().Point;
                                XYZ normal = hostObjectDirection;
                                // On an arc wall a single direction does not follow the curve. The
                                // normal is therefore taken from the plane perpendicular to the
                                // arc at the insert point projected onto the arc. If no plane
                                // comes back, the host direction is kept.
                                if (hostOjectLocationLine is Arc)
                                {
                                    var p = (hostOjectLocationLine as Arc).GetPerpendicularPlaneOnArcInPoint(hostOjectLocationLine.GetPointProjectedPerpendicular(location), false);
                                    if (p != null)
                                    {
                                        normal = p.Normal;
                                    }
                                }
                                // The outline's diagonal has length depth, is centred on the
                                // location and runs along the normal. For example, location
                                // (5,0,0), normal (1,0,0) and depth 2 give corners (4,0,0) and
                                // (6,0,0).
                                oi.OpeningOutline = new Outline(location + normal.Negate() * depth / 2, location + normal * depth / 2);
                            }
                            output.Openings.Add(oi);
                        }
                    }
                    else if (sop != null)
                    {
                        output.SystemOpenings.Add(new SystemOpeningInformation(sop));
                    }
                }
            }

            // The null-conditional stops a null insert list from throwing here. Each tuple pairs
            // an opening outline with its edge loop.
            List<Tuple<Outline, CurveArray>> outlinesAndEdges = hostObject.GetWallOpeningsOutlinesAndEdges(inserts?.Select(x => x.Id).ToList());
            foreach (var item in outlinesAndEdges)
            {
                var list = item.Item2.ToList();
                // Horizontal is judged against the host direction found above.
                list = GetSequenceStartingWithNotHorizontalLine(list, hostObjectDirection);
                output.ProfileOpenings.Add(new ProfileOpeningInformation(item.Item1, list.GetCurveArray()));
            }

            return output;
        }
        /// <summary>
        /// Scans for the first curve that is not a horizontal line and comes after at least one
        /// horizontal line, then rotates the list to start there. Horizontal means a Line whose
        /// Direction is almost equal to horizontalVector or its negation. Because Direction is a
        /// unit vector, horizontalVector must be unit length for any line to match, and arcs or
        /// other curves never count as horizontal. Example: [V1, H1, V2, H2] picks index 2 and
        /// gives [V2, H2, V1, H1]. A loop with no horizontal line, or with none followed by a
        /// non-horizontal curve, comes back as an unchanged copy.
        /// </summary>
        public static List<Curve> GetSequenceStartingWithNotHorizontalLine(List<Curve> curves, XYZ horizontalVector)
        {
            List<Curve> output = new List<Curve>();
            bool iterationStarted = false;
            // int.MinValue marks that no start has been found.
            int indexOfFirstNotHorizontalLine = int.MinValue;
            for (int i = 0; i < curves.Count; i++)
            {
                Curve current = curves[i];
                Line line = current as Line;
                if (line != null && (line.Direction.IsAlmostEqualTo(horizontalVector) || line.Direction.IsAlmostEqualTo(horizontalVector.Negate())))
                {
                    iterationStarted = true;
                }
                else if (iterationStarted)
                {
                    indexOfFirstNotHorizontalLine = i;
                    break;
                }
            }

            if (indexOfFirstNotHorizontalLine != int.MinValue)
            {
                output = GetLineSequenceWithChangedStart(curves, indexOfFirstNotHorizontalLine);
            }
            else
            {
                output.AddRange(curves);
            }

            return output;
        }
        /// <summary>
        /// Rotates the list so the curve at newStartLineIndex comes first. Curves from that index
        /// on keep their order, and the earlier ones follow in their original order through the
        /// queue. Example: [a, b, c, d] with index 2 gives [c, d, a, b]. An index of 0 or less, or
        /// of Count or more, returns the same order.
        /// </summary>
        public static List<Curve> GetLineSequenceWithChangedStart(List<Curve> curves, int newStartLineIndex)
        {
            List<Curve> output = new List<Curve>();
            Queue<Curve> cache = new Queue<Curve>();
            for (int i = 0; i < curves.Count; i++)
            {
                if (i >= newStartLineIndex)
                {
                    output.Add(curves[i]);
                }
                else
                {
                    cache.Enqueue(curves[i]);
                }
            }

            while (cache.Count > 0)
            {
                output.Add(cache.Dequeue());
            }

            return output;
        }
		#endregion

		#region Constructors region

		/// <summary>
		/// All four lists start empty through the field initializers.
		/// </summary>
		public ElementOpeningsInfo()
        {
        }

		#endregion
        #region Public properties region

        /// <summary>
        /// A list of openings created by profile points of a wall.
        /// </summary>
        public List<ProfileOpeningInformation> ProfileOpenings { get => _profileOpenings; set => _profileOpenings = value; }

        /// <summary>
        /// A list of openings created by system opening elements hosted on the wall.
        /// </summary>
        public List<SystemOpeningInformation> SystemOpenings { get => _systemOpenings; set => _systemOpenings = value; }

        /// <summary>
        /// A list of openings created by doors and windows elements hosted on the wall.
        /// </summary>
        public List<OpeningInformation> Openings { get => _openings; set => _openings = value; }
        /// <summary>
        /// CollectOpenings never adds to this list.
        /// </summary>
        public List<HostedElementInformation> HostedElements { get => _hostedElements; set => _hostedElements = value; }

        #endregion


        #region Private fields region

        /// <summary>
        /// Each list starts empty, so a new instance has no null lists unless a setter assigns
        /// null.
        /// </summary>
        private List<ProfileOpeningInformation> _profileOpenings = new List<ProfileOpeningInformation>();
        private List<SystemOpeningInformation> _systemOpenings = new List<SystemOpeningInformation>();
        private List<OpeningInformation> _openings = new List<OpeningInformation>();
        private List<HostedElementInformation> _hostedElements = new List<HostedElementInformation>();

		#endregion
	}
}
