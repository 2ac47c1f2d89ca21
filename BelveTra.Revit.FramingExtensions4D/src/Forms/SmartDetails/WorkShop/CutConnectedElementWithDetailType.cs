namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop
{
    /// <summary>
    /// What an inserted detail cuts, or is cut by (ConnTypeSettings.CutConnectedElementWithDetailType).
    /// </summary>
    public enum CutConnectedElementWithDetailType
    {
        None,
        cutConnectedElement,
        cutHostingElement,
        cutHostingElementAndCutConnectedElement,
        cutDetail,
        cutByAnotherDetails,
        cutByAttachedElements,
        cutByProximity,
        CutWallFloorRoof,
    }
}
