/*
 * Sets Top_Plate_N to zero, overriding the base default of one; the group name and stud type stay
 * at the base values.
 */
using System.Xml.Serialization;
using BelveTra.ElementExtentions;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate
{
    public class DefaultTopCover : TopPlateFrameInfoSingle
    {
        public DefaultTopCover()
        {
            Top_Plate_N = 0;
        }
    }
}
