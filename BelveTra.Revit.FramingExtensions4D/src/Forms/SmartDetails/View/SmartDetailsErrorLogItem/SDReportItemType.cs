namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View.SmartDetailsErrorLogItem
{
    /// <summary>
    /// What a line of the inserted smart details report tells (SmartDetailsErrorLogItem.TypeOfLogItem).
    /// </summary>
    public enum SDReportItemType
    {
        SuccessfulyInserted,
        ErrorOnInstanceLevel,
        MassCalculatingError,
    }

    /// <summary>
    /// Why a detail element was reported (the last item of the logged element tuples); no value is
    /// named by any caller.
    /// </summary>
    public enum SmartDetailsErrorReason
    {
    }
}
