/*
 * Computes Revit element volumes by reading a built-in volume parameter and, for family instances,
 * adding the volumes of their nested subcomponents recursively. GetVolume reads one element's own
 * value and CalculateStudVolumeSubComponents walks a subcomponent tree. GetElementVolume,
 * CalculateElementsVolume and CalculateStudVolume combine the two for one element, a list or a
 * stud. The IsNonZero extensions compare that combined total against zero through DoubleUtilities.
 */
using System.Collections.Generic;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils
{
    public static class VolumeUtils
    {
        public static bool IsNonZeroVolume(this Element e)
        {
            double volume = VolumeUtils.GetElementVolume(e);

            return !DoubleUtilities.IsDoublesEqual(0, volume);
        }

        /// <summary>
        /// Same test as IsNonZeroVolume, except the caller's threshold is what gets passed to
        /// IsDoublesEqual for the comparison with zero.
        /// </summary>
        public static bool IsNonZeroVolumeByThreshold(this Element e, double threshold)
        {
            double volume = VolumeUtils.GetElementVolume(e);

            return !DoubleUtilities.IsDoublesEqual(0, volume, threshold);
        }

        public static double GetElementVolume(Element el)
        {
            double volume = 0;

            // Any exception, including a failed cast inside the subcomponent walk, ends the sum,
            // and the volume added up to that point is returned instead of being rethrown.
            try
            {
                double elementVolume = VolumeUtils.GetVolume(el);
                volume += elementVolume;
                if (el is FamilyInstance)
                {
                    FamilyInstance fi = el as FamilyInstance;
                    ElementSet subComponents = SubComponentsUtils.GetSubComponentsAsElementSet(fi);
                    if (subComponents != null)
                    {
                        volume += CalculateStudVolumeSubComponents(subComponents);
                    }
                }
            }
            catch
            { }

            return volume;
        }

        public static double GetVolume(this Element el)
        {
            // Every element first reads HOST_VOLUME_COMPUTED; a Part replaces that value with
            // GEOM_ORG_VOLUME, so for a Part the host value is never used.
            double parameterValue = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(el, BuiltInParameter.HOST_VOLUME_COMPUTED);
            if (el is Part)
            {
                parameterValue = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(el, BuiltInParameter.GEOM_ORG_VOLUME);
            }

            return parameterValue;
        }

        public static double CalculateElementsVolume<T>(List<T> elements) where T : Element
        {
            double volume = 0;
            // One try wraps the whole loop, so an exception on one element skips it and all later
            // ones, and a null list gives 0.
            try
            {
                foreach (T element in elements)
                {
                    double elementVolume = VolumeUtils.GetVolume(element);
                    volume += elementVolume;
                    if (element is FamilyInstance)
                    {
                        FamilyInstance fi = element as FamilyInstance;
                        ElementSet subComponents = SubComponentsUtils.GetSubComponentsAsElementSet(fi);
                        if (subComponents != null)
                        {
                            volume += CalculateStudVolumeSubComponents(subComponents);
                        }
                    }
                }
            }
            catch
            { }

            return volume;
        }

        public static double CalculateStudVolume(FamilyInstance stud)
        {
            double volume = 0;
            // There is no try here: a null stud returns 0, but exceptions from the parameter or
            // subcomponent reads reach the caller.
            if (stud != null)
            {
                volume = VolumeUtils.GetVolume(stud);
                ElementSet subComponents = SubComponentsUtils.GetSubComponentsAsElementSet(stud);
                if (subComponents != null)
                {
                    volume += CalculateStudVolumeSubComponents(subComponents);
                }
            }

            return volume;
        }

        public static double CalculateStudVolumeSubComponents(ElementSet subComponents)
        {
            double volume = 0;
            if (subComponents != null)
            {
                // Each subcomponent is cast to FamilyInstance and recursed into, so every nested
                // level is summed; example: subcomponents of 0.1 and 0.2, the second holding one
                // of 0.05, give 0.35.
                foreach (FamilyInstance subcomponent in subComponents)
                {
                    double elemVolume = VolumeUtils.GetVolume(subcomponent);
                    volume += elemVolume;
                    ElementSet innerSubComponents = SubComponentsUtils.GetSubComponentsAsElementSet(subcomponent);
                    if (innerSubComponents != null)
                    {
                        volume += CalculateStudVolumeSubComponents(innerSubComponents);
                    }
                }
            }

            return volume;
        }
    }
}
