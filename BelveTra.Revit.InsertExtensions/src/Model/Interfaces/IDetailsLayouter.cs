using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.InsertExtensions.Insertion;
using Location = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.Location;

namespace BelveTra.Revit.InsertExtensions.Model.Interfaces
{
    /// <summary>
    /// Lays out the points and lines where a rule's details go on a host.
    /// </summary>
    public interface IDetailsLayouter
    {
        IEnumerable<PointDetailInsertion> LayoutPoints(Line layoutLine, Line arrayLine);

        IEnumerable<Line> LayoutLines(Line layoutLine, Line arrayLine);

        IEnumerable<DetailsLayout> GetDetailLayouts(Line layoutLine);

        IEnumerable<PointDetailInsertion> LayoutPointsOnFace(Line locationLine, Line arrayLine, Location searchingDirection);
    }
}
