/*
 * Holds small data carriers used with Revit: shared-parameter descriptions, text-note layout
 * values and a mutable point. SharedParameterInfo's static methods read parameters from a
 * document. In a family document they read from the FamilyManager; otherwise they read from the
 * parameter binding map. The other two static methods build on that list: one keys it by name, and
 * one looks for a real Parameter on an element of each bound category. TextNoteData and XYZPoint
 * only store values, and XYZPoint converts to and from Revit's immutable XYZ.
 */
namespace BelveTra.ElementUtils.StorageClasses
{
    using Autodesk.Revit.DB;

    using System.Collections.Generic;
    using System.Linq;
    using System;

    /// <summary>
    /// ParameterDefinition and isInstance come from the document; Categories is filled only when
    /// requested, and actualParameter only by GetExistingSharedParametersWithActualParameters.
    /// </summary>
    public class SharedParameterInfo
    {
        public Definition ParameterDefinition;

        public List<Category> Categories;

        public bool isInstance = false;

        public Parameter actualParameter = null;

        //constructor:
        public SharedParameterInfo()
        {

        }

        public SharedParameterInfo(Definition parameterDefinition, bool isInstance)
        {
            this.ParameterDefinition = parameterDefinition;
            this.isInstance = isInstance;
        }

        /// <summary>
        /// Returns null for a null document, a family with no parameters, or an exception escaping
        /// either branch's outer try.
        /// </summary>
        public static List<SharedParameterInfo> GetSharedParameterInfoDefinitions(Document document, bool includeCategoryList = false)
        {
            if (document != null)
            {
                if (document.IsFamilyDocument)
                {
                    try
                    {
                        // A family with parameters but none shared gives an empty list, while a
                        // family with zero parameters falls through to null.
                        if (document.FamilyManager.Parameters.Size > 0)
                        {
                            List<SharedParameterInfo> SharedPInfoDefinitions = new List<SharedParameterInfo>();
                            foreach (FamilyParameter parameter in document.FamilyManager.Parameters)
                            {
                                if (parameter.IsShared)
                                {
                                    SharedParameterInfo spInfo = new SharedParameterInfo(parameter.Definition, parameter.IsInstance);

                                    if(includeCategoryList)
                                    {
                                        try
                                        {
                                            // A failure reading the owner family leaves Categories
                                            // null, but the entry is still added.
                                            spInfo.Categories = new List<Category>() { document.OwnerFamily.FamilyCategory };  
                                        }
                                        catch
                                        {

                                        }
                                    }


                                    SharedPInfoDefinitions.Add(spInfo);
                                }
                            }

                            return SharedPInfoDefinitions;
                        }
                    }
                    catch { }
                }
                else
                {
                    // In a project every binding in the map becomes an entry, with no IsShared
                    // filter.
                    BindingMap bMap = document.ParameterBindings;
                    try
                    {

                        List<SharedParameterInfo> SharedPInfoDefinitions = new List<SharedParameterInfo>();
                        DefinitionBindingMapIterator iterator = null;

                        iterator = bMap.ForwardIterator();
                        while (iterator.MoveNext())
                        {
                            bool isInstance = false;
                            // Any binding that is not an InstanceBinding is recorded as
                            // type-level.
                            InstanceBinding instanceBinding = iterator.Current as InstanceBinding;
                            if (instanceBinding != null)
                            {
                                isInstance = true;
                            }
                            SharedParameterInfo spInfo = new SharedParameterInfo(iterator.Key, isInstance);
                            if(includeCategoryList)
                            {
                                try
                                {
                                    if(instanceBinding == null)
                                    {
                                        if(iterator.Current is TypeBinding typeBinding)
                                        {
                                            // Categories stays null when the binding has no
                                            // categories, so readers of spInfo.Categories must
                                            // null-check it.
                                            if(typeBinding.Categories != null && typeBinding.Categories.Size > 0)
                                            {
                                                spInfo.Categories = GeneralUtils.ConvertToList(typeBinding.Categories);
                                            }   
                                        }  
                                    }
                                    else if(instanceBinding != null)
                                    {
                                        if(instanceBinding.Categories != null && instanceBinding.Categories.Size > 0)
                                        {
                                            spInfo.Categories = GeneralUtils.ConvertToList(instanceBinding.Categories);
                                        }
                                    }
                                }
                                catch
                                { }   
                            }
                            SharedPInfoDefinitions.Add(spInfo);
                        }  

                        // Unlike the family branch, an empty binding map yields an empty list, not
                        // null.
                        return SharedPInfoDefinitions;
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Keys entries by definition name; when two entries share a name, the first one wins, and
        /// blank names are dropped. Returns null when the list is null or empty. Because keyValues
        /// is assigned before the loop, an exception mid-loop returns a partly filled dictionary.
        /// </summary>
        public static Dictionary<string, SharedParameterInfo> GetExistingSharedParameters(Document doc, bool includeCategoriesExtract)
        {
            Dictionary<string, SharedParameterInfo> keyValues = null;
            try
            {
                List<SharedParameterInfo> sharedParameterElements = GetSharedParameterInfoDefinitions(doc, includeCategoriesExtract);
                if(sharedParameterElements != null && sharedParameterElements.Count > 0)
                {
                    keyValues = new Dictionary<string, SharedParameterInfo>();
                    
                    foreach (SharedParameterInfo spInfo in sharedParameterElements)
                    {
                        if (spInfo != null && !string.IsNullOrWhiteSpace(spInfo.ParameterDefinition.Name))
                        {
                            if (!keyValues.ContainsKey(spInfo.ParameterDefinition.Name))
                            {
                                keyValues.Add(spInfo.ParameterDefinition.Name, spInfo);
                            }
                        }
                    }
                }
            }
            catch { }

            return keyValues;
        }

        /// <summary>
        /// Only entries with at least one category are searched, and only in categories that allow
        /// bound parameters. Each such entry gets the first shared Parameter with its name found on
        /// any element. Entries without a hit keep actualParameter null. The whole list is returned
        /// either way, and null is returned only when the list is null or empty or an exception
        /// escapes.
        /// </summary>
        public static List<SharedParameterInfo> GetExistingSharedParametersWithActualParameters(Document doc)
        {

            try
            {
                List<SharedParameterInfo> sharedParameterElements = GetSharedParameterInfoDefinitions(doc, true);
                if (sharedParameterElements != null && sharedParameterElements.Count > 0)
                {
                    foreach (SharedParameterInfo spInfo in sharedParameterElements)
                    {
                        if (spInfo != null && !string.IsNullOrWhiteSpace(spInfo.ParameterDefinition.Name) && spInfo.Categories != null && spInfo.Categories.Count > 0)
                        {
                            foreach (Category category in spInfo.Categories)
                            {
                                if (category.AllowsBoundParameters)
                                {
                                    try
                                    {
                                        FilteredElementCollector collector = new FilteredElementCollector(doc);
                                        // The collector is not limited to instances or types, so
                                        // both instance- and type-level parameters can be found.
                                        List<Element> elements = collector.OfCategoryId(category.Id).ToList();
                                        
                                        foreach(Element element in elements)
                                        {
                                            Parameter parameter = ParameterUtilsAc.GetParameter(element, spInfo.ParameterDefinition.Name);
                                            if(parameter != null && parameter.IsShared)
                                            {
                                                spInfo.actualParameter = parameter;
                                                break;
                                            }
                                        }
                                        // The inner break only leaves the element loop; this check
                                        // also leaves the category loop, so the first match found
                                        // is kept.
                                        if(spInfo.actualParameter != null)
                                        {
                                            break;
                                        }
                                        
                                    }
                                    catch{ }
                                }
                            }
                        }
                    }
                    return sharedParameterElements;
                }
            }
            catch { }

            return null;
        }
    }

    /// <summary>
    /// All values are set by the constructor except LinesCount, which stays 1 unless changed
    /// afterwards.
    /// </summary>
    public class TextNoteData
    {
        public TextNote TextNoteElement = null;
        public string Text = string.Empty;

        public double Width = 0.0;

        public double WidthFor2015 = 0.0;

        public XYZ Origin = null;

        public XYZ CenterOrigin = null;

        public double IntendDistance = 0.0;

        public TextAlignFlags AlignFlag = TextAlignFlags.TEF_ALIGN_MIDDLE;

        public int LinesCount = 1;

        public bool Rewraped = true;

        public TextNoteData(TextNote textNote, string text, double width, double widthFor2015, XYZ origin, XYZ centerOrigin, TextAlignFlags alignFlag,  double intendDistance,
            bool rewraped)
        {
            this.TextNoteElement = textNote;
            this.Text = text;
            this.Width = width;
            this.WidthFor2015 = widthFor2015;
            this.Origin = origin;
            this.CenterOrigin = centerOrigin;
            this.AlignFlag = alignFlag;
            this.IntendDistance = intendDistance;
            this.Rewraped = rewraped;
        }
    }

    /// <summary>
    /// wrap to mantain XYZ
    /// </summary>
    public class XYZPoint
    {
        /// <summary>
        /// Public mutable doubles, unlike Revit's immutable XYZ, so the point can be shifted in
        /// place.
        /// </summary>
        public double X;
        public double Y;
        public double Z;

        /// <summary>
        /// Builds a new XYZ on each access, so it reflects the current X, Y and Z, but a returned
        /// XYZ does not follow later edits.
        /// </summary>
        public XYZ XYZ { get { return GetXYZ();} }
        public XYZPoint()
        {

        }

        public XYZPoint(XYZ xyz)
        {
            // A null xyz gives the origin (0, 0, 0) instead of throwing.
            X = xyz == null ? 0 : xyz.X;
            Y = xyz == null ? 0 : xyz.Y;
            Z = xyz == null ? 0 : xyz.Z;
        }

        public XYZPoint(double x, double y, double z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public XYZ GetXYZ()
        {
            return new XYZ(this.X, this.Y, this.Z);
        }

        /// <summary>
        /// Keeps X and Y and replaces Z; for example, the point (1, 2, 3) with z = 0 gives (1, 2,
        /// 0), and the point itself is unchanged.
        /// </summary>
        public XYZ GetXYZWithZ(double z)
        {
            return new XYZ(this.X, this.Y, z);
        }

        /// <summary>
        /// Adds the vector component-wise in place; for example, (1, 2, 3) plus (0.5, 0, -1)
        /// becomes (1.5, 2, 2), and a null vector leaves the point unchanged.
        /// </summary>
        public void AddTranslationVec(XYZPoint transaltionVec)
        {
            if (transaltionVec != null)
            {    
                this.X += transaltionVec.X;
                this.Y += transaltionVec.Y;
                this.Z += transaltionVec.Z;
            }
        }
    }
}
