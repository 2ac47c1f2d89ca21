/*
 * Copies a virtual grid's settings to and from a RuleParameterSet by reflection over its own
 * public properties, matching each property to a rule parameter of the same name. Only double, int
 * and bool properties take part in either direction, so GridType, Origin, XVec and YVec are never
 * written to or read from the set. Adding a new property of one of those three types includes it
 * in both directions automatically.
 */
using System;
using System.Reflection;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;

namespace BelveTra.Revit.Extentions.InsertElements.VirtualGrid
{
    /// <summary>
    /// Settings of a virtual grid. Each number or flag is kept in a rule parameter of the same name.
    /// </summary>
    public class VirtualGridInfo
    {
        public VirtualGridType GridType { get; set; }
        public XYZ Origin { get; set; }
        public XYZ XVec { get; set; }
        public XYZ YVec { get; set; }
        public bool Use_Predefined_Number { get; set; }
        public int Number_X { get; set; }
        public int Number_Y { get; set; }
        public bool Calculate_Array_Distance { get; set; }
        public int X_Number_True { get; set; }
        public int Y_Number_True { get; set; }
        public double Distance_X { get; set; }
        public double Distance_Y { get; set; }
        public double Diffuser_Elevation { get; set; }
        public bool FaceBasedReplaceWithFloor { get; set; }

        public void UpdateFromRuleParameters(Document doc, RuleParameterSet set)
        {
            foreach (PropertyInfo p in GetType().GetProperties())
            {
                // Read-only properties are skipped, and so is any property with no same-named
                // parameter in the set, so that property keeps its current value.
                if (!p.CanWrite || set.GetRuleParameter(p.Name) == null) continue;
                // Doubles and ints pass their current value as the fallback to GetValueDouble or
                // GetValueInteger. Bools below are read with no fallback.
                if (p.PropertyType == typeof(double)) p.SetValue(this, set.GetValueDouble(p.Name, (double)p.GetValue(this)));
                else if (p.PropertyType == typeof(int)) p.SetValue(this, set.GetValueInteger(p.Name, (int)p.GetValue(this)));
                else if (p.PropertyType == typeof(bool)) p.SetValue(this, set.GetValueBoolean(p.Name));
            }
        }

        /// <summary>
        /// The set is named after GridType. Ints are stored as doubles, e.g. Number_X = 4 becomes
        /// 4.0, and UpdateFromRuleParameters reads them back with GetValueInteger.
        /// </summary>
        public RuleParameterSet CreateRuleParameterSet(Document doc, SpatialElement space, IVirtualGridManager vgManager)
        {
            var set = new RuleParameterSet { Name = GridType.ToString(), RuleParameters = new System.Collections.Generic.List<RuleParameter>() };
            foreach (PropertyInfo p in GetType().GetProperties())
            {
                if (p.PropertyType == typeof(double) || p.PropertyType == typeof(int))
                    set.AddRuleParameterDouble(p.Name, p.Name, Convert.ToDouble(p.GetValue(this)));
                else if (p.PropertyType == typeof(bool))
                {
                    // A bool starts as a double parameter with value 0. It then gets the text
                    // "True" or "False" from bool.ToString() and is marked with the bool data
                    // type.
                    RuleParameter rp = set.AddRuleParameterDouble(p.Name, p.Name, 0);
                    rp.ValueString = p.GetValue(this).ToString();
                    rp.SetDataType(typeof(bool));
                }
            }
            return set;
        }
    }
}
