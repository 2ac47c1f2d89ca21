using System.Collections.Generic;
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    /// <summary>
    /// Saved choice of a dimensioning configuration by its id; GUID "-1" is the None entry. The
    /// list to choose from exists only at run time.
    /// </summary>
    public class DimensioningConfigItem
    {
        private GuidAndName _dimensioningGUID;

        public GuidAndName DimensioningGUID
        {
            get
            {
                if (_dimensioningGUID == null)
                {
                    _dimensioningGUID = new GuidAndName("-1", Ac.Mui.Localization.GetString("cNone"));
                }
                return _dimensioningGUID;
            }
            set { _dimensioningGUID = value; }
        }

        [XmlIgnore()]
        public List<GuidAndName> AllTemplates { get; set; }

        public void SetAllTemplates(List<GuidAndName> allTemplates)
        {
            AllTemplates = allTemplates;
        }
    }
}
