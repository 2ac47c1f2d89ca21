/*
 * Orders Revit elements by the text of one parameter, read through the ParamInfo given to the
 * constructor, which also supplies the Name and Guid exposed as properties.
 */
using BelveTra.BimCore.Models.Parameters;
using BelveTra.Common.Ordering.Interfaces;
using BelveTra.Utilities.Comparers;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.BimCore.Ordering {
    public class OrderByParamInfoProvider: IOrderBy<List<Element>> {
        public string Name { get; set; }
        public string Guid { get; set; }
        public ParamInfo Pi { get; set; }

        public OrderByParamInfoProvider(ParamInfo pi) {
            Pi = pi;
            Name = pi.NameSource;
            Guid = pi.Guid;
        }

        public List<Element> Order(List<Element> items) {
            // A null list returns null, not an empty list. A null parameter value is compared as
            // an empty string.
            return items?.OrderBy(x => Pi[x, false, true]?.ToString() ?? "", new AlphanumComparatorFast<string>(false)).ToList();
        }
    }
}
