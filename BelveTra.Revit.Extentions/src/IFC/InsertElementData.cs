namespace BelveTra.Revit.Extentions.IFC
{
    using Autodesk.Revit.DB;

    /// <summary>Cross-section shape of a pipe or duct.</summary>
    public enum Shape
    {
        Undefined,
        Rectangular,
        Round,
        Oval
    }

    /// <summary>
    /// What is needed to insert one native pipe or duct in place of an imported object: its
    /// category, shape, sizes (Dimention0 the height or diameter, Dimention1 the width, in feet),
    /// the start and end of its axis and the object it is made from.
    /// </summary>
    public class InsertElementData
    {
        public class Points
        {
            public XYZ Point0;
            public XYZ Point1;
        }

        public BuiltInCategory Category;
        public Shape Shape = Shape.Undefined;
        public double Dimention0;
        public double Dimention1;
        public Points LocationPoints;
        public Element CreatedFrom;
    }
}
