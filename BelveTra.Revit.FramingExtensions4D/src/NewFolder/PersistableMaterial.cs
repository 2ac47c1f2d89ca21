/*
 * Keeps a material's name, unique id and integer id so they can be serialized and later bound to a
 * live material again. Assigning MaterialElement copies those three values. The lookup methods try
 * to rebind from a document, and any failure inside them is swallowed, leaving the earlier state
 * in place.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.NewFolder
{
    /// <summary>
    /// Сохраняет основную информацию о материале и позволяет восстанавливать ее при необходимости
    /// </summary>
    public class PersistableMaterial : PersistableElement
    {
        public PersistableMaterial()
        {
        }

        public PersistableMaterial(Document doc)
        {
            _doc = doc;
        }

        public PersistableMaterial(Material material)
        {
            if (material != null)
            {
                MaterialElement = material;
                _doc = MaterialElement.Document;
            }
            else
            {
                // An Id of -1 marks that no material was given. Name and Uid are not set here.
                Id = -1;
            }
        }
        
        private Document _doc;
        [XmlIgnore]
        public Material MaterialElement
        {
            get
            {
                return _materialElement;
            }

            set
            {
                // Assigning null resets Name and Uid to empty and Id to -1, so the stored values
                // match the last assignment in both branches.
                _materialElement = value;
                if (value != null)
                {
                    _doc = MaterialElement.Document;

                    Name = value.Name;
                    Uid = value.UniqueId;
                    Id = value.Id.IntegerValue;
                }
                else
                {
                    Name = "";
                    Uid = "";
                    Id = -1;
                }
            }
        }

        
        [XmlIgnore]
        public ElementId MaterialElementId
        {
            get
            {
                // Built from the stored Id, so it works after deserialization even when no live
                // material is attached.
                return new ElementId(Id);
            }
            set
            {
                if (value == null) return;
                Id = value.IntegerValue;
                // Uses the document given to a constructor or taken from an earlier material.
                // Lookup exceptions are swallowed inside UpdateTypeInfo.
                UpdateTypeInfo(_doc);
            }
        }
        public void UpdateTypeInfo(Document doc)
        {
            try
            {
                var el = CollectorUtils.GetElement(doc, Id);
                // Only a Material replaces the current one. Any other element, or a failed lookup,
                // leaves it unchanged.
                if (el is Material type) MaterialElement = type;
            }
            catch
            {
                //no worries
            }
        }
        private Material _materialElement;

        public void FillMaterialInfo(Document doc, List<PersistableMaterial> allProjectMaterials)
        {
            try
            {
                // Looks the material up by unique id first. If that fails, it falls back to an
                // entry with the same name in allProjectMaterials.
                var materialFromDoc = CollectorUtils.GetElement(doc, Uid) as Material;
                if (materialFromDoc == null && allProjectMaterials != null)
                {
                    // When no entry has that name, Find returns null and reading MaterialElement
                    // throws. The catch absorbs this without changing anything.
                    materialFromDoc = allProjectMaterials.Find(x => x.Name == Name).MaterialElement;
                }
                if (materialFromDoc != null)
                {
                    MaterialElement = materialFromDoc;
                }
            }
            catch
            {
                //no worries
            }
        }

        
    }
}
