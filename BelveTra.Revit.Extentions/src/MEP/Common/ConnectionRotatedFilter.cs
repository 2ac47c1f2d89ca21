/*
 * Acts as a Revit selection filter that accepts whole elements whose connection can be rotated.
 * MEP curves other than fabrication hanger straps are accepted, and so are shaft openings that
 * have a recalculated location curve. The constructor flag decides the remaining case: either any
 * element with an angle-typed ConnectionRotated parameter is accepted, or only fabrication hangers
 * are, which must also pass IsSmartHanger while that check is on. Any exception rejects the
 * element.
 */
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.GeometryUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Selection;
using System;

namespace BelveTra.Revit.Extentions.MEP.Common
{
    public class ConnectionRotatedFilter : ISelectionFilter
    {
        #region Private fields

        protected BuiltInCategory[] _allowedCategories;
        protected bool _checkIfElementIsInstance = false;
        /// <summary>
        /// When true, the fallback branch accepts elements by the rotation parameter; when false,
        /// it accepts fabrication hangers instead.
        /// </summary>
        private bool _checkConnectionRotatedParameter = true;
        private bool _checkIfIsSmatHanger = true;

        #endregion

        #region Protected methods

        public ConnectionRotatedFilter(bool checkConnectionRotatedParameter = true)
        {
            _checkConnectionRotatedParameter = checkConnectionRotatedParameter;
        }
        /// <summary>
        /// Only the first matching branch decides. A branch that does not return true falls through
        /// to false, so a hanger strap is rejected without the parameter test.
        /// </summary>
        public virtual bool AllowElement(Element element)
        {
            try
            {
                // Revit pipe or duct
                if (element is MEPCurve)
                {
                    // Hanger straps are MEPCurves too, so they are excluded here.
                    if (element.Category.Id.IntegerValue != (int)BuiltInCategory.OST_FabricationHangerStraps)
                    {
                        return true;
                    }
                }
                // Shaft opening
                else if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ShaftOpening)
                {
                    if (element.GetLocationCurveCurveRecalculated() is not null)
                    {
                        return true;
                    }
                }
                else
                {
                    // Any other element where "ConnectionRotated" parameter is available
                    if (_checkConnectionRotatedParameter)
                    {
                        bool isInstance = false;
                        // The parameter may be found on the instance or on its type.
                        Parameter p = ParameterUtilsAc.GetParameter_InstanceOrType(element, HangersManager.ConnectionRotated_ParameterName, ref isInstance);
                        if (p is not null)
                        {
                            // Both the storage type and the angle spec must match; a text
                            // parameter with the same name is rejected.
                            if (p.StorageType == StorageType.Double && p.Definition.GetDataType() == SpecTypeId.Angle)
                            {
                                return true;
                            }
                        }
                    }
                    // Structural connections
                    else 
                    {
                        if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_FabricationHangers)
                        {
                            if (_checkIfIsSmatHanger)
                                return IsSmartHanger(element);
                            else
                                return true;
                        }
                        
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Treats a hanger as smart if it has either the distance-to-wall or the distance-to-deck
        /// parameter. A null element or a lookup that throws gives false.
        /// </summary>
        private bool IsSmartHanger(Element element)
        {
            try
            {
                if (element is not null)
                {
                    if (ParameterUtilsAc.GetParameter(element, HangersManager.DistanceToWall_ParameterName) is not null)
                        return true;
                    if (ParameterUtilsAc.GetParameter(element, HangersManager.DistanceToDeck_ParameterName) is not null)
                        return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Refusing references blocks picks of faces or edges.
        /// </summary>
        public bool AllowReference(Reference refer, XYZ point)
        {
            return false;
        }
        #endregion
    }
}
