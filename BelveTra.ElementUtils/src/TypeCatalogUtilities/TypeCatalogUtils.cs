/*
 * Builds and reads Revit type catalog text files for families. GenerateTypeCatalog takes an open
 * family document, collects its types and a filtered set of its parameters, turns each parameter
 * into a header entry, and renders one semicolon-separated line of values per type. Export writes
 * the header and those lines to a .txt file beside the family.
 * AddTypeCatalogTypeAndRemoveAllOtherTypes swaps the document's types for one placeholder type.
 * ExtractParameterNamesAndTypeNamesFromTypeCatalogFile reads an existing file back, keeping only
 * its header entries and type names. Export and the type swap need an instance from
 * GenerateTypeCatalog, because only that method sets FamilyDoc, FamilyTypes and
 * TypeDescriptionLines.
 */
using System.Collections.Generic;
using System.Windows;
using Autodesk.Revit.DB;
using BelveTra.Utilities;
using System.Linq;
using System.IO;
using System;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Revit.UnitUtilities.HelperUtilities;

namespace BelveTra.ElementUtils.TypeCatalogUtilities
{
    /// <summary>
    /// Holds one catalog, either generated from a family document or read from a file. An instance
    /// read from a file carries only CatalogParameters and Types. A generated one carries
    /// everything except Types.
    /// </summary>
    public class TypeCatalogInfo
    {
        public Document FamilyDoc { get; set; }
        public List<FamilyType> FamilyTypes { get; set; }
        /// <summary>
        /// Kept in the same order as CatalogParameters, so value column i of every description line
        /// belongs to header entry i.
        /// </summary>
        public List<FamilyParameter> FamilyTypesParameters { get; set; }
        public List<TypeCatalogParameter> CatalogParameters { get; set; }
        public List<string> Types { get; set; }
        /// <summary>
        /// Each entry is a line ready to write: the type name, then one value per parameter, joined
        /// by ';'.
        /// </summary>
        public List<string> TypeDescriptionLines { get; set; }

        public TypeCatalogInfo() { }

        /// <summary>
        /// Returns null when the file is missing or empty, when no header entry parses, when no row
        /// has a type name, or when reading throws.
        /// </summary>
        public static TypeCatalogInfo ExtractParameterNamesAndTypeNamesFromTypeCatalogFile(string file)
        {
            TypeCatalogInfo typeCatalogInfo = null;
            try
            {
                var catalogParameters = new List<TypeCatalogParameter>();
                if (InputOutputUtilities.FileExists(file))
                {
                    var lines = System.IO.File.ReadAllLines(file, System.Text.Encoding.UTF8).ToList();
                    if (!CollectionUtils.IsNullOrEmptyIList(lines))
                    {
                        // The header starts with an empty cell above the type-name column.
                        // RemoveEmptyEntries drops that cell, so ';Width##LENGTH##MILLIMETERS'
                        // yields the single entry 'Width##LENGTH##MILLIMETERS'. Entries without
                        // '##' come back null from Create and are skipped.
                        var firstLineElements = lines[0].Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                        if (firstLineElements != null && firstLineElements.Length > 0)
                        {
                            foreach (var parameterText in firstLineElements)
                            {
                                var catalogParameter = TypeCatalogParameter.Create(parameterText);
                                if (catalogParameter != null)
                                {
                                    catalogParameters.Add(catalogParameter);
                                }
                            }
                            if (!CollectionUtils.IsNullOrEmptyIList(catalogParameters))
                            {
                                var types = new List<string>();
                                // Starts at index 1 to skip the header. Only the first cell of
                                // each row, the type name, is kept, and rows whose first cell is
                                // blank are ignored.
                                for (int l = 1; l < lines.Count; l++)
                                {
                                    if (!string.IsNullOrWhiteSpace(lines[l]))
                                    {                                    
                                        var lineElements = lines[l].Split(';');
                                        if (lineElements != null && lineElements.Length > 0 && !string.IsNullOrWhiteSpace(lineElements[0]))
                                        {
                                            types.Add(lineElements[0]);
                                        }
                                    }
                                }
                                if (!CollectionUtils.IsNullOrEmptyIList(types))
                                {
                                    typeCatalogInfo = new TypeCatalogInfo();
                                    typeCatalogInfo.CatalogParameters = catalogParameters;
                                    typeCatalogInfo.Types = types;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                typeCatalogInfo = null;
            }
            return typeCatalogInfo;
        }

        /// <summary>
        /// Each stage narrows the parameter list. A null or non-family document, a list that
        /// becomes empty at any stage, no description lines, or an exception all give null.
        /// </summary>
        public static TypeCatalogInfo GenerateTypeCatalog(Document familyDoc, TypeCatalogInfo typeCatalogInfoTemplate = null)
        {
            List<FamilyParameter> familyTypesParameters;
            TypeCatalogInfo typeCatalogInfo;
            try
            {
                if (familyDoc != null && familyDoc.IsFamilyDocument)
                {
                    var familyTypes = ExtractFamilyTypes(familyDoc);
                    if (!CollectionUtils.IsNullOrEmptyIList(familyTypes))
                    {
                        // With a template, only parameters whose name equals the Name of one of
                        // the template's header entries are kept, so the columns are limited to
                        // those of the template.
                        familyTypesParameters = ExtracFamilyTypesParameters(familyDoc).Where(w => typeCatalogInfoTemplate == null || typeCatalogInfoTemplate.CatalogParameters.Select(s => s.Name).ToList().Contains(w.Definition.Name)).ToList();
                        if (!CollectionUtils.IsNullOrEmptyIList(familyTypesParameters))
                        {
                            // A parameter is dropped when its value string is blank for every
                            // type; a single type with a non-blank value keeps the column.
                            familyTypesParameters.RemoveAll(fp => familyTypes.All(ft => string.IsNullOrWhiteSpace(ParameterUtilsAc.GetParameterValueAsString(familyDoc, ft, fp, true, true))));
                        }

                        if (!CollectionUtils.IsNullOrEmptyIList(familyTypesParameters))
                        {
                            // Parameters that have a formula, or whose value a formula determines,
                            // are excluded from the columns.
                            familyTypesParameters.RemoveAll(fp => !string.IsNullOrWhiteSpace(fp.Formula) || fp.IsDeterminedByFormula);
                        }

                        if (!CollectionUtils.IsNullOrEmptyIList(familyTypesParameters))
                        {
                            typeCatalogInfo = new TypeCatalogInfo();
                            typeCatalogInfo.FamilyDoc = familyDoc;
                            typeCatalogInfo.FamilyTypesParameters = familyTypesParameters;
                            typeCatalogInfo.FamilyTypes = familyTypes;
                            typeCatalogInfo.CatalogParameters = TypeCatalogParameter.FormCatalogParameters(familyTypesParameters);
                            // FormCatalogParameters skips parameters whose conversion throws.
                            // Removing those here keeps the value columns aligned one-to-one with
                            // the header entries, and the description lines below are built in
                            // this list's order.
                            familyTypesParameters.RemoveAll(fp => !typeCatalogInfo.CatalogParameters.Any(c => c.FP == fp));
                            typeCatalogInfo.TypeDescriptionLines = CollectFamilyTypeDescriptionLines(familyDoc, familyTypes, familyTypesParameters);
                            if (!CollectionUtils.IsNullOrEmptyIList(typeCatalogInfo.TypeDescriptionLines))
                            {
                                return typeCatalogInfo;
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// A type with a blank name takes the family file name without its extension, so 'Door.rfa'
        /// gives 'Door'. The placeholder type added by AddTypeCatalogTypeAndRemoveAllOtherTypes is
        /// left out and never becomes a catalog row.
        /// </summary>
        private static List<string> CollectFamilyTypeDescriptionLines(Document familyDoc, List<FamilyType> familyTypes, List<FamilyParameter> familyTypesParameters)
        {
            var allTypesDescriptionLines = new List<string>();
            foreach (var familyType in familyTypes)
            {
                var typeName = string.IsNullOrWhiteSpace(familyType.Name) ? Path.GetFileNameWithoutExtension(familyDoc.PathName) : familyType.Name;
                if (!string.IsNullOrWhiteSpace(typeName) && typeName != "LoadFamily_UseCatalogFile")
                {
                    var typeDescriptionLine = new List<string> { typeName };
                    foreach (var familyTypeParameer in familyTypesParameters)
                    {
                        var strVal = ParameterUtilsAc.GetParameterValueAsString(familyDoc, familyType, familyTypeParameer, true, true);
                        // A value containing a comma is wrapped in double quotes, so 1,5 is
                        // written as "1,5".
                        if (strVal.Contains(","))
                        {
                            strVal = "\"" + strVal + "\"";
                        }
                        typeDescriptionLine.Add(strVal);
                    }
                    allTypesDescriptionLines.Add(string.Join(";", typeDescriptionLine));
                }
            }                     
            return allTypesDescriptionLines; 
        }

        /// <summary>
        /// Adds the placeholder type first, then deletes each type captured in FamilyTypes by
        /// making it current in turn. Types created after GenerateTypeCatalog are not in
        /// FamilyTypes and remain. Any failure returns false, possibly after some types were
        /// already deleted. The family manager calls change the document, so it must be modifiable.
        /// </summary>
        public bool AddTypeCatalogTypeAndRemoveAllOtherTypes()
        {
            try
            {
                FamilyDoc.FamilyManager.NewType("LoadFamily_UseCatalogFile");
                foreach (var familyType in FamilyTypes)
                {
                    FamilyDoc.FamilyManager.CurrentType = familyType;
                    FamilyDoc.FamilyManager.DeleteCurrentType();
                }
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Returns every parameter the family manager enumerates, in that order, without filtering;
        /// GenerateTypeCatalog does the filtering.
        /// </summary>
        public static List<FamilyParameter> ExtracFamilyTypesParameters(Document familyDoc)
        {
            var familyTypesParameters = new List<FamilyParameter>();
            foreach (FamilyParameter familyParameter in familyDoc.FamilyManager.Parameters)
            {
                familyTypesParameters.Add(familyParameter);
            }
            return familyTypesParameters;
        }

        /// <summary>
        /// Walks the type set with its forward iterator and keeps every entry that casts to
        /// FamilyType.
        /// </summary>
        private static List<FamilyType> ExtractFamilyTypes(Document familyDoc)
        {
            var allExistingTypesList = new List<FamilyType>();

            var ftIterator = familyDoc.FamilyManager.Types.ForwardIterator();
            while (ftIterator.MoveNext())
            {
                var familyType = ftIterator.Current as FamilyType;
                if(familyType != null)
                {
                    allExistingTypesList.Add(familyType);
                }                
            }
            return allExistingTypesList;
        }

        /// <summary>
        /// Needs CatalogParameters and TypeDescriptionLines from GenerateTypeCatalog. Returns false
        /// if the read-only attribute of an existing file can't be removed, or if writing throws.
        /// </summary>
        public bool Export()
        {
            try
            {
                // Only the extension of the path is replaced, whatever its case, and a path
                // without an extension gets ".txt" added.
                var catalogFilePath = Path.ChangeExtension(FamilyDoc.PathName, ".txt");
                if (InputOutputUtilities.FileExists(catalogFilePath) && !InputOutputUtilities.RemoveReadOnlyAtribute(catalogFilePath))
                {
                    return false;
                }
                // The false argument overwrites an existing file instead of appending to it.
                using (StreamWriter writer = new StreamWriter(catalogFilePath, false))
                {
                    // The leading ';' leaves the first header cell, above the type-name column,
                    // empty. For example, entries Width##LENGTH##MILLIMETERS and Count##OTHER##
                    // give ';Width##LENGTH##MILLIMETERS;Count##OTHER##'.
                    var headerLine = ";";
                    var catalogParametersTxtEntries = CatalogParameters.Select(x => x.TxtEntry).ToList();
                    headerLine += string.Join(";", catalogParametersTxtEntries);
                    writer.WriteLine(headerLine);
                    for (int i = 0; i < TypeDescriptionLines.Count; i++)
                    {
                        writer.WriteLine(TypeDescriptionLines[i]);
                    }
                }
                return true;
            }
            catch
            {

            }
            return false;
        }
    }

    /// <summary>
    /// One catalog column: the header text Name##type##units, plus the family parameter it came
    /// from when built from a document.
    /// </summary>
    public class TypeCatalogParameter
    {
        public FamilyParameter FP { get; set; }

        private string _txtEntry;
        /// <summary>
        /// Built on first read and cached once non-blank. An entry without units still ends in
        /// '##', as in 'Count##OTHER##'. A value set by Create from file text is returned exactly
        /// as read.
        /// </summary>
        public string TxtEntry
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_txtEntry))
                {
                    _txtEntry = Name + "##" + ParameterTypeDesription + "##";
                    if (!string.IsNullOrWhiteSpace(UnitsDescription))
                    {
                        _txtEntry += UnitsDescription;
                    }
                }
                return _txtEntry;
            }
            set { _txtEntry = value; }
        }

        public string Name { get; set; }
        public string ParameterTypeDesription { get; set; }
        public string UnitsDescription { get; set; }

        public TypeCatalogParameter() { }

        public override string ToString()
        {
            return TxtEntry;
        }

        /// <summary>
        /// Splitting on '##' must give at least three parts, so 'A##B' gives null while
        /// 'Width##LENGTH##MILLIMETERS' gives name Width, type LENGTH and units MILLIMETERS. Units
        /// are taken only when there are exactly three parts; with more, they stay null but
        /// TxtEntry still holds the full text. A trailing '##' gives an empty units string.
        /// </summary>
        public static TypeCatalogParameter Create(string parameterText)
        {
            TypeCatalogParameter typeCatalogParameter = null;
            try
            {
                if (parameterText.Contains("##"))
                {
                    var parameterComponents = parameterText.Split(new string[] { "##" }, StringSplitOptions.None);
                    if (parameterComponents != null && parameterComponents.Length > 2)
                    {
                        typeCatalogParameter = new TypeCatalogParameter();
                        typeCatalogParameter.TxtEntry = parameterText;
                        typeCatalogParameter.Name = parameterComponents[0];
                        typeCatalogParameter.ParameterTypeDesription = parameterComponents[1];
                        if (parameterComponents.Length == 3)
                        {
                            typeCatalogParameter.UnitsDescription = parameterComponents[2];
                        }
                    }
                }
            }
            catch { }
            return typeCatalogParameter;
        }

        /// <summary>
        /// Parameters whose conversion fails are skipped, so the result can be shorter than the
        /// input. A null or empty input gives an empty list.
        /// </summary>
        public static List<TypeCatalogParameter> FormCatalogParameters(List<FamilyParameter> familyParameters)
        {
            var typeCatalogParameters = new List<TypeCatalogParameter>();
            if (familyParameters != null && familyParameters.Count > 0)
            {
                foreach (var familyParameter in familyParameters)
                {
                    var typeCatalogParameter = Create(familyParameter);
                    if (typeCatalogParameter != null)
                    {
                        typeCatalogParameters.Add(typeCatalogParameter);
                    }
                }
            }
            return typeCatalogParameters;
        }

        /// <summary>
        /// Units are described only for data types that MyUnit reports as having a display unit.
        /// Other types leave UnitsDescription null, so their header entry ends in '##'. Any
        /// exception returns null.
        /// </summary>
        private static TypeCatalogParameter Create(FamilyParameter fP)
        {
            try
            {
                var catalogParameter = new TypeCatalogParameter();
                catalogParameter.FP = fP;
                catalogParameter.Name = fP.Definition.Name;
                catalogParameter.ParameterTypeDesription = TypeCatalogUtils.ParameterTypeDescription(fP.Definition);

                if(MyUnit.HasDisplayUnitType(fP.Definition.GetDataType()))
                {
                    catalogParameter.UnitsDescription = TypeCatalogUtils.ParameterUnitsDescription(fP);
                }
                return catalogParameter;
            }
            catch
            {
                return null;
            }
        }
    }
}
