// Stand-in for the Revit host (RevitAPI): the shared parameter file (Application.OpenSharedParameterFile):
// its groups and their definitions, read from the tab-separated text file (GROUP and PARAM lines).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class DefinitionFile
    {
        private DefinitionFile(string filename) { Filename = filename; }
        public string Filename { get; }
        public DefinitionGroups Groups { get; } = new DefinitionGroups();

        /// <summary>The file read, or null when there is none.</summary>
        internal static DefinitionFile Open(string filename)
        {
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename)) return null;
            var file = new DefinitionFile(filename);
            var groupNames = new Dictionary<string, string>();
            // Only the group, name, data type and visible columns are read; Revit's file format
            // also carries description and user-modifiable columns, which this stub leaves at
            // their defaults.
            foreach (var cells in File.ReadAllLines(filename).Select(l => l.Split('\t')))
            {
                if (cells[0] == "GROUP" && cells.Length > 2) { groupNames[cells[1]] = cells[2]; file.Groups.Create(cells[2]); }
                else if (cells[0] == "PARAM" && cells.Length > 5 && groupNames.TryGetValue(cells[5], out var group))
                    file.Groups[group].Definitions.Add(new ExternalDefinition
                    {
                        GUID = new Guid(cells[1]), Name = cells[2], DataType = new ForgeTypeId(cells[3]), Visible = cells.Length < 7 || cells[6] != "0"
                    });
            }
            return file;
        }
    }

    public class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        private readonly List<DefinitionGroup> _groups = new List<DefinitionGroup>();
        [System.Runtime.CompilerServices.IndexerName("ItemByName")]
        public DefinitionGroup this[string name] => _groups.FirstOrDefault(g => g.Name == name);
        public DefinitionGroup get_Item(string name) => this[name];
        public DefinitionGroup Create(string name)
        {
            if (this[name] != null) throw new ArgumentException("A group of this name exists.");
            var group = new DefinitionGroup(name);
            _groups.Add(group);
            return group;
        }
        public IEnumerator<DefinitionGroup> GetEnumerator() => _groups.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(string name) { Name = name; Definitions = new Definitions(this); }
        public string Name { get; }
        public Definitions Definitions { get; }
    }

    public class Definitions : IEnumerable<Definition>
    {
        private readonly List<Definition> _items = new List<Definition>();
        private readonly DefinitionGroup _owner;
        internal Definitions(DefinitionGroup owner) { _owner = owner; }
        internal void Add(ExternalDefinition definition) { definition.OwnerGroup = _owner; _items.Add(definition); }
        public int Size => _items.Count;
        public Definition get_Item(string name) => _items.FirstOrDefault(d => d.Name == name);
        /// <summary>A new shared parameter of the group (kept in memory with the file read).</summary>
        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            // Revit writes a newly created definition into the shared parameter file itself.
            if (get_Item(options.Name) != null) throw new ArgumentException("A parameter of this name exists.");
            var definition = new ExternalDefinition { GUID = options.GUID == Guid.Empty ? Guid.NewGuid() : options.GUID, Name = options.Name, DataType = options.Type, Visible = options.Visible, Description = options.Description };
            Add(definition);
            return definition;
        }
        public IEnumerator<Definition> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType) { Name = name; Type = dataType; }
        public string Name { get; set; }
        public ForgeTypeId Type { get; set; }
        public Guid GUID { get; set; }
        public bool UserModifiable { get; set; } = true;
        public bool Visible { get; set; } = true;
        public string Description { get; set; } = string.Empty;
    }
}
