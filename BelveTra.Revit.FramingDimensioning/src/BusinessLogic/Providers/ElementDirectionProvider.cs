/*
 * Works out a direction vector for an element, or for an element in a linked model, according to
 * its kind. Linked results are mapped into current model coordinates, and windows, doors,
 * unhandled kinds and any exception all give null.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Geometry;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers
{
	public class ElementDirectionProvider : IValueProvider<ElementOrLinkedElement, XYZ>
	{
        public XYZ _viewDirection;
		public ElementDirectionProvider(XYZ viewDirection)
		{
            _viewDirection = viewDirection;
		}

		public XYZ Provide(ElementOrLinkedElement item)
		{
			return GetDirection(item);
		}

		private XYZ GetDirection(ElementOrLinkedElement element)
		{
			// The vector is computed in the element's own model first; for a linked element it is
			// then transformed so callers get it in the current model's coordinates.
			var direction = GetDirection(element.Instance);
			if (element.LinkedInstance != null)
			{
				direction = element.LinkedInstance.TransformVecToCurrentModel(direction);
			}

			return direction;
		}

		private XYZ GetDirection(Element element)
		{
			try
			{
				// Windows and doors are rejected before any other test, so they get null even when
				// they have a location curve.
				if (element.IsElementOfCategory(BuiltInCategory.OST_Windows) ||
					element.IsElementOfCategory(BuiltInCategory.OST_Doors))
				{
					return null;
				}
                // A location curve is tested before the family instance checks, so a curve-driven
                // instance takes its curve direction and never reaches the hosting tests.
                if (element.Location is LocationCurve)
                {
                    return GetLocationLineDirection(element);
                }
                if (element is FamilyInstance)
                {
                    FamilyInstance instance = element as FamilyInstance;
                    if (ElementGroupingByMeasureConfig.IsHosted(instance))
                    {
                        // Wall-hosted instances use their facing orientation; other hosted
                        // instances use the axis derived from their original hand and facing
                        // orientations.
                        if (instance.Symbol.GetFamilyHostingBehavior() == FamilyHostingBehavior.Wall)
                        {
                            return instance.FacingOrientation;
                        }
                        else
                        {
                            return GetFamilyInstanceDirection(instance);
                        }
                    }
                    else if (ElementGroupingByMeasureConfig.IsPointFaceBasedDetail(instance))
                    {
                        return GetFamilyInstanceDirection(instance);
                    }
                }
				if (element is Part)
				{
					return GetPartDirection(element as Part);
				}
				if (element is Floor)
				{
					return GetFloorDirection(element as Floor);
				}
				if (element.IsElementOfCategory(BuiltInCategory.OST_Rebar))
				{
					return RebarUtils.GetRebarDirectionFromLongestLine(element);
				}
			}
			catch
			{
			}

			return null;
		}

        private XYZ GetLocationLineDirection(Element element)
        {
            Curve curve = (element.Location as LocationCurve).Curve;
            // Chord from start to end, normalized: a curve from (0,0,0) to (10,0,0) gives (1,0,0),
            // so the sense follows the curve's start and end.
            return (curve.GetEndPoint(1) - curve.GetEndPoint(0)).Normalize();
        }

        private XYZ GetFamilyInstanceDirection(FamilyInstance instance)
        {
            // Hand crossed with facing, then negated: hand (1,0,0) and facing (0,1,0) cross to
            // (0,0,1), giving (0,0,-1).
            XYZ direction = instance.GetOriginalHandOrientation().CrossProduct(instance.GetOriginalFacingOrientation());
            return -direction;
        }

        private XYZ GetPartDirection(Part part)
		{
			var host = PartUtilities.GetPartsHost(part);
			// Recurses into the host element, so a part reports its host's direction; a part
			// without a host gives null.
			return host == null ? null : GetDirection(host);
		}

        private XYZ GetFloorDirection(Floor floor)
        {
            // Rotates the X axis about Z by the span angle: an angle of pi/2 gives (0,1,0).
            var transform = Transform.CreateRotationAtPoint(XYZ.BasisZ, floor.SpanDirectionAngle, XYZ.Zero);
            return transform.OfVector(XYZ.BasisX).Normalize();
        }
	}
}
