/*
 * Extension predicates that sort Revit FamilyInstanceReferenceType values into three groups for
 * the measure strategies: WeakReference alone, the six side planes plus the center planes, and the
 * three center planes.
 */
using Autodesk.Revit.DB;
using System;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    public static class FamilyInstanceReferenceTypeExtensions
    {
        /// <summary>
        /// True only for WeakReference; every other value, including the named planes, gives false.
        /// </summary>
        public static bool IsModelLineInFamilyAndNotReferencePlane(this FamilyInstanceReferenceType referenceType)
        {
            return referenceType == FamilyInstanceReferenceType.WeakReference;
        }

        public static bool IsNamedReferencePlane(this FamilyInstanceReferenceType referenceType)
        {
            // Left, Right, Back, Bottom, Front and Top match directly, and the center planes come
            // through IsCenterReferencePlane, so changing that set changes this result too.
            if (referenceType == FamilyInstanceReferenceType.Left
                || referenceType == FamilyInstanceReferenceType.Right
                || referenceType == FamilyInstanceReferenceType.Back
                || referenceType == FamilyInstanceReferenceType.Bottom
                || referenceType == FamilyInstanceReferenceType.Front
                || referenceType == FamilyInstanceReferenceType.Top
                || referenceType.IsCenterReferencePlane()) return true;
            return false;
        }

        public static bool IsCenterReferencePlane(this FamilyInstanceReferenceType referenceType)
        {
            if (referenceType == FamilyInstanceReferenceType.CenterFrontBack
                || referenceType == FamilyInstanceReferenceType.CenterElevation
                || referenceType == FamilyInstanceReferenceType.CenterLeftRight)
                return true;
            return false;
        }
    }
}
