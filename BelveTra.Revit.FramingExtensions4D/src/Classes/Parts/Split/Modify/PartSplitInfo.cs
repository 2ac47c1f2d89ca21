using BelveTra.Repository.Configuration;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils.PersistanceUtils;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Modify
{
    //information about elements that where created after initial parts splitting
    //used for modifing elements(for example rebuild panels with new parameters)
    public class PartSplitInfo
    {
        /// <summary>
        /// Name and GUID of the configuration used for the split; callers match on either one to
        /// find it again.
        /// </summary>
        public ConfigurationNameAndGuid AppliedSplitConfiguration { get; set; }
        public PartOrSheathingConfiguration Configuration { get; set; }
    }
}
