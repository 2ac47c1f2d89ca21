namespace BelveTra.ElementUtils.StorageClasses
{
    using Autodesk.Revit.DB;

    /// <summary>
    /// Provides storage for host and transform, used in several methods
    /// </summary>
    public class HostAndTransform
    {
        public HostObject Host { get; set; }

        /// <summary>
        /// The transform is stored as given alongside the host; this class neither applies nor
        /// checks it.
        /// </summary>
        public Transform T { get; set; }

        public HostAndTransform(HostObject host, Transform t)
        {
            this.Host = host;
            this.T = t;
        }
    }
}
