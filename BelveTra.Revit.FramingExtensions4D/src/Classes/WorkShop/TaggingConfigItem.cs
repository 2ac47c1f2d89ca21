using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    /// <summary>
    /// Saved choice of a tagging template (or of a tag type, by element id and "Family : Type"
    /// name). GUID "-1" is the None entry. The list to choose from exists only at run time.
    /// </summary>
    public class TaggingConfigItem
    {
        private GuidAndName _taggingGUID;

        public GuidAndName TaggingGUID
        {
            get
            {
                if (_taggingGUID == null)
                {
                    _taggingGUID = new GuidAndName("-1", Ac.Mui.Localization.GetString("cNone"));
                }
                return _taggingGUID;
            }
            set { _taggingGUID = value; }
        }

        [XmlIgnore()]
        public List<GuidAndName> AllTemplates { get; set; }

        /// <summary>
        /// Ids differ between documents: when the saved id is not in AllTemplates, the entry of the
        /// same name is taken instead. Returns true when the saved id did not match.
        /// </summary>
        public bool SetAndCheckIfTagFamilyIdMismatchOnDocument()
        {
            if (AllTemplates == null || AllTemplates.Any(x => x.GUID == TaggingGUID.GUID))
                return false;

            var byName = AllTemplates.FirstOrDefault(x => x.Name == TaggingGUID.Name);
            if (byName != null)
                TaggingGUID = byName;
            return true;
        }
    }
}
