/*
 * Decides whether license packages match by comparing their definitions and components field by
 * field. The list overload returns true as soon as any package in the list equals the given one.
 * Two packages are equal when both definitions are present and match on Id, Owner and Solution.
 * When both component lists exist, they must also have the same count, and every component of the
 * first must have a component in the second with the same definition Id whose definition also
 * matches on Name. All five overloads catch exceptions and answer false, so a fault during
 * comparison reads as a mismatch.
 */
using Ac.Products;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.NetworkLicense.Classes
{
    public class PackageComparer
    {
        public static bool IsEqual(List<Package> pakages, Package pck2)
        {
            try
            {
                // A null or empty list, or a null package to look for, gives false.
                if (pakages != null && pakages.Count > 0 && pck2 != null)
                {
                    foreach (Package pck1 in pakages)
                    {
                        if (IsEqual(pck1, pck2))
                        { return true; }
                    }
                }
            }
            catch { }
            return false;
        }

        public static bool IsEqual(Package pck1, Package pck2)
        {
            bool b = false;
            try
            {
                if (pck1 != null && pck2 != null)
                {
                    if (pck1.Definition != null && pck2.Definition != null)
                    {
                        // The fully qualified call resolves to the PackageDefinition overload,
                        // which compares Id, Owner and Solution.
                        if (!BelveTra.Revit.NetworkLicense.Classes.PackageComparer.IsEqual(pck1.Definition, pck2.Definition))
                        { return false; }
                    }
                    else
                        return false;

                    // If either component list is null, components are not compared and the
                    // packages can still count as equal.
                    if (pck1.Components != null && pck2.Components != null)
                    {
                        // Components are paired by definition Id through Find, not by position, so
                        // the same components in a different order still match.
                        if (pck1.Components.Count != pck2.Components.Count)
                        { return false; }

                        foreach (Component comp in pck1.Components)
                        {
                            Component newComp = null;
                            try
                            {
                                // A component with a null Definition makes the lambda throw. The
                                // catch then leaves newComp null, so the packages count as
                                // different.
                                newComp = pck2.Components.Find(x => x.Definition.Id == comp.Definition.Id);
                            }
                            catch { }
                            if (newComp == null)
                            {
                                return false;
                            }
                            else
                            {
                                if (!IsEqual(comp, newComp))
                                {
                                    return false;
                                }
                            }
                        }
                    }

                    b = true;
                }
            }
            catch (Exception ec)
            {

            }
            return b;
        }

        /// <summary>
        /// Two components are equal only when both have a definition and those definitions match on
        /// Id and Name.
        /// </summary>
        private static bool IsEqual(Component comp1, Component comp2)
        {
            bool b = false;
            try
            {
                if (comp1 != null && comp2 != null)
                {
                    if (comp1.Definition != null && comp2.Definition != null)
                    {
                        if (IsEqual(comp1.Definition, comp2.Definition))
                        {
                            b = true;
                        }
                    }
                }
            }
            catch (Exception ec) { }
            return b;
        }
        private static bool IsEqual(ComponentDefinition cd1, ComponentDefinition cd2)
        {
            bool b = false;
            try
            {
                if (cd1 != null && cd2 != null)
                {
                    // If either definition is null, neither check runs and the method returns
                    // false through b.
                    if (cd1.Id != cd2.Id)
                    { return false; }
                    if (cd1.Name != cd2.Name)
                    { return false; }
                    return true;
                }
            }
            catch (Exception ec) { }
            return b;
        }
        public static bool IsEqual(PackageDefinition pd1, PackageDefinition pd2)
        {
            bool b = false;
            try
            {
                // If either definition is null, the method returns false through b.
                if (pd1 != null && pd2 != null)
                {
                    if (pd1.Id != pd2.Id)
                    { return false; }
                    if (pd1.Owner != pd2.Owner)
                    { return false; }
                    if (pd1.Solution != pd2.Solution)
                    { return false; }
                    return true;
                }
            }
            catch (Exception ec) { }

            return b;
        }


    }
}
