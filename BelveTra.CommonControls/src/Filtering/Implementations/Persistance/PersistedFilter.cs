namespace BelveTra.CommonControls.Filtering.Implementations.Persistance
{
    using System.Xml.Serialization;

    public class PersistedFilter
    {

        /// <summary>
        /// Guid of filter by.
        /// </summary>
        public string FilterByGuid { get; set; }

        /// <summary>
        /// Guid of criteria comparer.
        /// </summary>
        public string FilterCriteriaGuid { get; set; }

        /// <summary>
        /// Вспомогательное поле - применяется для сохранения значения, когда фильтр на основе параметров принимает значения отличные от target unit  или yesno, то есть как критерий сравнения принимается не просто строки, а элементы и величины связанные с таким представлением формата Autodesk.Revit.DB.Parameter.AsValueString or  Autodesk.Revit.DB.Parameter.AsElementId 
        /// </summary>
        public string CriteriaApi
        {
            get => _criteriaApi;
            set => _criteriaApi = value;
        }
        private string _criteriaApi = null;

        public string Criteria { get; set; }
        
        public PersistedFilter() { }

        /// <summary>
        /// Identifies a rule as filter-by, comparer and value joined with "-". For example "a-b-5"
        /// has the filter-by guid a, the comparer guid b and the criteria value 5.
        /// </summary>
        public virtual string GetUid()
        {
            if(CriteriaApi != null)
            {
                return FilterByGuid + "-" + FilterCriteriaGuid + "-" + CriteriaApi;
            }
            else
            {
                return FilterByGuid + "-" + FilterCriteriaGuid + "-" + Criteria;
            }
        }
    }
}
