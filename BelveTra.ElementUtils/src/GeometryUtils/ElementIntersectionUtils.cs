/*
 * Tests element intersections with Revit's ElementIntersectsElementFilter, either filtering a beam
 * list against one beam or checking a pair of elements in both directions.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.ElementUtils.GeometryUtils
{
    public class ElementIntersectionUtils
    {
        public static List<FamilyInstance> GetBeamsIntersectingBem(Document doc, FamilyInstance beam,
                                                                   List<FamilyInstance> allBeams
        )
        {
            var intersectingBeams = new List<FamilyInstance>();

            try
            {
                if (beam != null)
                {
                    var CurrentBeamIntersectFilter = new ElementIntersectsElementFilter(beam);

                    // Any exception, including one from a null allBeams, leaves the initial empty
                    // list, so a failure looks the same as no intersections.
                    intersectingBeams = allBeams.FindAll(x => CurrentBeamIntersectFilter.PassesFilter(x));
                }
            }
            catch { }

            return intersectingBeams;
        }

        /// <summary>
        /// Intersection beta test
        /// </summary>
        /// <param name="element1">The element.</param>
        /// <param name="element2">The other element.</param>
        /// <returns>
        /// True if the elements intersect, false otherwise.
        /// </returns>
        public static bool CheckIfElementIntersectsElementByElementIntersectionFilter(Element element1, Element element2)
        {
            bool elementsIntersect = false;

            try
            {
                // see which element is a valid input to the ElementIntersectsElementFilter
                ElementIntersectsElementFilter elementInt = null;
                // Building the filter from element1 may throw; that failure is swallowed so the
                // reverse direction below is still tried.
                try { elementInt = new ElementIntersectsElementFilter(element1); } catch { }
                if (elementInt == null || !elementInt.PassesFilter(element2))
                {
                    // Reached when element1 gave no filter or element2 did not pass it; if
                    // building or applying this second filter throws, the outer catch returns
                    // false.
                    elementInt = new ElementIntersectsElementFilter(element2);
                    if (elementInt.PassesFilter(element1))
                    {
                        elementsIntersect = true;
                    }
                }
                else
                {
                    elementsIntersect = true;
                }
            }
            catch { elementsIntersect = false; }

            return elementsIntersect;
        }
    }
}
