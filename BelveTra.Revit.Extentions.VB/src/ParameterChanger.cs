using System.Collections.Generic;
using System.Data;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.Extentions.VB
{
    /// <summary>
    /// Copies values from the element an instance was placed for onto the placed instance: the
    /// parameters named by the related elements' table columns, or a whole parameter group.
    /// </summary>
    public class ParameterChanger
    {
        private const string ElementObject_ColumnName = "ElementObject";

        private readonly DataTable _relatedElements;
        private readonly bool _copyTypeParametersAlso;

        public ParameterChanger(DataTable relatedElements, bool copyTypeParametersAlso = true)
        {
            _relatedElements = relatedElements;
            _copyTypeParametersAlso = copyTypeParametersAlso;
        }

        /// <summary>
        /// The parameter columns of the related elements' table: every column but the one holding
        /// the element itself.
        /// </summary>
        public List<string> GetParametersNames()
        {
            if (_relatedElements == null)
                return new List<string>();
            return _relatedElements.Columns.Cast<DataColumn>().Select(c => c.ColumnName)
                .Where(n => n != ElementObject_ColumnName).ToList();
        }

        /// <summary>
        /// Copies each named parameter that the related element has (instance, or type when
        /// allowed) to the writable parameter of the same name on the inserted element.
        /// </summary>
        public void Change(Element relatedElement, Element insertedElement, bool regenerate = true)
        {
            if (relatedElement == null || insertedElement == null)
                return;
            foreach (var name in GetParametersNames())
            {
                bool isType = false;
                var from = relatedElement.GetParameter_InstanceOrType(name, ref isType);
                var to = insertedElement.LookupParameter(name);
                if (from == null || to == null || to.IsReadOnly || (isType && !_copyTypeParametersAlso))
                    continue;
                if (from.StorageType == to.StorageType)
                {
                    switch (from.StorageType)
                    {
                        case StorageType.Double: to.Set(from.AsDouble()); break;
                        case StorageType.Integer: to.Set(from.AsInteger()); break;
                        case StorageType.ElementId: to.Set(from.AsElementId()); break;
                        default: to.Set(from.AsString()); break;
                    }
                }
                else if (to.StorageType == StorageType.String)
                    to.Set(from.AsValueString() ?? from.AsString());
            }
            if (regenerate)
                DocumentRefreshUtils.RegenerateDocument(insertedElement.Document);
        }

        /// <summary>Copies the parameters of the inserted element's group from the related element.</summary>
        public void Change(Element relatedElement, Element insertedElement, ForgeTypeId group, bool regenerate = true)
        {
            ParameterCopier.CopyParametersFromConnectsToInsertedElement(relatedElement, insertedElement, group, _copyTypeParametersAlso, regenerate);
        }

        /// <summary>As the group copy, but the excluded parameters keep their values.</summary>
        public void Change(Element relatedElement, Element insertedElement, ForgeTypeId group, IEnumerable<string> excludedNames, bool regenerate = true)
        {
            var kept = new List<ParameterInfoKept>();
            foreach (var name in excludedNames ?? Enumerable.Empty<string>())
            {
                var p = insertedElement.LookupParameter(name);
                if (p != null && !p.IsReadOnly)
                    kept.Add(new ParameterInfoKept(p));
            }
            ParameterCopier.CopyParametersFromConnectsToInsertedElement(relatedElement, insertedElement, group, _copyTypeParametersAlso, false);
            kept.ForEach(k => k.Restore());
            if (regenerate)
                DocumentRefreshUtils.RegenerateDocument(insertedElement.Document);
        }

        private class ParameterInfoKept
        {
            private readonly Parameter _parameter;
            private readonly object _value;

            public ParameterInfoKept(Parameter parameter)
            {
                _parameter = parameter;
                _value = parameter.StorageType == StorageType.Double ? parameter.AsDouble()
                    : parameter.StorageType == StorageType.Integer ? parameter.AsInteger()
                    : parameter.StorageType == StorageType.ElementId ? (object)parameter.AsElementId()
                    : parameter.AsString();
            }

            public void Restore()
            {
                if (_value is double d) _parameter.Set(d);
                else if (_value is int i) _parameter.Set(i);
                else if (_value is ElementId id) _parameter.Set(id);
                else _parameter.Set((string)_value);
            }
        }
    }
}
