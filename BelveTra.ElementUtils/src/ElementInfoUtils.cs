/*
 * Reads descriptive data from Revit elements: family and type names, marks, type marks, id strings
 * and composite grouping keys, category ids, area, volume, materials, pipe materials, copings,
 * system type names, type-change eligibility and family symbols. The class is static and keeps no
 * state, so calls can come in any order. Many lookups take the same path. A FamilyInstance is read
 * through its type element. Any other element is read through the type behind its ELEM_TYPE_PARAM,
 * or else through its own parameters. Most methods catch exceptions and return a fallback instead,
 * such as "", null, -1, 0 or "Unknown type", so callers must check for those values.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Geometry;
using BelveTra.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.ElementUtils
{
    public static class ElementInfoUtils
    {
        /// <summary>
        /// The element's materials (paint left out), in the order of their ids.
        /// </summary>
        public static List<Material> GetMaterials(this Element element) =>
            element.GetMaterialIds(false).Select(id => element.Document.GetElement(id) as Material).Where(m => m != null).ToList();

        #region Geometry Family Name And Type

        /// <summary>
        /// Returns only the combined "Family : Type" text from GetFamilyAndTypeInfo and ignores the
        /// other outputs. Any exception, for example from a FamilyInstance whose type cannot be
        /// found, is swallowed and gives an empty string.
        /// </summary>
        public static string GetFamilyAndTypeName(this Element element, bool skipSpace = false)
        {
            string familyName = string.Empty;
            string typeName = string.Empty;
            string familyTypeName = string.Empty;
            Space space = null;

            try
            {
                // GetFamilyAndTypeInfo catches no exception on its FamilyInstance path, so this
                // try block is the only guard for that path.
                GetFamilyAndTypeInfo(element, ref familyName, ref typeName, ref familyTypeName, ref space, skipSpace);
            }
            catch (Exception)
            {
            }

            return familyTypeName;
        }

        public static string GetFamilyAndTypeName(ElementType familySymbol)
        {
            // If the ElementType is not a FamilySymbol, the cast yields null. The overload below
            // then throws on the Family access, catches it and returns "Unknown type".
            return GetFamilyAndTypeName(familySymbol as FamilySymbol);
        }

        public static string GetFamilyAndTypeName(FamilySymbol familySymbol)
        {
            try
            {
                // The result has a space on both sides of the colon, for example "Door :
                // 900x2100". The parameter-based variant below uses ": " with no leading space, so
                // strings from the two methods do not compare equal.
                return familySymbol.Family.Name + " : " + familySymbol.Name;
            }
            catch (Exception)
            {
            }

            return "Unknown type";
        }

        public static string GetFamilyAndTypeNameFromParameter(Element element)
        {
            try
            {
                // Reads the two names from the element's own built-in parameters. No type element
                // is looked up here.
                return ParameterUtilsAc.GetParameterValueString(element, BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM) + ": " + ParameterUtilsAc.GetParameterValueString(element, BuiltInParameter.SYMBOL_NAME_PARAM);
            }
            catch (Exception)
            {
            }

            return "Unknown type";
        }

        public static object GetMark(Element hostElement)
        {
            try
            {
                // The result is typed as object but is always a string. On failure it is "".
                return ParameterUtilsAc.GetParameterValueString(hostElement, BuiltInParameter.ALL_MODEL_MARK);
            }
            catch
            {
            }

            return "";
        }

        public static string GetFamilyName(this ElementType elementType)
        {
            string strFamilyName;
            try
            {
                // If no parameter comes back or AsString fails, the exception is caught and the
                // result is "". The ElementType overload tries only this one parameter.
                strFamilyName = ParameterUtilsAc.GetParameter(elementType, BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM).AsString();
            }
            catch (Exception)
            {
                strFamilyName = "";
            }
            return strFamilyName;
        }

        /// <summary>
        /// Tries up to four sources in a fixed order and stops at the first one that is not blank.
        /// The sources are SYMBOL_FAMILY_NAME_PARAM and then ELEM_FAMILY_PARAM on the element,
        /// followed by the same two parameters on its type element.
        /// </summary>
        public static string GetFamilyName(Element element)
        {
            string strFamilyName = "";
            try
            {
                Parameter param = ParameterUtilsAc.GetParameter(element, BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM);
                if (param != null)
                {
                    // AsString is empty for parameters that hold an id or a number. AsValueString
                    // then gives their display text, so every step tries both.
                    strFamilyName = param.AsString();
                    if (string.IsNullOrWhiteSpace(strFamilyName))
                        strFamilyName = param.AsValueString();
                }

                if (string.IsNullOrWhiteSpace(strFamilyName))
                {
                    param = ParameterUtilsAc.GetParameter(element, BuiltInParameter.ELEM_FAMILY_PARAM);
                    if (param != null)
                    {
                        strFamilyName = param.AsString();
                        if (string.IsNullOrWhiteSpace(strFamilyName))
                            strFamilyName = param.AsValueString();
                    }

                    if (string.IsNullOrWhiteSpace(strFamilyName))
                    {
                        // This is reached only when neither of the element's own parameters gave a
                        // name. Element types themselves come back from GetElementType unchanged,
                        // so for an ElementType this repeats the first lookup.
                        Element typeElement = GetElementType(element);
                        if (typeElement != null)
                        {
                            param = ParameterUtilsAc.GetParameter(typeElement, BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM);
                            if (param != null)
                            {
                                strFamilyName = param.AsString();
                                if (string.IsNullOrWhiteSpace(strFamilyName))
                                    strFamilyName = param.AsValueString();
                            }

                            if (string.IsNullOrWhiteSpace(strFamilyName))
                            {
                                param = ParameterUtilsAc.GetParameter(typeElement, BuiltInParameter.ELEM_FAMILY_PARAM);
                                if (param != null)
                                {
                                    strFamilyName = param.AsString();
                                    if (string.IsNullOrWhiteSpace(strFamilyName))
                                        strFamilyName = param.AsValueString();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return strFamilyName;
        }

        /// <summary>
        /// Writes to familyName and typeName only when a value is found and otherwise leaves them
        /// as the caller passed them. The caller's starting values therefore act as defaults. If
        /// the element has no ELEM_TYPE_PARAM, neither output is touched.
        /// </summary>
        public static void GetFamilyAndTypeName(this Element element, ref string familyName, ref string typeName)
        {
            if (element is FamilyInstance)
            {
                FamilyInstance familyInstance = element as FamilyInstance;
                Element objectType = GetObjectTypeAsElement(familyInstance);
                // The family name comes from the instance's Symbol, while the type name comes from
                // the element that GetTypeId points to. If that type cannot be resolved,
                // objectType is null and the next line throws, because nothing here catches it.
                familyName = familyInstance.Symbol.Family.Name;
                typeName = objectType.Name;
                return;
            }

            Parameter param = ParameterUtilsAc.GetParameter(element, BuiltInParameter.ELEM_TYPE_PARAM);

            if (param != null)
            {
                Parameter familyTypeParameter = null;
                ElementId typeId = param.AsElementId();
                // When the type id resolves, both names are read from the type element. When it
                // does not resolve, the same parameters are tried on the element itself, each in
                // its own try block, so one failing read does not stop the other.
                Element typeElement = CollectorUtils.GetElement(element.Document, typeId);
                if (typeElement != null)
                {
                    familyTypeParameter = ParameterUtilsAc.GetParameter(typeElement, BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM);
                    if (familyTypeParameter != null)
                        familyName = familyTypeParameter.AsString();
                    familyTypeParameter = ParameterUtilsAc.GetParameter(typeElement, BuiltInParameter.SYMBOL_NAME_PARAM);
                    if (familyTypeParameter != null)
                        typeName = familyTypeParameter.AsString();
                }
                else
                {
                    try
                    {
                        familyTypeParameter = ParameterUtilsAc.GetParameter(element, BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM);
                        if (familyTypeParameter != null)
                            familyName = familyTypeParameter.AsString();
                    }
                    catch
                    {
                    }

                    try
                    {
                        familyTypeParameter = ParameterUtilsAc.GetParameter(element, BuiltInParameter.SYMBOL_NAME_PARAM);
                        if (familyTypeParameter != null)
                            typeName = familyTypeParameter.AsString();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Extends the name lookup with the combined "Family : Type" text and, for family
        /// instances, the Space the instance lies in. All four outputs follow the same rule as
        /// GetFamilyAndTypeName: they change only when a value is found.
        /// </summary>
        public static void GetFamilyAndTypeInfo(Element element, ref string familyName, ref string typeName, ref string familyTypeName, ref Space space, bool skipSpaceIfNull = false)
        {
            if (element is FamilyInstance)
            {
                FamilyInstance familyInstance = element as FamilyInstance;
                Element objectType = GetObjectTypeAsElement(familyInstance);
                familyName = familyInstance.Symbol.Family.Name;
                typeName = objectType.Name;
                // For family instances, the combined name is read from the type's
                // SYMBOL_FAMILY_AND_TYPE_NAMES_PARAM and is not built from familyName and
                // typeName.
                Parameter typeParam = ParameterUtilsAc.GetParameter(objectType, BuiltInParameter.SYMBOL_FAMILY_AND_TYPE_NAMES_PARAM);
                if (typeParam != null)
                    familyTypeName = typeParam.AsString();
                try
                {
                    // Space is read only when skipSpaceIfNull is false. Reading
                    // FamilyInstance.Space can throw, and the catch below then leaves the caller's
                    // space unchanged.
                    if (!skipSpaceIfNull)
                    {
                        if (familyInstance.Space != null)
                            space = familyInstance.Space;
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                Parameter param = ParameterUtilsAc.GetParameter(element, BuiltInParameter.ELEM_TYPE_PARAM);

                if (param != null)
                {
                    Parameter familyTypeParameter = null;
                    ElementId typeId = param.AsElementId();
                    Element typeElement = CollectorUtils.GetElement(element.Document, typeId);
                    if (typeElement != null)
                    {
                        familyTypeParameter = ParameterUtilsAc.GetParameter(typeElement, BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM);
                        if (familyTypeParameter != null)
                            familyName = familyTypeParameter.AsString();
                        familyTypeParameter = ParameterUtilsAc.GetParameter(typeElement, BuiltInParameter.SYMBOL_NAME_PARAM);
                        if (familyTypeParameter != null)
                            typeName = familyTypeParameter.AsString();

                        // For other elements, the combined text is built only when both parts are
                        // non-empty. For example, family "Basic Wall" and type "Generic 200" give
                        // "Basic Wall : Generic 200". If either part is empty, familyTypeName
                        // keeps the caller's value.
                        if (!string.IsNullOrEmpty(typeName) && !string.IsNullOrEmpty(familyName))
                            familyTypeName = familyName + " : " + typeName;
                    }
                    else
                    {
                        try
                        {
                            familyTypeParameter = ParameterUtilsAc.GetParameter(element, BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM);
                            if (familyTypeParameter != null)
                                familyName = familyTypeParameter.AsString();
                        }
                        catch
                        {
                        }

                        try
                        {
                            familyTypeParameter = ParameterUtilsAc.GetParameter(element, BuiltInParameter.SYMBOL_NAME_PARAM);
                            if (familyTypeParameter != null)
                                typeName = familyTypeParameter.AsString();
                        }
                        catch
                        {
                        }

                        try
                        {
                            if (!string.IsNullOrEmpty(typeName) && !string.IsNullOrEmpty(familyName))
                                familyTypeName = familyName + " : " + typeName;
                        }
                        catch
                        {
                        }
                    }
                }
            }

        }

        #endregion Geometry Family Name and Type

        #region Geometry Element Id

        /// <summary>
        /// Unique ID for a single file.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static string GetFullId(Element element)
        {
            try
            {
                // The key joins the integer id with the document's path. For example, id 123456 in
                // a file at path P gives "123456-P", so equal ids from different files stay
                // distinct. Any exception, such as a null element, gives null.
                int idInt = element.Id.IntegerValue;
                return (idInt + "-" + element.Document.PathName);
            }
            catch (Exception)
            {
            }

            return null;
        }
        #endregion Geometry Element Id

        #region Unique ID

        /// <summary>
        /// Builds a key from decimal numbers joined without separators. The parts are the type id
        /// (or the element's own id when it has no type), the assembly instance id, the group id
        /// from GroupUtils and the number of parameters. For example, type 123, assembly -1, group
        /// 45 and 30 parameters give "123-14530".
        /// </summary>
        public static string GetElementUniqueSpecificId(Element element)
        {
            ElementId typeElementId = element.GetTypeId();
            // Elements with no type would otherwise contribute the invalid id's -1. Using their
            // own id keeps them apart from each other.
            if (typeElementId == ElementId.InvalidElementId)
                typeElementId = element.Id;

            string elementUniqueId = typeElementId.IntegerValue.ToString() +
                element.AssemblyInstanceId.IntegerValue +
                GroupUtils.GetGroupID(element).IntegerValue;

            try
            {
                // The parameter count is appended only if ParametersSet succeeds. If it fails, the
                // key simply ends after the group id.
                elementUniqueId += ParameterUtilsAc.ParametersSet(element).Size;
            }
            catch
            { }

            return elementUniqueId;
        }

        public static string GetElementUniqueSpecificIdByFamilyNameCategoryAssemblyAndGroup(Element element)
        {
            string strFamilyName = GetFamilyName(element);

            // An element with no category gives null here. String concatenation treats null as
            // empty, so the key is then just the family name followed by the assembly and group
            // ids.
            string strCategory = element.Category?.Id?.IntegerValue.ToString();

            // The parts are joined without separators. For example, family "Chair", category
            // -2000080, assembly -1 and group 45 give "Chair-2000080-145".
            return strFamilyName + strCategory + element.AssemblyInstanceId.IntegerValue + GroupUtils.GetGroupID(element).IntegerValue;
        }

        public static string GetElementUniqueSpecificIdByFamilyNameAndCategory(Element element)
        {
            string strFamilyName = GetFamilyName(element);

            string strCategory = element.Category?.Id?.IntegerValue.ToString();

            string result = strFamilyName + strCategory;

            // For a Part, the key also records the category of the element the part came from.
            // Parts from a wall and from a floor then get different keys even when their family
            // name and category match.
            Part part = element as Part;
            if (part != null)
            {
                Element source = PartUtilities.PartUtilities.GetPartParent(part);
                if (source != null && source.Category != null && source.Category.Id != null)
                {
                    result += string.Format("+SourceCategory{0}", source.Category.Id.IntegerValue);
                }
            }
            return result;
        }

        #endregion Unique ID

        #region Geometry Type Mark

        public static string GetTypeMark(Element elType)
        {
            string strTypeMark;

            try
            {
                // Reads ALL_MODEL_TYPE_MARK from the element that is passed in, so the caller must
                // pass the type element. Instances usually carry this parameter only on their
                // type. Any exception gives "".
                strTypeMark = ParameterUtilsAc.GetParameterValueString(elType, BuiltInParameter.ALL_MODEL_TYPE_MARK);
            }
            catch
            {
                strTypeMark = "";
            }
            return strTypeMark;
        }

        public static string GetTypeMarkInfo(Element element)
        {
            string strTypeMark;
            // A FamilyInstance is read through the element that its type id points to. If that
            // type is null, GetTypeMark catches the resulting failure and returns "".
            if (element is FamilyInstance)
            {
                FamilyInstance familyInstance = element as FamilyInstance;
                Element objectType = GetObjectTypeAsElement(familyInstance);
                strTypeMark = GetTypeMark(objectType);
            }
            else
            {
                Parameter param = ParameterUtilsAc.GetParameter(element, BuiltInParameter.ELEM_TYPE_PARAM);

                if (param != null)
                {
                    ElementId typeId = param.AsElementId();
                    // Other elements resolve their type through ELEM_TYPE_PARAM. If the id does
                    // not lead to an element, the type mark is read from the element itself. If
                    // the element has no ELEM_TYPE_PARAM at all, the result is "".
                    Element typeElement = CollectorUtils.GetElement(element.Document, typeId);
                    if (typeElement != null)
                    {
                        return GetTypeMark(typeElement);
                    }
                    try
                    {
                        return GetTypeMark(element);
                    }
                    catch
                    {
                    }
                }

                strTypeMark = "";
            }
            return strTypeMark;
        }
        #endregion Geometry Type Mark

        #region Element type

        /// <summary>
        /// Сравнение по уникальному Id Element
        /// </summary>
        /// <param name="oElement1"></param>
        /// <param name="oElement2"></param>
        /// <returns></returns>
        public static bool Compare(Element oElement1, Element oElement2)
        {
            // XOR is true when exactly one argument is null, which counts as not equal. When both
            // are null, both checks are skipped and the method returns true. When both are
            // non-null, equality depends only on UniqueId, so an element compares equal to a fresh
            // copy of itself fetched from the same document.
            if (oElement1 == null ^ oElement2 == null)
                return false;

            if (oElement1 != null & oElement2 != null)
            {
                if (oElement1.UniqueId != oElement2.UniqueId)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns instance type other wise returns it type properties
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static Element GetObjectTypeAsElement(this Element element, Document doc = null)
        {
            // Any exception, or a null element, gives null. An element with no type passes the
            // invalid id to CollectorUtils.GetElement, so the result then depends on that helper.
            try
            {
                if (element != null)
                {
                    ElementId typeId = element.GetTypeId();

                    if (doc == null)
                        return CollectorUtils.GetElement(element.Document, typeId);

                    return CollectorUtils.GetElement(element.Document, typeId);
                }
            }
            catch
            {
            }

            return null;
        }

        public static ElementType GetObjectTypeAsElementType(this Element element)
        {
            return GetObjectTypeAsElement(element) as ElementType;
        }

        public static ElementType GetElementType(this Element element)
        {
            try
            {
                if (element != null)
                {
                    // An ElementType is returned as its own type. This lets callers treat types
                    // and instances alike. GetFamilyName relies on this.
                    if (element is ElementType)
                        return element as ElementType;
                    else
                    {
                        ElementId elementTypeId = element.GetTypeId();
                        // The invalid id is screened out before lookup, so elements with no type
                        // give null. A type id that resolves to something other than an
                        // ElementType also gives null through the cast.
                        if (elementTypeId != null && elementTypeId != ElementId.InvalidElementId)
                        {
                            return CollectorUtils.GetElement(element.Document, elementTypeId) as ElementType;
                        }
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        public static string GetFamilyNameFromElementType(this Element element)
        {

            ElementType elType = GetElementType(element);
            if (elType != null)
                return elType.FamilyName;
            return string.Empty;
        }

        public static ElementId GetElementTypeId(this Element element)
        {
            try
            {
                if (element != null)
                {
                    // Same rule as GetElementType: an ElementType yields its own id. A null
                    // element or an exception yields ElementId.InvalidElementId.
                    if (element is ElementType)
                        return element.Id;
                    else
                    {
                        return element.GetTypeId();
                    }
                }
            }
            catch
            {
            }
            return ElementId.InvalidElementId;
        }

        #region Category

        public static int GetCategoryId(Element element)
        {
            try
            {
                // An element with no category throws a NullReferenceException, which is caught, so
                // -1 is the answer for "no category".
                return element.Category.Id.IntegerValue;
            }
            catch (Exception)
            {
            }

            return -1;
        }

        /// <summary>
        /// Объем элемента.
        /// Берем из параметра <see cref="BuiltInParameter.HOST_VOLUME_COMPUTED"/> у элемента.
        /// 
        /// Если где-то не был найден этот параметр, считаем объем геометрии.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static double GetVolume(Element e)
        {
            double volume = 0.0;
            // HOST_VOLUME_COMPUTED is in Revit internal units, cubic feet. The solid sum below
            // uses the same units, so both paths return comparable values.
            Parameter param = ParameterUtilsAc.GetParameter(e, BuiltInParameter.HOST_VOLUME_COMPUTED);
            if (param != null)
            {
                volume = param.AsDouble();
            }
            else
            {
                // The fallback adds up the volume of every Solid at the top level of the
                // fine-detail geometry, and then of every Solid inside each GeometryInstance's
                // symbol geometry. Nested instances deeper than one level are not entered. If no
                // geometry is found, the result stays 0.
                GeometryElement geomElement = GeometryObjectUtils.GetGeometryElement(e, null, true, false, ViewDetailLevel.Fine, null);
                if (geomElement != null && geomElement.Count() > 0)
                {
                    foreach (GeometryObject item in geomElement)
                    {
                        Solid item_solid = item as Solid;
                        if (item_solid != null)
                        {
                            volume += item_solid.Volume;
                        }
                    }

                    foreach (GeometryObject item in geomElement)
                    {
                        GeometryInstance item_instance = item as GeometryInstance;
                        if (item_instance != null && item_instance.SymbolGeometry != null && item_instance.SymbolGeometry != null)
                            foreach (GeometryObject item_geom in item_instance.SymbolGeometry)
                            {
                                Solid item_solid = item_geom as Solid;
                                if (item_solid != null)
                                {
                                    volume += item_solid.Volume;
                                }
                            }
                    }
                }
            }
            return volume;
        }

        public static double CalculateArea(Element element)
        {
            // The type is looked up once at the start because the last width-and-height fallback
            // reads it.
            Element type = GetObjectTypeAsElement(element);

            double area = 0.0;

            if (element is FamilyInstance)
            {
                if (element.Category != null)
                {
                    // Doors and windows skip all parameter lookups. Their area is the width times
                    // the height from BeamUtils. For example, 3 ft by 7 ft gives 21 square feet.
                    if (element.Category.Id.IntegerValue == ((int)BuiltInCategory.OST_Doors) |
                        element.Category.Id.IntegerValue == ((int)BuiltInCategory.OST_Windows))
                    {
                        FamilyInstance beam = element as FamilyInstance;

                        double width = 0.0;
                        double height = 0.0;

                        BeamUtils.GetWidthAndHeight(beam, ref width, ref height);

                        double areaValue = width * height;

                        area = areaValue;
                        return area;
                    }
                }
            }

            // The fallbacks are tried in order, and the first parameter that exists wins, even if
            // its value is 0. The order is HOST_AREA_COMPUTED, ROOM_AREA, CEILING_AREA, and then
            // the product of FAMILY_WIDTH_PARAM and FAMILY_HEIGHT_PARAM on the element and then on
            // its type.
            Parameter param = ParameterUtilsAc.GetParameter(element, BuiltInParameter.HOST_AREA_COMPUTED);
            if (param != null)
            {
                area = param.AsDouble();
            }
            else
            {
                param = ParameterUtilsAc.GetParameter(element, BuiltInParameter.ROOM_AREA);
                if (param != null)
                {
                    area = param.AsDouble();
                }
                else
                {
                    param = ParameterUtilsAc.GetParameter(element, BuiltInParameter.CEILING_AREA);
                    if (param != null)
                    {
                        area = param.AsDouble();
                    }
                    else
                    {
                        Parameter widthParam = ParameterUtilsAc.GetParameter(element, BuiltInParameter.FAMILY_WIDTH_PARAM);
                        Parameter heightParam = ParameterUtilsAc.GetParameter(element, BuiltInParameter.FAMILY_HEIGHT_PARAM);

                        // Both width and height must be present on the same element. If the
                        // instance has only one of them, the type is tried for both. If neither
                        // source has both, the area stays 0.
                        if (widthParam != null && heightParam != null)
                        {
                            area = widthParam.AsDouble() * heightParam.AsDouble();
                        }
                        else if (type != null)
                        {
                            widthParam = ParameterUtilsAc.GetParameter(type, BuiltInParameter.FAMILY_WIDTH_PARAM);
                            heightParam = ParameterUtilsAc.GetParameter(type, BuiltInParameter.FAMILY_HEIGHT_PARAM);

                            if (widthParam != null && heightParam != null)
                            {
                                area = widthParam.AsDouble() * heightParam.AsDouble();
                            }
                        }
                    }
                }
            }
            return area;
        }

        #endregion Category

        #endregion Element type

        #region Material

        #region Compound Structure

        /// <summary>
        /// Получить составную структуру материалов элемента (например Стена, Полы перекрытия)
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static CompoundStructure GetCompoundStructure(Element element)
        {
            try
            {
                // RoofBase, Wall and Floor are checked in that order, each through its typed type
                // property. Floor derives from CeilingAndFloor in the Revit API, so it must be
                // tested before the general CeilingAndFloor branch, which has to resolve the type
                // generically. Any other element, or any exception, gives null.
                RoofBase roof = element as RoofBase;

                if (roof != null)
                {
                    return roof.RoofType.GetCompoundStructure();
                }

                Wall wall = element as Wall;
                if (wall != null)
                {
                    return wall.WallType.GetCompoundStructure();
                }

                Floor floor = element as Floor;
                if (floor != null)
                {
                    return floor.FloorType.GetCompoundStructure();
                }

                CeilingAndFloor caf = element as CeilingAndFloor;
                if (caf != null)
                {
                    HostObjAttributes caType = GetObjectTypeAsElementType(element) as HostObjAttributes;
                    if (caType != null)
                        return caType.GetCompoundStructure();
                }
            }
            catch (Exception)
            {
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Goes through the compound structure layers in order and keeps the last layer whose
        /// material id resolves to a Material. With first set to true, it stops at the first such
        /// layer. Layers with no valid material are skipped, and null is returned when no layer has
        /// one or there is no compound structure.
        /// </summary>
        public static Material GetMaterialFromCompoundStructure(Element element, bool first)
        {
            Material mtl = null;
            CompoundStructure cs = GetCompoundStructure(element);

            if (cs != null)
            {
                var layers = cs.GetLayers();
                if (layers != null)
                {
                    foreach (var item in layers)
                    {
                        var layer = item;
                        Element e = CollectorUtils.GetElement(element.Document, layer.MaterialId.IntegerValue);
                        if (e is Material)
                        {
                            mtl = e as Material;
                            if (first)
                                break;
                        }
                    }
                }
            }

            return mtl;
        }

        public static string GetFaceMaterialName(this Face face, Document document) => GetFaceMaterialName(document, face);

        public static string GetFaceMaterialName(Document document, Face face)
        {
            try
            {
                // Face.MaterialElementId is looked up in the document that is passed in, which
                // must be the document the face's geometry came from. A missing element or an
                // exception gives "".
                Element matElement = CollectorUtils.GetElement(document, face.MaterialElementId);
                if (matElement == null)
                    return "";
                return matElement.Name;
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static Material GetFaceMaterial(Document document, Face face)
        {
            try
            {
                Element matElement = CollectorUtils.GetElement(document, face.MaterialElementId);

                // Returns the face's material only when the id resolves to a Material. Any other
                // element, or an exception, gives null.
                if (matElement != null && matElement is Material)
                    return matElement as Material;
            }
            catch (Exception)
            {
            }

            return null;
        }

        #endregion Material

        public static bool CheckIfChangeTypeIsAvailable(List<Element> selectedElements)
        {
            // Returns false at the first element that is not a FamilyInstance or that cannot have
            // a type assigned. An empty list returns true.
            foreach (Element item in selectedElements)
            {
                if (item is FamilyInstance)
                {
                    FamilyInstance familyInstance = item as FamilyInstance;
                    if (!familyInstance.CanHaveTypeAssigned())
                        return false;
                }
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Sorts the selection into two lists: family instances that can take a type go into the
        /// returned list, and everything else goes into invalidChangeTypeElements. That list is
        /// created when null and otherwise appended to. If an exception occurs partway, both lists
        /// keep what was added before it.
        /// </summary>
        public static List<Element> CheckIfChangeTypeIsAvailable(List<Element> selectedElements, ref List<Element> invalidChangeTypeElements)
        {
            List<Element> validChangeTypeElements = new List<Element>();

            if (invalidChangeTypeElements == null)
                invalidChangeTypeElements = new List<Element>();

            try
            {
                foreach (Element item in selectedElements)
                {
                    if (item is FamilyInstance)
                    {
                        FamilyInstance familyInstance = item as FamilyInstance;
                        if (familyInstance != null && familyInstance.CanHaveTypeAssigned())
                        {
                            validChangeTypeElements.Add(familyInstance);
                        }
                        else
                        {
                            invalidChangeTypeElements.Add(familyInstance);
                        }
                    }
                    else
                    {
                        invalidChangeTypeElements.Add(item);
                    }
                }
            }
            catch
            {
            }

            return validChangeTypeElements;
        }

        /// <summary>
        /// Succeeds only when every element is a FamilyInstance that can take a type and all of
        /// them belong to one family. That family is returned through fam. An empty list gives true
        /// with fam null. A family mismatch returns false but leaves fam set to the first family,
        /// so callers should read fam only after a true result.
        /// </summary>
        public static bool CheckIfChangeTypeIsAvailable(List<Element> selectedElements, out Family fam)
        {
            try
            {
                fam = null;
                foreach (Element item in selectedElements)
                {
                    if (item is FamilyInstance)
                    {
                        FamilyInstance familyInstance = item as FamilyInstance;
                        if (!familyInstance.CanHaveTypeAssigned())
                            return false;

                        if (familyInstance != null)
                        {
                            if (fam == null)
                                fam = familyInstance.Symbol.Family; //For only checking if all family = first family loaded
                            else if (fam.Id != familyInstance.Symbol.Family.Id)
                            {
                                return false;
                            }
                        }
                    }
                    else
                        return false;
                }
                return true;
            }
            catch
            {
                fam = null;
                return false;
            }
        }

        /// <summary>
        /// Изменить тип элемента
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="element"></param>
        /// <param name="elementId"></param>
        /// <returns></returns>
        public static ElementId ChangeTypeId<T>(ref T element, ElementId elementId) where T : Element
        {
            try
            {
                Document doc = element.Document;
                // Element.ChangeTypeId returns an id. When that id is not -1, the caller's
                // reference is replaced by the element at that id. The cast to T gives null if
                // that element is not a T. Any exception gives null and leaves the reference as it
                // was.
                ElementId outId = element.ChangeTypeId(elementId);

                if (outId.IntegerValue != -1)
                {
                    element = CollectorUtils.GetElement(doc, outId) as T;
                }
                return outId;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Изменить тип элемента. Способ для exception в диалоге
        /// </summary>
        /// <param name="element"></param>
        /// <param name="elementId"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public static ElementId ChangeTypeId(ref Element element, ElementId elementId, ref bool error)
        {
            try
            {
                Document doc = element.Document;
                // The control flow matches the generic version, except that a failure also sets
                // error to true. The flag is only ever set and never reset here, so it must start
                // as false.
                ElementId outId = element.ChangeTypeId(elementId);

                if (outId.IntegerValue != -1)
                {
                    element = CollectorUtils.GetElement(doc, outId);
                }
                return outId;
            }
            catch (Exception)
            {
                error = true;
            }

            return null;
        }


        public static string GetElementUniqueId(Element element)
        {
            try
            {
                // Any exception, including one from a null element, gives null.
                return element.UniqueId;
            }
            catch (Exception)
            {
            }

            return null;
        }

        #region System

        public static Material GetPipeTypeMaterial(PipeType pipeType)
        {
            Material material = null;
            try
            {
                if (pipeType != null)
                {
                    // The material id comes from the type's RBS_PIPE_MATERIAL_PARAM. A null type,
                    // an id that does not resolve to a Material, or an exception gives null.
                    ElementId materialId = ParameterUtilsAc.GetParameterValueAsElementId(pipeType, BuiltInParameter.RBS_PIPE_MATERIAL_PARAM);
                    if (materialId != null)
                        material = CollectorUtils.GetElement(pipeType.Document, materialId) as Material;
                }
            }
            catch
            {
            }
            
            return material;
        }

        public static ElementSet GetCopings(FamilyInstance familyInstance)
        {
            // The set is created only when the first coping resolves. The method therefore returns
            // null, not an empty set, when the instance has no copings or none of them can be
            // found.
            ElementSet retElemSet = null;

            try
            {
                if (familyInstance != null)
                {
                    ICollection<ElementId> copings = familyInstance.GetCopingIds();
                    if (copings != null && copings.Count > 0)
                    {
                        foreach (ElementId item in copings)
                        {
                            if (item != null)
                            {
                                Element coping = CollectorUtils.GetElement(familyInstance.Document, item);
                                if (coping != null)
                                {
                                    if (retElemSet == null)
                                        retElemSet = new ElementSet();
                                    retElemSet.Insert(coping);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return retElemSet;
        }

        public static string GetSystemTypeName(Element element)
        {
            string systemName = string.Empty;
            try
            {
                if (element != null)
                {
                    // Tries the duct system type parameter, then the piping one, then the
                    // electrical circuit type, and uses the first that gives a non-null value.
                    // Only an ElementId value is resolved. The result is that element's Name, or
                    // "" when none applies.
                    object connSystemId = ParameterUtilsAc.GetParameterValue(element, BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM);
                    if (connSystemId == null)
                        connSystemId = ParameterUtilsAc.GetParameterValue(element, BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM);
                    if (connSystemId == null)
                        connSystemId = ParameterUtilsAc.GetParameterValue(element, BuiltInParameter.RBS_ELEC_CIRCUIT_TYPE);
                    if (connSystemId != null && connSystemId is ElementId)
                    {
                        try
                        {
                            Element elem = CollectorUtils.GetElement(element.Document, connSystemId as ElementId);
                            if (elem != null) systemName = elem.Name;
                        }
                        catch { }
                    }
                }
            }
            catch
            { }

            return systemName;
        }
        #endregion

        #region TypeFamily


        public static FamilySymbol GetSymbol(Family family, string symbolName)
        {
            // Compares Name with case-sensitive ordinal equality and returns the first match. A
            // null family or no match gives null.
            var symbols = ElementInfoUtils.Symbols(family);
            if (!CollectionUtils.IsNullOrEmptyIList(symbols))
            {
                foreach (var symb in symbols)
                {
                    if (symb.Name == symbolName) return symb;
                }
            }
            return null;
        }

        public static List<FamilySymbol> Symbols(this Family family)
        {
            List<FamilySymbol> symbols = new List<FamilySymbol>();
            try
            {
                if (family != null)
                {
                    // Collects every symbol id that is valid and resolves to a FamilySymbol, in
                    // the order the family reports them. A null family, no ids or an exception
                    // gives an empty list, so callers never receive null.
                    var ids = family.GetFamilySymbolIds();
                    if (!CollectionUtils.IsNullOrEmpty(ids))
                    {
                        foreach (var item in ids)
                        {
                            if (item != ElementId.InvalidElementId)
                            {
                                FamilySymbol fs = CollectorUtils.GetElement(family.Document, item) as FamilySymbol;
                                if (fs != null)
                                    symbols.Add(fs);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return symbols;
        }
        #endregion
    }
}
