/*
 * Implements IGroupingManager so that GetGroupElementsVG returns a new, empty list for every space
 * and group ID, without reading the model.
 */
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Grouping
{
    public class DefaultGroupingManager : IGroupingManager
    {
        public List<FamilyInstance> GetGroupElementsVG(Space space, string groupID)
        {
            return new List<FamilyInstance>();
        }
    }
}
