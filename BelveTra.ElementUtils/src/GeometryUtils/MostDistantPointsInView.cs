/*
 * Plain holder of four public XYZ fields, each null until a caller assigns it.
 */
using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils.GeometryUtils
{
    public class MostDistantPointsInView
    {
        public XYZ Bottom;

        public XYZ Top;

        public XYZ Left;

        public XYZ Right;
    }
}
