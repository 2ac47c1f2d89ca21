using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Utilities.SerializationUtils;

namespace BelveTra.Revit.Extentions.Common.FormulaCalculator
{
    /// <summary>
    /// A formula that computes the parameter ParameterName from named values (normative data).
    /// The element's copy, with the values chosen for it, is kept as XML in the element's
    /// parameter FormulaDataParameterName.
    /// </summary>
    public class FormulaData
    {
        public string ParameterName;
        public string FormulaDataParameterName;
        public string Formula;
        public NormativeData NormativeData = new NormativeData();

        public NormativeDataItem GetItem(string name)
        {
            return NormativeData?.NormativeDataItems?.FirstOrDefault(item => item.Name == name);
        }

        /// <summary>
        /// A copy; without the values the copy's items keep no values.
        /// </summary>
        public FormulaData Clone(bool withValues = true)
        {
            var clone = Serializer.CloneObjectByXml(this);
            if (!withValues)
                clone.NormativeData.NormativeDataItems.ForEach(item => item.Value = null);
            return clone;
        }

        public void Serialize(Element element)
        {
            ParameterUtilsAc.SetParameterValue(element, FormulaDataParameterName, Serializer.SerializeXml(this));
        }

        /// <summary>
        /// The formula data kept on the element, or null when there is none.
        /// </summary>
        public static FormulaData Deserialize(Element element, string formulaDataParameterName)
        {
            string xml = ParameterUtilsAc.GetParameterValueString(element, formulaDataParameterName);
            if (string.IsNullOrEmpty(xml))
                return null;
            return Serializer.DeserializeXml(xml, typeof(FormulaData), true) as FormulaData;
        }
    }

    public class NormativeData
    {
        public List<NormativeDataItem> NormativeDataItems = new List<NormativeDataItem>();
    }

    /// <summary>
    /// Where the value of a named item of a formula comes from: a parameter of the element or of the
    /// project information, or a value entered from a normative (with its reference file).
    /// </summary>
    public enum NormativeDataItemSource
    {
        Undefined,
        Element,
        Project,
        Normative,
    }

    public class NormativeDataItem
    {
        public string Name;
        public NormativeDataItemSource Source;
        public double? Value;
        public string CalculationUnit;
        /// <summary>The unit the formula takes the value in; model values are converted to it.</summary>
        [XmlIgnore]
        public ForgeTypeId CalculationDisplayUnitType
        {
            get => new ForgeTypeId(CalculationDisplayUnitTypeId);
            set => CalculationDisplayUnitTypeId = value?.TypeId;
        }
        public string CalculationDisplayUnitTypeId;
        /// <summary>When set, the value is read from this built-in parameter instead of the one named Name.</summary>
        public BuiltInParameter? BuiltInParameter;
        public string FileName;

        public NormativeDataItem Clone()
        {
            return (NormativeDataItem)MemberwiseClone();
        }
    }
}
