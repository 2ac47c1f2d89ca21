/*
 * Base configuration of a custom framing join that can be written to XML configuration storage: it
 * carries the join's items, a name, a GUID made per instance and the wall join type. The Identity
 * is created lazily from the connection type, the wood-tool flag and the repository's none
 * configuration type, unless one has been assigned.
 */
using BelveTra.Repository.Configuration.Interfaces;
using BelveTra.Repository.Configuration;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using System;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using BelveTra.CommonControls.UI.TreeConfiguration;
using BelveTra.CommonControls.UI.TreeConfiguration.Configuration;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using BelveTra.Repository.Repositories.Implementations;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using Orientation = System.Windows.Controls.Orientation;
using System.Windows.Media.TextFormatting;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using System.Windows;
using System.Reflection.Emit;
using Ac.Mui;
using static System.Net.Mime.MediaTypeNames;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel
{
    public class CustomJoinVmBase : IXmlConfiguration
    {
        private CustomJoinTypeIdentity _identity;
        public ObservableCollectionEx<ItemInJoinVm> Items { get; set; }
        public bool IsPedefinedConfig { get; set; }
        public CustomJoinTypeIdentity Identity
        {
            get
            {
                // Built on first read only, so an identity that already exists does not follow
                // later changes to ConnectionType; a value given through the setter is kept as is.
                if (_identity == null)
                {
                    _identity = new CustomJoinTypeIdentity(ConnectionType, GLOBAL_STATE.IsWoodTool(), CustomJoinVmRepository.GetNoneConfigurationType());
                }
                return _identity;
            }
            set
            {
                _identity = value;
            }
        }

        /// <summary>
        /// Each new instance gets a fresh GUID string; when an instance is deserialized, the stored
        /// value replaces it.
        /// </summary>
        public string GUID { get; set; } = Guid.NewGuid().ToString();

        public string ConfigurationName { get; set; } = "";

        /// <summary>
        /// Left out of the XML, so a loaded configuration keeps the default F unless code sets it,
        /// and a lazily built Identity then uses F.
        /// </summary>
        [XmlIgnore]
        public WallJoinType ConnectionType { get; set; } = WallJoinType.F;

        public CustomJoinVmBase() { }
    }
}
