/*
 * Decides whether a selection qualifies for exploding walls. It returns true only when the list is
 * non-empty and every element is a wall in the active UI document whose type is neither stacked
 * nor curtain.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses;
using BelveTra.Revit.UnitUtilities;

using System.Collections.Generic;
using System.Windows.Controls;
using BelveTra.Revit.Extentions.BIDGUI.Utils;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands
{
    public class ExplodeWalls
    {        
        /// <summary>
        /// Returns false at the first element that fails a check. For example, two basic walls give
        /// true, and adding one curtain wall anywhere gives false.
        /// </summary>
        public static bool SetExplodeWallsMenu(List<Element> elements, UIApplication uiApp)
        {            
            // Stays false for an empty list, so an empty selection returns false.
            bool selectionContainWallWithoutExploding = false;
            foreach (Element oElement in elements)
            {
                if(!(DocumentUtils.IsActiveUIDocument(uiApp, oElement.Document)))
                {
                    return false;
                }
                else if (oElement is Wall)
                {
                    Wall oWall = oElement as Wall;
                    if (oWall != null)
                    {
                        if((oWall.WallType.Kind == WallKind.Stacked) || (oWall.WallType.Kind == WallKind.Curtain))
                        {
                            return false;
                        }
                        selectionContainWallWithoutExploding = true;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
            if(selectionContainWallWithoutExploding)
            {
                return true;
            }
            return false;
        }        
    }
}
