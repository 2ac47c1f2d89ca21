using System;

namespace BelveTra.GeometryAnalyzer.Utils.Attributes.NamedValue
{
    /// <summary>
    /// The label key of an enum value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LabelUidAttribute : Attribute
    {
        public string Uid { get; }
        public LabelUidAttribute(string uid) { Uid = uid; }
    }
}

namespace BelveTra.GeometryAnalyzer.Utils.Attributes
{
    /// <summary>
    /// Whether an enum value appears in labeling; the values as given.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ShowInLabelingAttribute : Attribute
    {
        public bool[] Values { get; }
        public ShowInLabelingAttribute(params bool[] values) { Values = values; }
    }
}
