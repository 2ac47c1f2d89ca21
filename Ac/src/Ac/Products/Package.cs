/*
 * Reads a product description from an XML file into plain objects. The root element's attributes
 * become the PackageDefinition, and each Component child becomes a Component whose Parameter
 * children are its key/value pairs. Load builds the path from the folder of the assembly that
 * defines Package and hands it to Read. Read returns null when the file is absent; otherwise any
 * XML load error propagates to the caller. The lookups on Components and ComponentParameters are
 * linear searches that return the first match or null.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Ac.Products
{
    /// <summary>
    /// A product (package) and the software components it holds, read from the product file
    /// "Product.xml" shipped beside the assemblies.
    /// </summary>
    public class Package
    {
        public const string ProductFileName = "Product.xml";

        public PackageDefinition Definition { get; set; }
        public Components Components { get; set; } = new Components();

        /// <summary>
        /// Reads the product file beside this assembly; null when there is none.
        /// </summary>
        public static Package Load()
        {
            // Assembly.Location is the full path of the loaded assembly file, so the product file
            // is looked for in that same folder.
            return Read(Path.Combine(Path.GetDirectoryName(typeof(Package).Assembly.Location), ProductFileName));
        }

        internal static Package Read(string file)
        {
            if (!File.Exists(file))
                return null;
            // A missing attribute reads as null, because the explicit string conversion of a null
            // XAttribute yields null. Only elements named exactly Component, directly under the
            // root, and Parameter, directly under a Component, are read.
            XElement root = XDocument.Load(file).Root;
            var package = new Package
            {
                Definition = new PackageDefinition { Id = (string)root.Attribute("Id"), Owner = (string)root.Attribute("Owner"), Solution = (string)root.Attribute("Solution"), Language = (string)root.Attribute("Language") }
            };
            foreach (XElement c in root.Elements("Component"))
            {
                var component = new Component { Definition = new ComponentDefinition { Id = (string)c.Attribute("Id"), Name = (string)c.Attribute("Name") }, DisplayName = (string)c.Attribute("DisplayName") };
                component.Parameters.AddRange(c.Elements("Parameter").Select(p => new ComponentParameter { Key = (string)p.Attribute("Key"), Value = (string)p.Attribute("Value") }));
                package.Components.Add(component);
            }
            return package;
        }
    }

    public class PackageDefinition
    {
        public string Id { get; set; }
        public string Owner { get; set; }
        public string Solution { get; set; }
        internal string Language { get; set; }
    }

    public class Components : List<Component>
    {
        /// <summary>
        /// Find returns the first component whose Definition.Id matches, or null. The
        /// null-conditional skips components with no Definition instead of throwing.
        /// </summary>
        public Component GetComponent(string id) => Find(c => c.Definition?.Id == id);
    }

    public class Component
    {
        public ComponentDefinition Definition { get; set; }
        public string DisplayName { get; set; }
        public ComponentParameters Parameters { get; set; } = new ComponentParameters();
    }

    public class ComponentDefinition
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class ComponentParameter
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class ComponentParameters : List<ComponentParameter>
    {
        /// <summary>The value stored under the key, or null when the component has none.</summary>
        public string GetValue(string key) => Find(p => p.Key == key)?.Value;
    }
}
