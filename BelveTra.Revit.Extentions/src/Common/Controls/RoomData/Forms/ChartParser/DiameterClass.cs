/*
 * Plain mutable record that groups a diameter and its A and B values with a Revit FamilyType and
 * three MyPoint positions.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Common.Controls.RoomData.Forms.ChartParser
{
    public class DiameterClass
    {
        public double A = 0;
        public double B = 0;
        public double diameter = 0;
        /// <summary>
        /// Every reference field starts null, so readers must check it before use.
        /// </summary>
        public FamilyType familyType = null;
        public MyPoint xyPoint = null;
        public MyPoint logPoint = null;
        public MyPoint dbPoint = null;
    }
}
