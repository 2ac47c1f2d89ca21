namespace BelveTra.Revit.Extentions.IFC
{
    using System;
    using Autodesk.Revit.DB;
    using BelveTra.ElementUtils;

    /// <summary>
    /// Reads an imported object's extent: its longest side is the axis of the pipe or duct, the two
    /// others its cross-section. Pipes are round; ducts are rectangular.
    /// </summary>
    public static class IfcGeometry
    {
        /// <summary>True when the object already is a native curve of the category.</summary>
        public static bool ContainsMepCurve(Element element, BuiltInCategory category)
        {
            return element is MEPCurve && element.Category != null && element.Category.Id.IntegerValue == (int)category;
        }

        /// <summary>
        /// Returns null when the object has no extent. The axis runs through the middle of the
        /// cross-section from one end of the longest side to the other.
        /// </summary>
        public static InsertElementData GetInsertElementData(Element element, BuiltInCategory category, bool setCreatedFrom, bool refresh)
        {
            if (refresh)
            {
                DocumentRefreshUtils.RegenerateWithRefreshActiveView(element.Document);
            }
            BoundingBoxXYZ box = element.get_BoundingBox(null);
            if (box == null)
            {
                return null;
            }
            XYZ size = box.Max - box.Min;
            XYZ mid = (box.Max + box.Min) / 2;
            double[] extent = { size.X, size.Y, size.Z };
            int axis = 0;
            for (int i = 1; i < 3; i++)
            {
                if (extent[i] > extent[axis]) axis = i;
            }
            if (extent[axis] <= 0)
            {
                return null;
            }
            XYZ half = new XYZ(axis == 0 ? size.X / 2 : 0, axis == 1 ? size.Y / 2 : 0, axis == 2 ? size.Z / 2 : 0);
            // The width is the horizontal side across the axis, the height the other one.
            double width = axis == 0 ? size.Y : size.X;
            double height = axis == 2 ? size.Y : size.Z;

            InsertElementData data = new InsertElementData();
            data.Category = category;
            data.LocationPoints = new InsertElementData.Points { Point0 = mid - half, Point1 = mid + half };
            if (category == BuiltInCategory.OST_PipeCurves)
            {
                data.Shape = Shape.Round;
                data.Dimention0 = Math.Min(width, height);
            }
            else
            {
                data.Shape = Shape.Rectangular;
                data.Dimention0 = height;
                data.Dimention1 = width;
            }
            if (setCreatedFrom)
            {
                data.CreatedFrom = element;
            }
            return data;
        }
    }
}
