/*
 * Declares the lookup of the family instances of one virtual grid group, by group ID, within a
 * given Space.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Grouping
{
    public interface IGroupingManager
    {
        List<FamilyInstance> GetGroupElementsVG(Space space, string groupID);
    }
}
