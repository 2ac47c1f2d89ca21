/*
 * Gives each element grouping model a numeric group id and uses that id for both equality and
 * hashing, so models fall into groups by placement kind. An id already on the model is kept when
 * it is in the allowed set passed to the constructor. Otherwise it is recomputed from the table of
 * static predicates and written back onto the model, and this also happens every time for
 * work-plane-based point families. As a result, Equals and GetHashCode change the models they are
 * given.
 */
using System;
using System.Collections.Generic;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality
{
    public class ElementGroupingByMeasureConfig : IEqualityComparer<ElementGroupingModel>
    {
        /// <summary>
        /// Group ids mapped to predicates. GetGroupId returns the key of the first matching entry
        /// it enumerates, so an element that matches several predicates gets one id; for example, a
        /// work-plane-based point instance matches both 1 and 2.
        /// </summary>
        private static readonly IDictionary<int, Func<Element, bool>> _dictionary =
            new Dictionary<int, Func<Element, bool>>()
            {
                {4, IsColumn},
                {6, IsLineBasedElement},
                {1, IsPointFaceBasedDetail},
                {3, IsHosted},
                {2, IsPointBasedElement},
            };

        private readonly HashSet<int> _availableCategories;

        public ElementGroupingByMeasureConfig(IEnumerable<int> availableCategories)
        {
            if (availableCategories == null)
            {
                throw new ArgumentNullException(nameof(availableCategories));
            }

            // A HashSet argument is kept as given rather than copied, so if the caller later
            // changes that set, the set of kept ids changes too.
            _availableCategories = availableCategories is HashSet<int>
                ? (HashSet<int>) availableCategories
                : availableCategories.ToHashSetExt();
        }

        public bool Equals(ElementGroupingModel groupingModel1, ElementGroupingModel groupingModel2)
        {
            var category1 = GetAvailableCategory(groupingModel1);
            var category2 = GetAvailableCategory(groupingModel2);
            return category1 == category2;
        }

        public int GetHashCode(ElementGroupingModel element)
        {
            return GetAvailableCategory(element);
        }

        /// <summary>
        /// Example: with allowed ids {2, 3}, a model holding 3 keeps it, while a model holding 5
        /// whose element is a non-column with a curve location is rewritten to 6. The recomputed id
        /// is not checked against the allowed set.
        /// </summary>
        private int GetAvailableCategory(ElementGroupingModel groupingModel)
        {
            if (!_availableCategories.Contains(groupingModel.GroupId) ||
                IsPointFaceBasedDetail(groupingModel.Element.Instance))
            {
                groupingModel.GroupId = GetGroupId(groupingModel.Element.Instance);

            }

            return groupingModel.GroupId;
        }

        public static int GetGroupId(Element element)
        {
            foreach (var keyValuePair in _dictionary)
            {
                if (keyValuePair.Value(element))
                {
                    return keyValuePair.Key;
                }
            }

            // 0 marks an element that matches no predicate.
            return 0;
        }

        public static bool IsPointBasedElement(Element element)
        {
            return element.Location is LocationPoint;
        }

        public static bool IsPointFaceBasedDetail(Element element)
        {
            if (!(element is FamilyInstance familyInstance))
            {
                return false;
            }

            // True only for a family instance placed at a point whose family is work-plane-based.
            return element.Location is LocationPoint &&
                   familyInstance.Symbol.Family.FamilyPlacementType == FamilyPlacementType.WorkPlaneBased;
        }

        public static bool IsHosted(Element element)
        {
            if (!(element is FamilyInstance familyInstance))
            {
                return false;
            }

            // Any family instance with a host counts, whatever the host's category.
            if (familyInstance.Host != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same test as IsHosted: true for a family instance with any host.
        /// </summary>
        public static bool IsHostedOnCustomCategories(Element element)
        {
            if (!(element is FamilyInstance familyInstance))
            {
                return false;
            }

            if (familyInstance.Host != null)
            {
                return true;
            }

            return false;
        }

        public static bool IsFamilyCurveBased(Element el)
        {
            if (!(el is FamilyInstance fintanceEl))
            {
                return false;
            }

            // True when the instance's family is placed along a curve.
            return fintanceEl.Symbol.Family.FamilyPlacementType == FamilyPlacementType.CurveBased;
        }

        public static bool IsColumn(Element element)
        {
            // A null element gives false; otherwise the element's category id must be columns or
            // structural columns.
            if (element != null)
            {
                var elCategId = element.Category.Id.IntegerValue;
                return elCategId == (int) BuiltInCategory.OST_Columns ||
                       elCategId == (int) BuiltInCategory.OST_StructuralColumns;
            }

            return false;
        }

        public static bool IsLineBasedElement(Element element)
        {
            return element.Location is LocationCurve;
        }
    }
}
