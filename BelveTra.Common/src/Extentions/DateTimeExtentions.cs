namespace BelveTra.Common.Extentions
{
    /// <summary>
    /// Date and time helpers of the tools; the Modify elements browser imports them (using
    /// static) and calls none yet.
    /// </summary>
    public static class DateTimeExtentions
    {
    }
}
