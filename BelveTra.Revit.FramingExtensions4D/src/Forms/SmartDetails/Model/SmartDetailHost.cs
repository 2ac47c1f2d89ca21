namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model
{
    /// <summary>
    /// A host of smart details with the information kept with it.
    /// </summary>
    public class SmartDetailHost
    {
        public SmartDetailHost(IHInfo hostInfo)
        {
            HostInfo = hostInfo;
        }

        public IHInfo HostInfo { get; }
    }
}
