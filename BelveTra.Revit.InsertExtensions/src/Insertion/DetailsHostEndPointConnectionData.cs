/*
 * Stores how a detail host end connects to another element, and pairs locations with end indices.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Insertion;

using FramingExtensions4D.Forms.SmartDetails.WorkShop;

public class DetailsHostEndPointConnectionData
{
    public bool IsButtJoin { get; set; }
    public ConnectionDirection ConnectionType { get; set; }
    /// <summary>
    /// End indices default to -1 until assigned.
    /// </summary>
    public int ConnectedEndIndex { get; set; } = -1;
    public int ConnectedEndIndexForWritingStartEnd { get; set; } = -1;
    public int OtherConnectedElementEndIndex { get; set; } = -1;
    #region for now seem to be revit issue   
    public XYZ DirectionFromIntersectionToConnectedElement { get; set; }
    #endregion
    public bool IsStartEndGonnaBeWrittenElsware(Location item)
    {
        // True only for Left with index 0 or BottomLeft with index 1; Left with index 1 gives
        // false.
        return (item == Location.Left && ConnectedEndIndexForWritingStartEnd == 0) ||
            (item == Location.BottomLeft && ConnectedEndIndexForWritingStartEnd == 1);
    }
}
