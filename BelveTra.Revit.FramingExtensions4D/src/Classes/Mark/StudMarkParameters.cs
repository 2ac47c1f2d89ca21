using System.Collections.Generic;
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark
{
    /// <summary>
    /// The mark parameters written to the members of one stud type, with the framing and layer
    /// they belong to.
    /// </summary>
    public class StudMarkParameters : MarkParameters
    {
        public StudType StudsType { get; set; }

        [XmlIgnore]
        public string Framing { get; set; }

        [XmlIgnore]
        public string FramingLayer { get; set; }

        [XmlIgnore]
        public string FrameHostLinkFramingType { get; set; }

        [XmlIgnore]
        public ConfigurationType ConfigurationType { get; set; }

        /// <summary>
        /// More parameter values (name, value) written with the marks.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, string> AdditionalData { get; set; }

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public StudMarkParameters() { }

        public StudMarkParameters(StudType studsType, MarkParameters markParameters)
            : base(markParameters.FramingMember, markParameters.FramingMemberDescription, markParameters.FramingMemberType, markParameters.FramingMemberMark, markParameters.CncConfiguration)
        {
            StudsType = studsType;
            FmWoodGrade = markParameters.FmWoodGrade;
        }
    }
}
