/*
 * Groups a list of elements with a point and a numeric value, and derives a converted weight from
 * that value.
 */
namespace BelveTra.ElementUtils.StorageClasses
{
    using BelveTra.Revit.UnitUtilities;
    using Autodesk.Revit.DB;
    using System.Collections.Generic;

    public class ElementsPointDouble
    {
        #region Public fields

        public List<Element> Elements;
        public XYZ Point;
        public double Value = 0;

        #endregion Public fields

        #region ctors

        public ElementsPointDouble()
        { }

        public ElementsPointDouble(XYZ point, List<Element> elements, double value)
        {
            this.Point = point;
            this.Elements = elements;
            this.Value = value;
        }

        #endregion ctors

        #region Methods

        public double GetWeight()
        {
            // Value is first scaled by 0.01, so 250 becomes 2.5, and only that scaled result is
            // passed to the kilonewton conversion to internal units.
            double valueForWeb = this.Value * 0.01;
            valueForWeb = MyUnit.ConvertToInternalUnitsKilonewtons(valueForWeb);

            return valueForWeb;
        }

        #endregion Methods
    }
}
