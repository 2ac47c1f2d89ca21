/*
 * Carries the name, GUID and update flag of a details configuration so a frame can refer to its
 * configuration; the second constructor copies exactly these three values.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details
{
    public class FrameDetailsIdentity
    {
        public string ConfigurationName { get; set; }
        public string GUID { get; set; }
        public bool UpdateDetailsWithFrameUpdate { get; set; }

        /// <summary>
        /// Constructor needed for serialization/deseriazation
        /// </summary>
        public FrameDetailsIdentity()
        {
        }

        public FrameDetailsIdentity(FrameDetailsConfiguration configuration)
        {
            this.ConfigurationName = configuration.ConfigurationName;
            this.GUID = configuration.GUID;
            this.UpdateDetailsWithFrameUpdate = configuration.UpdateDetailsWithFrameUpdate;
        }
    }
}
