namespace BelveTra.Revit.NetworkLicense.Interfaces
{
    /// <summary>
    /// Releases the licence after a time without activity.
    /// </summary>
    public interface ILicenseTimer
    {
        void ResetTimer();
        void CheckTimer();
    }
}
