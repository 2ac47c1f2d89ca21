/*
 * Adds a boolean operator, And unless set, to a persisted filter and appends it to the base uid,
 * so the uid ends in "-And" by default.
 */
namespace BelveTra.CommonControls.Filtering.Implementations.Persistance
{
    using Common.Filtering.Model;

    public class PersistedFilterWithBooleanOperation : PersistedFilter
    {
        public FilterBooleanOperation BooleanOperation { get; set; } = FilterBooleanOperation.And;

        public override string GetUid()
        {
            return base.GetUid() + string.Format("-{0}", BooleanOperation);
        }
    }
}
