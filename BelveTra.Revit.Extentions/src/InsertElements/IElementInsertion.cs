/*
 * Declares how one family instance is placed at grid cell (x, y), with one method per host kind:
 * face, none, ceiling, floor, roof or wall. Most methods take a List<InsertedElement> and return
 * nothing. WallBased and Host are settable state that an implementation carries along with these
 * calls.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.InsertElements
{
    /// <summary>
    /// Places one instance in a grid cell on the host kind its family asks for (RvtGroup adds the
    /// missing cells of a group through it).
    /// </summary>
    public interface IElementInsertion
    {
        bool WallBased { get; set; }
        Element Host { get; set; }
        void AddFaceSingle(Document doc, FamilySymbol fs, List<InsertedElement> insertedElements, bool ceilingBottomFace, Document document, XYZ p, XYZ p1, int x, int y, Level l = null, List<Element> hosts = null);
        /// <summary>
        /// Unlike the other methods, this one returns an InsertedElement and takes no
        /// ceilingBottomFace, hosts or outline.
        /// </summary>
        InsertedElement AddNoneSingle(Document doc, XYZ p, FamilySymbol fs, int x, int y, Level l);
        void AddCeilingSingle(Document doc, FamilySymbol fs, List<InsertedElement> insertedElements, bool ceilingBottomFace, Document document, XYZ p, XYZ p1, int x, int y, Level l = null, Outline outLine = null);
        void AddFloorSingle(Document doc, FamilySymbol fs, List<InsertedElement> insertedElements, bool ceilingBottomFace, Document document, XYZ p, XYZ p1, int x, int y, Level l = null, Outline outLine = null);
        void AddRoofSingle(Document doc, FamilySymbol fs, List<InsertedElement> insertedElements, bool ceilingBottomFace, Document document, XYZ p, XYZ p1, int x, int y, Level l = null, Outline outLine = null);
        /// <summary>
        /// This is the only variant that is given a specific host Wall and a spatial element
        /// midpoint.
        /// </summary>
        void AddWallSingle(Document doc, FamilySymbol fs, List<InsertedElement> insertedElements, bool ceilingBottomFace, Document document, XYZ p, XYZ p1, int x, int y, Wall hostWall, XYZ spatialElementMidPoint, Level l = null, Outline outLine = null);
    }
}
