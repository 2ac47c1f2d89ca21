using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes
{
    /// <summary>
    /// Mark parameters that also name the framing ("Framing") and the layer ("Framing Layer") the
    /// marked member belongs to.
    /// </summary>
    public class MarkParametersWithFramingLayer : MarkParameters
    {
        public string Framing { get; set; }

        public string FramingLayer { get; set; }

        public new void Apply(Element element, bool applyFmWoodGrade = false)
        {
            base.Apply(element, applyFmWoodGrade);
            FramingParameterUtils.SetParameterValue(element, "Framing", Framing);
            FramingParameterUtils.SetParameterValue(element, "Framing Layer", FramingLayer);
        }
    }
}
