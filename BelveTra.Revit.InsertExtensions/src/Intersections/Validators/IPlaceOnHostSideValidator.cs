using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Intersections.Validators
{
    /// <summary>
    /// Decides on which side of the host a detail may go, from the connected element found there.
    /// </summary>
    public interface IPlaceOnHostSideValidator
    {
        bool IsAllowedToPlaceOnHostSide(XYZ hostSide);

        XYZ GetConnectedElementFoundOnHostSide();

        XYZ GetVectorToConnectedElement();
    }
}
