/*
 * Pairs a double X with a key-value pair whose key is a double and whose value is a Revit
 * FamilyType.
 */
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.Common.Controls.RoomData.Forms
{
    public class MyPointKeyValue 
    {      
        public double X;
        /// <summary>
        /// The default KeyValuePair has key 0 and a null FamilyType, which the parameterless
        /// constructor keeps.
        /// </summary>
        public KeyValuePair<double, Autodesk.Revit.DB.FamilyType> kvp = new KeyValuePair<double, Autodesk.Revit.DB.FamilyType>();

        public MyPointKeyValue(double x, KeyValuePair<double, Autodesk.Revit.DB.FamilyType> kvp)
        {
            X = x;
            this.kvp = kvp;
        }
        public MyPointKeyValue()
        {
        }
    }
}
