namespace BelveTra.Global
{
    /// <summary>
    /// Codes a form or a command leaves behind for its caller: how it was closed and what the caller
    /// has to do next; the connector codes tell fittings which connector shape to insert.
    /// </summary>
    public enum FormExitCodes
    {
        None,
        Ok,
        OK = Ok,
        Applied,
        NormalExit,
        NormalExit_RecalculateHGrid,
        ExitEvent,
        Refresh,
        refreshPropertyBoxes,
        AutoAdjust,
        AdjustView,
        ChangeCategory,
        UpdateFileListAndHighlighting,
        CONNECTOR_TYPE_ROUND
    }
}
