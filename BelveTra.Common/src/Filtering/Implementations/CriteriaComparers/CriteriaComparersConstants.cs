/*
 * Holds the identifier that marks the empty comparison, used by EmptyCriteriaComparer.
 */
namespace BelveTra.Common.Filtering.Implementations.CriteriaComparers
{
    public static class CriteriaComparersConstants
    {
        public static string EmptyCriteriaComparerGuid = "5C0E7D3A-92C1-4F0B-9E51-3C2B8A6F1D04";
    }
}
