/*
 * Maps a nested XML takeoff catalog onto classes for System.Xml.Serialization. A root Takeoff
 * holds a Catalog element whose ItemGroup children become TakeoffItemGroup objects, and each of
 * those can contain ItemGroup elements read as TakeoffItemGroupItemGroup, which carry Name, WBS
 * and CatalogId attributes. All three types use the same XML namespace, so one XmlSerializer built
 * for Takeoff reads and writes the whole tree.
 */
using System.Xml;
using System.Xml.Serialization;

namespace BelveTra.Revit.Extentions.Models {
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://download.autodesk.com/us/navisworks/schemas/nw-TakeoffCatalog-10.0" +
        ".xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://download.autodesk.com/us/navisworks/schemas/nw-TakeoffCatalog-10.0.xsd", IsNullable=false)]
    public class Takeoff {
        
        private TakeoffItemGroup[] catalogField;
        
        /// <summary>
        /// Catalog is a wrapper element with one ItemGroup child per array entry.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("ItemGroup", IsNullable=false)]
        public TakeoffItemGroup[] Catalog {
            get {
                return this.catalogField;
            }
            set {
                this.catalogField = value;
            }
        }
    }
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://download.autodesk.com/us/navisworks/schemas/nw-TakeoffCatalog-10.0" +
        ".xsd")]
    public class TakeoffItemGroup {
        
        private TakeoffItemGroupItemGroup[] itemGroupField;
        
        private string nameField;
        
        private string wBSField;
        
        /// <summary>
        /// Unlike Catalog at the root, there is no wrapper here: each nested ItemGroup element sits
        /// directly inside its parent group.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ItemGroup")]
        public TakeoffItemGroupItemGroup[] ItemGroup {
            get {
                return this.itemGroupField;
            }
            set {
                this.itemGroupField = value;
            }
        }
        
        /// <summary>
        /// Name is written as an XML attribute, not a child element; a null value leaves the
        /// attribute out.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string WBS {
            get {
                return this.wBSField;
            }
            set {
                this.wBSField = value;
            }
        }
    }
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://download.autodesk.com/us/navisworks/schemas/nw-TakeoffCatalog-10.0" +
        ".xsd")]
    public class TakeoffItemGroupItemGroup {
        
        private string nameField;
        
        private string wBSField;
        
        private string catalogIdField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string WBS
        {
            get
            {
                return this.wBSField;
            }
            set
            {
                this.wBSField = value;
            }
        }
        
        /// <summary>
        /// Only the inner groups carry a CatalogId; the outer TakeoffItemGroup has no such
        /// attribute.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CatalogId
        {
            get
            {
                return this.catalogIdField;
            }
            set
            {
                this.catalogIdField = value;
            }
        }
    }
}
