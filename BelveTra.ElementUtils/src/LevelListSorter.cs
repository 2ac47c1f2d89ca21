/*
 * Orders levels by ascending elevation, for sorting level lists.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils;

public class LevelListSorter: IComparer<Level>
{
    public int Compare(Level level1, Level level2) =>
        level1.Elevation.CompareTo(level2.Elevation);
}
