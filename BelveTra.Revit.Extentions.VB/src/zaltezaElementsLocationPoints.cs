/*
 * Sorts elements that have a point location into horizontal rows. The constructor builds a table
 * of element id and plan X/Y, sorts it by Y descending, and numbers the rows. The row number goes
 * up whenever an element's Y differs by more than the tolerance from the Y that started the
 * current row. GetRowElements then returns the elements of one row ordered by X. The parameterless
 * constructor leaves dtElements null, so only the other constructor produces a usable instance.
 */
using System;
using System.Collections.Generic;

using Microsoft.VisualBasic.CompilerServices;

namespace BelveTra.Revit.Extentions.VB
{
    public class agaElementsLocationPoints
    {
        System.Data.DataTable dtElements;
        

        public agaElementsLocationPoints()
        {

        }

        public agaElementsLocationPoints(Dictionary<int, Autodesk.Revit.DB.Element> oElementDictionary, double tolerance)
        {
            
            dtElements = new System.Data.DataTable();
            dtElements.Columns.Add("Id", typeof(int));
            dtElements.Columns.Add("x", typeof(double));
            dtElements.Columns.Add("y", typeof(double));
            dtElements.Columns.Add("LineNo", typeof(int));
            foreach (var Element in oElementDictionary.Values)
            {
                if (Element.Location != null)
                {
                    var location = Element.Location;
                    if ((location is Autodesk.Revit.DB.LocationPoint))
                    {

                        var locationPoint = ((Autodesk.Revit.DB.LocationPoint)location);
                        // Elements with no location or with a curve location are skipped. LineNo
                        // stays null until the numbering loop fills it in.
                        dtElements.Rows.Add(Element.Id.IntegerValue, locationPoint.Point.X, locationPoint.Point.Y);
                    }
                }
            }

            System.Data.DataView oView = dtElements.DefaultView;
            if (oView.Count > 0)
            {
                oView.Sort = "y DESC";
                int i = 0;
                // Example with tolerance 0.5 and Y values 10, 9.8, 9.4 and 7. Row 0 starts at 10
                // and 9.8 joins it. Then 9.4 differs from 10 by 0.6, so it starts row 1 and
                // becomes the new reference. Finally 7 starts row 2.
                double SavY = Conversions.ToDouble(oView[0]["y"]);
                foreach (System.Data.DataRowView drv in oView)
                {
                    if (Math.Abs(Conversions.ToDouble(drv["y"]) - SavY) > tolerance)
                    {
                        i = checked(i + 1);
                        SavY = Conversions.ToDouble(drv["y"]);
                    }
                    // The view is sorted on y only, so writing LineNo through it does not reorder
                    // rows during the loop.
                    drv["LineNo"] = i;

                }
            }
        }

        public System.Data.DataView GetRowElements(int index)
        {
            // The row filter keeps one row number and the rows are sorted by ascending x. An index
            // with no matching rows gives an empty view.
            return new System.Data.DataView(dtElements, "[LineNo]=" + index.ToString(), "x", System.Data.DataViewRowState.CurrentRows);
        }

    }
}
