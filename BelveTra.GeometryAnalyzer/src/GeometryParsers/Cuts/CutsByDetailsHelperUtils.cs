/*
 * Static helpers that read CNC data from Revit detail elements and relate each detail to a host
 * element. They give a detail's command name, whether it is hosted, nested or cutting, and its
 * location and orientation. Location and orientation come from a nested "CNC Connector"
 * subcomponent when the detail has one. Most methods wrap their work in an empty catch and fall
 * back to an empty string, false, -1, null or Round. Callers therefore get no exception but must
 * handle these fallback values.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.Models;
using Autodesk.Revit.DB;
using System;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.Cuts
{
    public class CutsByDetailsHelperUtils
    {
        #region detail info

        /// <summary>
        /// Returns the "CNC Command" value, read from the instance or its type. When
        /// checkForCncType is set, the lowercased "CNC Type" value must equal cncType exactly, or
        /// an empty string is returned. Any exception also gives an empty string.
        /// </summary>
        public static string GetDetailCommandName(Element detail, bool checkForCncType = false, string cncType = "bririnex")
        {
            var result = string.Empty;

            try
            {
                if (checkForCncType)
                {
                    var cncParameter = ParameterUtilsAc.GetParameter_InstanceOrType(detail, "CNC Type");
                    var cutCncType = ParameterUtilsAc.GetParameterValueAsStringNotNullable(cncParameter, string.Empty);

                    if (cutCncType?.ToLower() != cncType)
                        return result;
                }

                var parameter = ParameterUtilsAc.GetParameter_InstanceOrType(detail, "CNC Command");
                result = ParameterUtilsAc.GetParameterValueAsStringNotNullable(parameter, string.Empty);
            }
            catch { }

            return result;
        }

        /// <summary>
        /// True when the detail's host is the host, or the detail is a subcomponent of the host, or
        /// the detail's direct super component is hosted by the host. A host that is not a
        /// FamilyInstance is passed to IsSubcomponent as null. This method has no catch, so
        /// exceptions reach the caller.
        /// </summary>
        public static bool IsHostedOrNested(Element host, Element detail)
        {
            var isHostedOrNested = HostId(detail) == host.Id.IntegerValue 
                || SubComponentsUtils.IsSubcomponent(host as FamilyInstance, detail);

            if (!isHostedOrNested && detail is FamilyInstance familyInstance)
            {
                if (familyInstance.SuperComponent != null)
                {
                    isHostedOrNested = HostId(familyInstance.SuperComponent) == host.Id.IntegerValue;
                }
            }

            return isHostedOrNested;
        }

        /// <summary>
        /// Only the super component's host is compared. A detail hosted directly on the host, with
        /// no super component, gives false.
        /// </summary>
        public static bool IsNestedInsideHosted(Element host, Element detail)
        {
            bool isNestedInsideHosted = false;

            try
            {
                if (detail is FamilyInstance familyInstance && familyInstance.SuperComponent != null)
                {
                    isNestedInsideHosted = HostId(familyInstance.SuperComponent) == host.Id.IntegerValue;
                }
            }
            catch { }

            return isNestedInsideHosted;
        }

        /// <summary>
        /// True only for an instance of a family named "cnc command", in any letter case, whose
        /// connector-based location passes host.BP.IsPointInside. The call uses the same true and
        /// 0.017 arguments as IsWithoutHostAndInsideBounding.
        /// </summary>
        public static bool IsCncCommandConnectorAndInsideBoundings(IParsedElement host, Element detail)
        {
            try
            {
                var fi = detail as FamilyInstance;

                if (fi != null
                    && fi.Symbol.Family.Name.ToLower() == "cnc command"
                    && host.BP.IsPointInside(GetLocationPointByConnector(fi), true, 0.017))
                    return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// A detail counts as unhosted when HostId returns -1. That also covers elements that are
        /// not a FamilyInstance.
        /// </summary>
        public static bool IsWithoutHostAndInsideBounding(IParsedElement host, Element detail)
        {
            try
            {
                return HostId(detail) == -1 && host.BP.IsPointInside(GetLocationPointByConnector(detail as FamilyInstance), true, 0.017);
            }
            catch  { }

            return false;
        }

        /// <summary>
        /// Returns -1 for elements that are not instances, for instances without a host and on any
        /// error. Callers compare the result with Id.IntegerValue.
        /// </summary>
        public static int HostId(Element detail)
        {
            try
            {
                if(detail is FamilyInstance && (detail as FamilyInstance).Host != null)
                {
                    return (detail as FamilyInstance).Host.Id.IntegerValue;
                }
            }
            catch { }

            return -1;
        }

        #endregion detail info

        #region cutting check

        /// <summary>
        /// Matches by UniqueId against both the solid-cutting and the instance-void-cutting
        /// elements of the host. Any exception gives false.
        /// </summary>
        public static bool IsCutting(Element host, Element detail)
        {
            try
            {
                var isSolidCuttingElement = host.GetSolidCuttingElements().Any(x => detail.UniqueId == x.UniqueId);
                var isInstanceVoidCuttingElement = host.GetInstanceVoidCuttingElements().Any(x => detail.UniqueId == x.UniqueId);
                return isSolidCuttingElement || isInstanceVoidCuttingElement;
            }
            catch { }
            return false;
        }

        #endregion cutting check

        #region Utils

        /// <summary>
        /// Takes the first subcomponent that is a FamilyInstance in the structural connections
        /// category, named "Connector", of family "CNC Connector". The Category null check comes
        /// first so that Category.Id cannot throw. Returns null when there is no match or on error.
        /// </summary>
        public static FamilyInstance GetDetailsLocationConnector(FamilyInstance element)
        {
            try
            {
                var subComponents = SubComponentsUtils.GetSubComponents(element);
                var connector = subComponents?.Find(x =>
                x.Category != null && x is FamilyInstance
                && x.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructConnections
                && x.Name == "Connector" && (x as FamilyInstance).Symbol.Family.Name == "CNC Connector") as FamilyInstance;

                return connector;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Starts from the element's own location point and replaces it with the connector's point
        /// when a connector exists.
        /// </summary>
        public static XYZ GetLocationPointByConnector(FamilyInstance element)
        {
            try
            {
                var location = LocationUtils.GetLocationPointPoint(element);
                var locationConnector = GetDetailsLocationConnector(element);

                if (locationConnector != null)
                {
                    location = LocationUtils.GetLocationPointPoint(locationConnector);
                }

                return location;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Uses the connector's FacingOrientation when a connector exists, otherwise the detail's
        /// own.
        /// </summary>
        public static XYZ GetDetailLenghtDirection(FamilyInstance detail)
        {
            try
            {
                var direction = detail.FacingOrientation;
                var connector = GetDetailsLocationConnector(detail);

                if (connector != null)
                {
                    direction = connector.FacingOrientation;
                }

                return direction;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Works the same way as the length direction, but with HandOrientation.
        /// </summary>
        public static XYZ GetDetailWidthDirection(FamilyInstance detail)
        {
            try
            {
                var hOrientation = detail.HandOrientation;
                var connector = GetDetailsLocationConnector(detail);

                if (connector != null)
                {
                    hOrientation = connector.HandOrientation;
                }

                return hOrientation;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Without a connector, the normal is the negated cross product of the length and width
        /// directions. With a connector, the BasisZ of the connector's transform replaces that
        /// result.
        /// </summary>
        public static XYZ GetDetailNormal(FamilyInstance detail)
        {
            try
            {
                var facingOrientation = GetDetailLenghtDirection(detail);
                var handOrientation = GetDetailWidthDirection(detail);
                var normal = VectorUtils.GetCrossProduct(facingOrientation, handOrientation).Negate();
                var connector = GetDetailsLocationConnector(detail);

                if (connector != null)
                {
                    var t = connector.GetTransform();
                    normal = t.BasisZ;
                }

                return normal;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Compares the "CNC Shape" text in lowercase. "corner radius" and "square" map to their
        /// shapes. "rounded", any other text, the "Round" fallback value and any error all give
        /// Round.
        /// </summary>
        public static TenonShape GetShapeFromCNCShapeParameter(FamilyInstance tenonElement)
        {
            TenonShape tenonShape = TenonShape.Round;
            try
            {
                var cncShape = tenonElement.GetParameter_InstanceOrType("CNC Shape").GetParameterValueAsStringNotNullable("Round");
                switch (cncShape.ToLower())
                {
                    case "corner radius":
                        tenonShape = TenonShape.CornerRadius;
                        break;

                    case "square":
                        tenonShape = TenonShape.Square;
                        break;

                    case "rounded":
                    default:
                        tenonShape = TenonShape.Round;
                        break;
                }
            }
            catch { }

            return tenonShape;
        }

        #endregion Utils
    }
}
