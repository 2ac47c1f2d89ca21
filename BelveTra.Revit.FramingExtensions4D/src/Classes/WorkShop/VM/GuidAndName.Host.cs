using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM
{
    // Piece of GuidAndName split off (unchanged behaviour): the view configuration item that hosts
    // it and is told when the GUID changes. The name/GUID pair builds without it.
    public partial class GuidAndName
    {
        [XmlIgnore()]
        public AssemblyViewConfigItem MyHost { get; set; }

        partial void NotifyHost()
        {
            if (MyHost != null)
            {
                MyHost.NotifyTaggingPropertyChanged();
            }
        }
    }
}
