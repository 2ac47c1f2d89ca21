/*
 * Holds one framing member's mark values as strings and writes them to a Revit element by
 * parameter name through FramingParameterUtils.SetParameterValue. Apply writes five fixed
 * parameters and writes the wood grade only when asked, while CopyValuesTo moves all six values
 * between instances. Instances can be filled through either constructor or the public setters
 * before Apply is called.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark
{
    public class MarkParameters
    {
        public string FramingMember { get; set; }
        public string FramingMemberDescription { get; set; }
        public string FramingMemberType { get; set; }
        public string FramingMemberMark { get; set; }
        public string CncConfiguration { get; set; }
        /// <summary>
        /// Only this property has an initializer, so after the parameterless constructor it is
        /// empty while the other five are null.
        /// </summary>
        public string FmWoodGrade { get; set; } = string.Empty;

        public MarkParameters() { }

        /// <summary>
        /// FmWoodGrade is not a parameter here, so it stays empty, and cncConfiguration becomes an
        /// empty string when the caller omits it.
        /// </summary>
        public MarkParameters(string framingMember, string framingMemberDescription, string framingMemberType, string framingMemberMark, string cncConfiguration = "")
        {
            FramingMember = framingMember;
            FramingMemberDescription = framingMemberDescription;
            FramingMemberType = framingMemberType;
            FramingMemberMark = framingMemberMark;
            CncConfiguration = cncConfiguration;
        }

        /// <summary>
        /// Writes the five parameters in a fixed order, whatever their values, including nulls left
        /// by the parameterless constructor.
        /// </summary>
        public void Apply(Element element, bool applyFmWoodGrade = false)
        {
            FramingParameterUtils.SetParameterValue(element, "Framing Member", FramingMember);
            FramingParameterUtils.SetParameterValue(element, "Framing Member Description", FramingMemberDescription);
            FramingParameterUtils.SetParameterValue(element, "Framing Member Mark", FramingMemberMark);
            FramingParameterUtils.SetParameterValue(element, "Framing Member Type", FramingMemberType);
            FramingParameterUtils.SetParameterValue(element, "CNC Configuration", CncConfiguration);
            // With the default false, the element's FM Wood Grade parameter is left as it was.
            if(applyFmWoodGrade)
            {
                FramingParameterUtils.SetParameterValue(element, "FM Wood Grade", FmWoodGrade);
            }
        }

        /// <summary>
        /// Gives another member kind the same mark values (its kind stays its own).
        /// </summary>
        public void CopyValuesTo(MarkParameters target)
        {
            target.FramingMember = FramingMember;
            target.FramingMemberDescription = FramingMemberDescription;
            target.FramingMemberType = FramingMemberType;
            target.FramingMemberMark = FramingMemberMark;
            target.CncConfiguration = CncConfiguration;
            // The wood grade is copied even though Apply writes it only when applyFmWoodGrade is
            // true.
            target.FmWoodGrade = FmWoodGrade;
        }
    }
}
