/*
 * Accumulates solids from an element and, when asked, from its nested family subcomponents into a
 * list the caller owns and passes by ref. GetSolidsAndTransforms keeps each solid with its
 * transform and accepts a predicate that prunes branches of the subcomponent tree. GetSolids
 * collects bare solids from every level with no pruning. Both hand per-element extraction to
 * SolidUtilities and recurse depth first, adding a parent's solids before its children's.
 */
using System;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using BelveTra.Geometry;
using BelveTra.Revit.UnitUtilities;
using UnitUtils = BelveTra.Revit.UnitUtilities.MyUnit;

namespace BelveTra.ElementUtils.GeometryUtils
{
    public static class SolidExtensionUtils
    {
        /// <summary>
        /// Appends to solids, creating the list if null, so repeated calls accumulate.
        /// </summary>
        public static void GetSolidsAndTransforms(Element element,
            ref List<Tuple<Transform, Solid>> solids,
            bool recursive,
            Options opt = null,
            Predicate<Element> recursivePredicate = null)
        {
            if (solids == null)
            {
                solids = new List<Tuple<Transform, Solid>>();
            }

            // The options, null or not, are passed to SolidUtilities unchanged at every level of
            // the recursion.
            var currentSolids = SolidUtilities.GetSolidsAndTransforms(element, opt);
            foreach (var solid in currentSolids)
            {
                solids.Add(solid);
            }

            if (recursive)
            {
                if (element is FamilyInstance nestedFi)
                {
                    var subcomponents = SubComponentsUtils.GetSubComponents(nestedFi);
                    if (subcomponents != null)
                    {
                        foreach (var subcomponent in subcomponents)
                        {
                            // A subcomponent rejected by the predicate is skipped along with
                            // everything nested in it.
                            if (recursivePredicate != null)
                            {
                                if (recursivePredicate(subcomponent))
                                {
                                    // The list is non-null by this point, so each nested call
                                    // appends to the same list the outermost caller receives.
                                    GetSolidsAndTransforms(subcomponent, ref solids, recursive, opt, recursivePredicate);
                                }
                            }
                            else
                            {
                                GetSolidsAndTransforms(subcomponent, ref solids, recursive, opt, recursivePredicate);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike GetSolidsAndTransforms there is no predicate, so every subcomponent is descended
        /// into when recursive is true.
        /// </summary>
        public static void GetSolids(this Element element, ref List<Solid> solids, bool recursive)
        {
            if (solids == null)
            {
                solids = new List<Solid>();
            }

            var currentSolids = SolidUtilities.GetSolids(element, false);
            foreach (var solid in currentSolids)
            {
                solids.Add(solid);
            }

            if (recursive)
            {
                // Non-family-instances pass null to the subcomponent helper.
                var nestedFi = (element as FamilyInstance);
                var subcomponents = SubComponentsUtils.GetSubComponents(nestedFi);
                // A null or empty subcomponent list ends the recursion at this element.
                if (subcomponents != null && subcomponents.Count > 0)
                {
                    foreach (var subcomponent in subcomponents)
                    {
                        // The same list is passed by ref, so solids from all depths gather in one
                        // list in parent-then-child order.
                        GetSolids(subcomponent, ref solids, recursive);
                    }
                }
            }
        }
    }
}
