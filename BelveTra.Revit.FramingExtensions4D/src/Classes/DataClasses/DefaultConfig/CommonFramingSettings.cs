/*
 * Holds framing settings shared across element kinds, including a separate type info for
 * horizontal plates and the material configuration. The plate and stud flags follow
 * UseForAllFramingElements until they are set. Their first read copies the general flag and caches
 * it, so later changes to the general flag no longer reach them.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    public class CommonFramingSettings : CommonTypeInfoBase
    {
        public  CommonTypeInfoBase HorizontalPlatesTypeInfo { get; set; } = new CommonTypeInfoBase();
        public ConfigurationType ConfigType { get; set; } = ConfigurationType.Wood;
        public bool UseHorizontalFaceForGenericSiding { get; set; } = true;

        public bool UseForAllFramingElements { get; set; } = false;
        /// <summary>
        /// Null means not yet set. Deserialization leaves it null when the element is absent, so
        /// the first read falls back to the general flag.
        /// </summary>
        private bool? _useForAllFramingElementsPlate = null;
        public bool UseForAllFramingElementsPlate {
            get {
                if (!_useForAllFramingElementsPlate.HasValue) 
                    _useForAllFramingElementsPlate = UseForAllFramingElements;               

                return _useForAllFramingElementsPlate.Value;
            }
            set { _useForAllFramingElementsPlate = value; }
        }
        private bool? _useForAllFramingElementsStud = null;
        public bool UseForAllFramingElementsStud {
            get {
                if (!_useForAllFramingElementsStud.HasValue) 
                    _useForAllFramingElementsStud = UseForAllFramingElements;                

                return _useForAllFramingElementsStud.Value;
            }
            set { _useForAllFramingElementsStud = value; }
        }
        public bool FramePanels { get; set; } = true;


        public CommonFramingSettings() { }

        public static CommonFramingSettings GetConfig()
        {
            return new CommonFramingSettings();
        }
        /// <summary>
        /// Read from global state on each access and kept out of XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public StructuralMaterialType STR_TYPE => GLOBAL_STATE.GetCurrentStructuralMaterialType();

        /// <summary>
        /// Assigns all three flags, so the plate and stud flags become explicit and stop following
        /// the general flag.
        /// </summary>
        public void TurnOffUseCommonType()
        {
            UseForAllFramingElements = UseForAllFramingElementsPlate = UseForAllFramingElementsStud = false;
        }
    }
}
