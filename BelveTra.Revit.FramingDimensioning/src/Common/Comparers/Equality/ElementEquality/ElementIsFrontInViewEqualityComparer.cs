/*
 * Two comparers, one for ElementOrLinkedElement and one for Element, that split items into two
 * groups by a front-in-view predicate. The predicate is a public field assigned from outside, as
 * ElementIsFrontInViewSmartDimensionsFeature.InitIfNeeded does, and GetName gives the label both
 * share.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.Common.Comparers.Equality.ElementEquality
{
    internal class ElementIsFrontInViewEqualityComparer : IEqualityComparer<ElementOrLinkedElement>
    {
        public Func<ElementOrLinkedElement, bool> IsElementFrontInView;

        public bool Equals(ElementOrLinkedElement x, ElementOrLinkedElement y)
        {
            // An unset predicate counts as false for both items, so Equals then returns true.
            bool isXFront = IsElementFrontInView?.Invoke(x) ?? false;
            bool isYFront = IsElementFrontInView?.Invoke(y) ?? false;
            return isXFront == isYFront;
        }

        public int GetHashCode(ElementOrLinkedElement el)
        {
            // Hashing by the boolean gives just two hash values, one per group; without a
            // predicate the item's own hash code is used.
            if (IsElementFrontInView != null)
            {
                return IsElementFrontInView(el).GetHashCode();
            }
            return el.GetHashCode();
        }

        public static string GetName()
        {
            return "Is Front in View";
        }
    }

    internal class ElementIsFrontInViewEqualityComparerElement : IEqualityComparer<Element>
    {
        public Func<Element, bool> IsElementFrontInView;

        public bool Equals(Element x, Element y)
        {
            bool isXFront = IsElementFrontInView?.Invoke(x) ?? false;
            bool isYFront = IsElementFrontInView?.Invoke(y) ?? false;
            return isXFront == isYFront;
        }

        public int GetHashCode(Element el)
        {
            if (IsElementFrontInView != null)
            {
                return IsElementFrontInView(el).GetHashCode();
            }
            return el.GetHashCode();
        }

        public static string GetName()
        {
            return "Is Front in View";
        }
    }
}
