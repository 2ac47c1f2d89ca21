namespace BelveTra.CommonControls.DTO
{
    /// <summary>
    /// Whether a configuration location is the user's own or shared by the company.
    /// </summary>
    public enum PathType
    {
        Personal,
        Company
    }
}
