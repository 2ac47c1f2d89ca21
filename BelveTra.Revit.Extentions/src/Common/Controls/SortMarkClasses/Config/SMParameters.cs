using System;
using System.Collections.Generic;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.HellperClasses;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config
{
    /// <summary>
    /// A list of sort-mark parameters; a parameter is the same as another when their IDs match.
    /// </summary>
    [Serializable]
    public class SMParameters : List<SMParameter>
    {
        public SMParameters()
        {
        }

        /// <summary>The parameters the list box entries stand for.</summary>
        public SMParameters(MyListBoxItems items)
        {
            foreach (var item in items)
                if (item.Key is SMParameter param)
                    Add(param);
        }

        public SMParameter GetItem(SMParameterId id) => Find(x => x.ID() == id);

        public MyListBoxItems ToMyListBoxItems()
        {
            var items = new MyListBoxItems();
            foreach (var param in this)
                items.Add(param.ToListBoxItem());
            return items;
        }

        public void AddIfNotContains(SMParameter param)
        {
            if (param != null && !Contains(param))
                Add(param);
        }

        public void AddRangeIfNotContains(IEnumerable<SMParameter> parameters)
        {
            if (parameters == null)
                return;
            foreach (var param in parameters)
                AddIfNotContains(param);
        }

        /// <summary>
        /// Replaces each parameter by the available one with the same ID and drops those that are not available.
        /// </summary>
        public void FixAndRemoveNonAvailable(SMParameters available)
        {
            for (int i = Count - 1; i >= 0; i--)
            {
                var found = available.Find(x => x == this[i]);
                if (found == null)
                    RemoveAt(i);
                else
                    this[i] = found;
            }
        }

        public void RemoveNotExisting()
        {
            RemoveAll(x => !x.Exists);
        }
    }
}
