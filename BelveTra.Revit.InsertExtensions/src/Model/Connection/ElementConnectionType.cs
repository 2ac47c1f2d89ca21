namespace BelveTra.Revit.InsertExtensions.Model.Connection
{
    /// <summary>
    /// How a detail's connected element was found: by the connection search (standard) or as the
    /// element the detail's host meets (by host).
    /// </summary>
    public enum ElementConnectionType
    {
        Standard,
        ByHost
    }
}
