namespace BelveTra.Revit.Extentions.Common.Interfaces
{
    /// <summary>
    /// A form that closes to let its data be refreshed; the multi-configuration panels call it
    /// on the hosting form.
    /// </summary>
    public interface IExitCodes
    {
        void CloseDataRefresh();
    }
}
