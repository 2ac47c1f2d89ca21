using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Forms
{
    /// <summary>
    /// A window or door taken out of its host to be placed again (as a new type or into another
    /// wall): where and how it stood and its size.
    /// </summary>
    public class ElementInsertionInfo
    {
        public ElementId Id;
        public string Name;
        public FamilySymbol FamilyFS;
        public Element Host;
        public XYZ InsertionPoint;
        public XYZ TempLinePoint;
        public XYZ TempLinePoint1;
        public XYZ TempLinePoint2;
        public XYZ Direction;
        public XYZ HandOrientation;
        public double Rotation;
        public double Length;
        public double Heigth;
        public double BaseOffset;
        public bool FacingFliped;
        public bool HandFliped;
    }
}
