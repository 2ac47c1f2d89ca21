/*
 * Holds mark parameter sets per roof beam type and applies the set matching a beam's type to a
 * placed family instance.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley.Mark;
using Autodesk.Revit.DB;
using BelveTra.Utilities.AppDomainUtils;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley.Mark
{
    public class HipValleyMarkParameters
    {
        public void Apply(FamilyInstance beamInstance, RoofBeamType roofBeamType)
        {
            if (beamInstance != null)
            {
                // Find takes the first set whose RoofBeam equals the type. With no match, a null
                // list or a null instance, nothing is applied.
                var paramSet = MemberMarkParameters?.Find(x => x.RoofBeam == roofBeamType);
                paramSet?.Apply(beamInstance, true);
            }
        }

        public List<RoofBeamMarkParametersWithFramingLayer> MemberMarkParameters { get; set; } = new List<RoofBeamMarkParametersWithFramingLayer>();
    }

    public class RoofBeamMarkParametersWithFramingLayer : MarkParametersWithFramingLayer
    {
        public RoofBeamType RoofBeam { get; set; }

        /// <summary>
        /// Display caption derived from RoofBeam and excluded from the XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string DisplayName
        {
            get
            {
                return RoofBeam.GetCaption();
            }
        }
    }
}
