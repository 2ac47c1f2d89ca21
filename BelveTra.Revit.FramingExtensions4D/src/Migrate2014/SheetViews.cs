/*
 * Places a view on a sheet as a viewport centred at a sheet point. The UV point becomes an XYZ
 * with Z set to 0, and any failure returns null.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Migrate2014
{
    public static class SheetViews
    {
        public static Viewport CreateViewInSheet(ViewSheet newSheet, View neededViewOnSheet, UV newLocCenter)
        {
            try
            {
                return Viewport.Create(newSheet.Document, newSheet.Id, neededViewOnSheet.Id,
                    new XYZ(newLocCenter.U, newLocCenter.V, 0));
            }
            catch { return null; }
        }
    }
}
