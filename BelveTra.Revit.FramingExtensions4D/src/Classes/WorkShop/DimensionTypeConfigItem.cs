/*
 * Keeps a saved reference to a Revit type element and finds that element again in a document. The
 * reference is held as an integer id, a unique id and a name. SetAllTemplates must run first: it
 * stores the document that the Id setter uses and the candidate list that the name lookup
 * searches, then resolves the type and stores its id. Lookups try the integer id, then the unique
 * id, then a name match in the candidate list, and log a warning when a named type cannot be
 * found. The two static builders produce those candidate lists, each with one extra placeholder
 * entry for the default type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using BelveTra.Revit.FramingExtensions4D.Forms.AssemblyErrorReport;
using BelveTra.Revit.FramingExtensions4D.Resources.ML;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    public class DimensionTypeConfigItem
    {
        /// <summary>
        /// Document used by the Id setter. XmlIgnore keeps it out of the serialized settings, so
        /// after loading it has to be set again through SetAllTemplates.
        /// </summary>
        [XmlIgnore()]
        public Document _doc;

        string _UID = "";
        /// <summary>
        /// -1 is the integer value of ElementId.InvalidElementId, so a new item refers to no
        /// element until an id is assigned.
        /// </summary>
        int _ID = -1;
        string _Name = "";

        // Propperties to serialize
        #region Propperties to serialize
        public string UID
        {
            get { return _UID; }
            set { _UID = value; }
        }
        public Int32 ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        [XmlIgnore()]
        public Autodesk.Revit.DB.ElementId Id {
            // Rebuilt from the serialized integer on every read, so ID and Id never disagree.
            get => new Autodesk.Revit.DB.ElementId(ID);
            set{
                if (value != null)
                {
                    ID = value.IntegerValue;
                    // Refreshes UID and Name from the element with the new id, looked up in _doc.
                    // A null value is ignored and changes nothing.
                    UpdateTypeInfo(_doc);
                }
            }
        }
        public string Name {
            get { return _Name; }
            set { _Name = value; }
        }
        #endregion

        public DimensionTypeConfigItem()
        {

        }

        /// <summary>
        /// Copies unique id, id and name from the element currently at Id. When nothing is found
        /// and Id is a real id, UID and Name are kept so the later unique-id and name lookups can
        /// still find the type. Only an explicit invalid id, as from the default placeholder,
        /// clears them. Any exception leaves the fields as they were.
        /// </summary>
        public void UpdateTypeInfo(Document doc)
        {
            try {
                Element fsReal = CollectorUtils.GetElement(doc, this.Id);
                if (fsReal != null)
                {
                    UID = fsReal.UniqueId;
                    ID = fsReal.Id.IntegerValue;
                    Name = fsReal.Name;
                }
                else
                {
                    if (Id == Autodesk.Revit.DB.ElementId.InvalidElementId)
                    {
                        UID = "";
                        Name = "";
                    }
                }
            }
            catch { }
        }


        /// <summary>
        /// Candidate list searched by name. It is excluded from serialization and supplied again
        /// through SetAllTemplates.
        /// </summary>
        [XmlIgnore()]
        public List<ElementAndIdAndName> Templates
        {
            get => _Templates;
            set => _Templates = value;
        }

        public void SetAllTemplates<T>(Document doc, List<ElementAndIdAndName> templates) where T : Element
        {
            _doc = doc;
            _Templates = templates;

            try
            {
                // Logging is off here because this call only initializes the item; a missing type
                // is reported later, when it is actually requested.
                var foundedType = GetSavedType<T>(_doc, false);
                if (foundedType != null)
                {
                    // Written to the field rather than through Id, so UpdateTypeInfo does not run
                    // again and UID and Name stay as saved.
                    _ID = foundedType.Id.IntegerValue;
                }
                else
                {
                    _ID = Autodesk.Revit.DB.ElementId.InvalidElementId.IntegerValue;
                }
            }
            catch { }
        }

        /// <summary>
        /// Resolves the saved type in three steps: the integer id, then the unique id, then the
        /// first entry in Templates with the same name. The id and unique-id steps accept an
        /// element only if it casts to T, so an id that now points to another kind of element falls
        /// through to the next step. A warning is logged only for TextNoteType, only with a
        /// non-blank name, and only when logTextNoteTypesMissing is true. Returns null when nothing
        /// matches or any step throws.
        /// </summary>
        public T GetSavedType<T>(Document doc, bool logTextNoteTypesMissing = true) where T : Element
        {
            try
            {
                // По идентификатору
                T foundedType = CollectorUtils.GetElement(doc, this.Id) as T;
                if (foundedType != null)
                {
                    return foundedType;
                }

                // По уникальному идентификатору
                if (foundedType == null)
                {
                    foundedType = CollectorUtils.GetElement(doc, this.UID) as T;
                    if (foundedType != null)
                    {
                        return foundedType;
                    }
                }

                // По названию 
                if (!String.IsNullOrWhiteSpace(this.Name))
                {
                    ElementAndIdAndName result = Templates.Find(x => x.Name == this.Name);
                    if (result != null)
                    {
                        // A name match is returned as is. If the element at its id is not a T, the
                        // cast gives null and no warning is logged.
                        return CollectorUtils.GetElement(doc, result.ElementID) as T;
                    }
                }

                // Логгирование, если не найдена настройка TextNote
                if (logTextNoteTypesMissing && !String.IsNullOrWhiteSpace(this.Name) && typeof(T) == typeof(TextNoteType))
                {
                    AssemblyErrorLoger.Log(ReportItemType.TextNoteTypeNotFoundInCurrentProject, String.Format(SmartAssembliesML.GetString(Resources.ML.SmartAssemblies.warnTextNoteTypeNotFoundInCurrentProject), this.Name));
                }
            }
            catch { }

            return default(T);
        }


        /// <summary>
        /// Uses the same id, unique id, name order as GetSavedType, fixed to DimensionType. It
        /// skips the name step when Templates is null or empty, and logs a missing type whenever
        /// Name is not blank.
        /// </summary>
        public DimensionType GetDimensionType(Document doc)
        {
            try
            {
                // По идентификатору
                Autodesk.Revit.DB.DimensionType foundedType = CollectorUtils.GetElement(doc, this.Id) as Autodesk.Revit.DB.DimensionType;
                if (foundedType != null)
                {
                    return foundedType;
                }

                // По уникальному идентификатору
                if (foundedType == null)
                {
                    foundedType = CollectorUtils.GetElement(doc, this.UID) as Autodesk.Revit.DB.DimensionType;
                    if (foundedType != null)
                    {
                        return foundedType;
                    }
                }

                // По названию 
                if (!String.IsNullOrWhiteSpace(this.Name) && !CollectionUtils.IsNullOrEmptyIList(Templates))
                {
                    ElementAndIdAndName result = Templates.Find(x => x.Name == this.Name);
                    if (result != null)
                    {
                        return CollectorUtils.GetElement(doc, result.ElementID) as Autodesk.Revit.DB.DimensionType;
                    }
                }

                // Логгирование, если не найдена настройка DimensionType
                if (!String.IsNullOrWhiteSpace(this.Name))
                {
                    AssemblyErrorLoger.Log(ReportItemType.DimensonTypeNotFoundnCurrentProject, String.Format(SmartAssembliesML.GetString(Resources.ML.SmartAssemblies.warnDimensonTypeNotFoundnCurrentProject), this.Name));
                }
            }
            catch { }

            return null;
        }
        /// <summary>
        /// Builds the choice list of linear dimension types for the document, plus a placeholder
        /// with InvalidElementId for the default type, sorted by name. A null document gives an
        /// empty list with no placeholder. An exception keeps whatever was added so far, unsorted.
        /// </summary>
        public static List<ElementAndIdAndName> GetAllDimensionTypesInProject(Document doc)
        {
            List<ElementAndIdAndName> result = new List<ElementAndIdAndName>();

            try
            {
                if(doc != null)
                {
                    var dimensionTypes = DimensionUtils.GetLinearDimensionTypesInProject(doc);
                    if (dimensionTypes != null && dimensionTypes.Count > 0)
                    {
                        foreach (var dimensionType in dimensionTypes)
                        {
                            result.Add(new ElementAndIdAndName(dimensionType, dimensionType.Id, dimensionType.Name));
                        }
                    }

                    // Choosing this entry sets Id to the invalid id, which makes UpdateTypeInfo
                    // clear UID and Name.
                    result.Add(new ElementAndIdAndName(null, Autodesk.Revit.DB.ElementId.InvalidElementId, "-- Default Dimension Type --"));

                    result = result.OrderBy(x => x.Name).ToList();
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Works like GetAllDimensionTypesInProject, but lists text note types and adds a
        /// placeholder for the default text note type.
        /// </summary>
        public static List<ElementAndIdAndName> GetAllTextNoteTypesInProject(Document doc)
        {
            List<ElementAndIdAndName> result = new List<ElementAndIdAndName>();

            try
            {
                if (doc != null)
                {
                    var textNoteTypes = TextNoteUtils.GetAllTextNoteTypes(doc);
                    if (textNoteTypes != null && textNoteTypes.Count > 0)
                    {
                        foreach (var textNoteType in textNoteTypes)
                        {
                            result.Add(new ElementAndIdAndName(textNoteType, textNoteType.Id, textNoteType.Name));
                        }
                    }

                    result.Add(new ElementAndIdAndName(null, Autodesk.Revit.DB.ElementId.InvalidElementId, "-- Default Text Note Type --"));

                    result = result.OrderBy(x => x.Name).ToList();
                }
            }
            catch { }

            return result;
        }
        List<ElementAndIdAndName> _Templates;

        /// <summary>
        /// MemberwiseClone is shallow: the copy shares _doc and the Templates list with the
        /// original, while the id, unique id and name values are copied.
        /// </summary>
        public DimensionTypeConfigItem GetCopy()
        {
            return (DimensionTypeConfigItem)this.MemberwiseClone();
        }
    }
}
