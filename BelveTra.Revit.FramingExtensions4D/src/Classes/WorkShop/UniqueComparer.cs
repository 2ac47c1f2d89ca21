/*
 * Decides whether a Revit view, or a view configuration item, corresponds to another one, so
 * existing assembly views and sheets can be matched against configured or template views. The
 * static IsFramingTool flag chooses between two modes: when set, list lookups go to
 * FramingAssemblyUtils and most comparisons also require equal LayerType. A comparison combines
 * the view type, the view template name (names are compared across documents), the extended data
 * read through AssemblyViewInfo.GetPersisted and the view number. Sheets without a template fall
 * back to sheet number prefix and postfix, or to the view name. Many comparisons catch every
 * exception and return false, or an empty template name, instead of throwing.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    public static class UniqueComparer
    {
        /// <summary>
        /// Shared mode switch read by the lookup and comparison methods below; it must be set
        /// before they are called, because one assignment changes how every later match is made.
        /// </summary>
        public static bool IsFramingTool = false;

        /// <summary>
        /// Returns the first view in the list that matches the template-sheet view, or null when
        /// none does, since List.Find returns the default value. Outside framing mode this uses the
        /// view-to-view IsEqual overload.
        /// </summary>
        public static T GetEqualView<T>(this List<T> sheetViews, T viewOnTemplateSheet) where T : View
        {
            if (IsFramingTool)
            {
                return FramingAssemblyUtils.FindFramingViewEqualToView(sheetViews, viewOnTemplateSheet);
            }
            else
            {
                return sheetViews.Find(x => IsEqual(viewOnTemplateSheet, x));

            }

        }
        /// <summary>
        /// Same lookup as above, but each view is matched against a configuration item through
        /// IsEqual(IViewConfigItem, View).
        /// </summary>
        public static View GetEqualView(List<View> sheetViews, IViewConfigItem configItem)
        {
            if (IsFramingTool)
            {
                return FramingAssemblyUtils.FindFramingViewEqualToConfig(sheetViews, configItem);
            }
            else
            {
                return sheetViews.Find(x => IsEqual(configItem,x));

            }

        }

        /// <summary>
        /// Wraps the private config-to-config IsEqual in the sheet-duplicate rule below.
        /// </summary>
        public static Func<IViewConfigItem, IViewConfigItem, Document, bool> GetComparer()
        {
            return UniqueComparer.GetComparerWithNoDuplicateSheetNames(IsEqual);
        }

        public static Func<IViewConfigItem, IViewConfigItem, Document, bool> GetComparerWithNoDuplicateSheetNames(Func<IViewConfigItem, IViewConfigItem, Document, bool> defaultComparer)
        {

            // The extra clause makes any two Sheet items count as duplicates whenever x has a
            // blank prefix and a blank postfix, even if their templates or view numbers differ.
            // Only x's prefix and postfix are checked, so swapping the arguments can change the
            // result.
            return (x, y, z) => defaultComparer(x, y, z) || (x.AssemblieViewType == y.AssemblieViewType && x.AssemblieViewType == RevitAssemblyViewType.Sheet && IsSheetNumberPrefixAndPostfixEmpty(x));
        }

        /// <summary>
        /// Only sheet config items can qualify, and whitespace-only text counts as empty. Every
        /// other item type returns false.
        /// </summary>
        public static bool IsSheetNumberPrefixAndPostfixEmpty(IViewConfigItem x)
        {
            if (x is AssemblyViewSheetConfigItem assemblyViewSheetItem)
            {
                bool resPostfixEmpty = string.IsNullOrWhiteSpace(assemblyViewSheetItem.SheetNumberPostfix);
                bool resPrefixEmpty = string.IsNullOrWhiteSpace(assemblyViewSheetItem.SheetNumberPrefix);

                return resPostfixEmpty & resPrefixEmpty;
            }
            return false;
        }
        public static bool IsNoTemplateAndSheetNumberPrefixAndPostfixEmpty(AssemblyViewConfigItem x)
        {
            // True only when the item's template id equals InvalidElementId, meaning no template
            // is assigned, and the sheet prefix and postfix are blank.
            return x?.ViewTemplate?.ViewTemplateId == ElementId.InvalidElementId && IsSheetNumberPrefixAndPostfixEmpty(x);
        }

        /// <summary>
        /// Both infos must be present. Unlike the other comparisons, LayerType is always compared
        /// here, whatever IsFramingTool is set to.
        /// </summary>
        internal static bool IsEqualFraming(ExtendedData.AssemblyViewInfo infoFirst, ExtendedData.AssemblyViewInfo infoSecond, View v0, View v1)
        {
            if (infoFirst != null && infoSecond != null)
            {
                return infoFirst.AssemblieViewType == infoSecond.AssemblieViewType &&
                    infoFirst.LayerType == infoSecond.LayerType
                    && IsExtendedDatasTemplatesEqual(infoFirst, infoSecond, v0, v1) &&
                    IsViewNumbersEqual(infoFirst, infoSecond);
            }
            return false;
        }

        public static bool IsEqual(IViewConfigItem x, View v)
        {
            // The view type is derived from the view itself. If that lookup throws, the view
            // simply does not match.
            RevitAssemblyViewType viewType;
            try
            {
                viewType = AssemblyViewConfigItem.GetViewType(v);
                return IsEqual(x, v, viewType);
            }
            catch { }
            return false;

        }

        /// <summary>
        /// An Invalid view type never matches. Schedules are matched by the template recorded in
        /// their extended data. Other views must carry the same template name as the config. A
        /// sheet whose config names a template matches at once, while a sheet with no template on
        /// either side needs its sheet number or name to match. A non-sheet view also needs an
        /// equal view number, and in framing mode an equal LayerType.
        /// </summary>
        private static bool IsEqual(IViewConfigItem x, View v, RevitAssemblyViewType viewType)
        {
            try
            {
                if (viewType != RevitAssemblyViewType.Invalid && x.AssemblieViewType == viewType)
                {


                    // Sheet templates are formatted as "SheetNumber - Name" on both sides. For
                    // example, a template sheet numbered T1 and named Base gives "T1 - Base", so
                    // both names stay comparable. An empty string means no template resolved.
                    string templateOnViewName = GetTemplateName(v);
                    string configTemplateName = GetTemplateName(x, v.Document);

                    if (AssemblyViewTypeUtiltes.IsSchedule(x.AssemblieViewType))
                    {
                        // A schedule without extended data skips the branches below and ends in
                        // false.
                        ExtendedData.AssemblyViewInfo viewInfo = ExtendedData.AssemblyViewInfo.GetPersisted(v);
                        if (viewInfo != null)
                        {
                            // The full template list is passed so the name stored in the extended
                            // data can be resolved within this document.
                            string infoTemplateName = viewInfo.GetViewTemplateName(v.Document, GetAllViewTemplates(v.Document));
                            if (configTemplateName == infoTemplateName)
                            {
                                if (IsViewNumbersEqual(viewInfo, x))
                                {
                                    if (IsFramingTool)
                                    {
                                        return x.LayerType == viewInfo.LayerType;
                                    }
                                    return true;
                                }
                            }
                            return false;
                        }
                    }
                    else if (configTemplateName == templateOnViewName)
                    {
                        if (v is ViewSheet)
                        {
                            // With no template on either side there is nothing else to tell sheets
                            // apart, so the sheet number or the view name has to match.
                            if (string.IsNullOrWhiteSpace(configTemplateName))
                            {
                                if (IsViewSheetsEqual(x, v))
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                return true;
                            }
                        }
                        else
                        {
                            ExtendedData.AssemblyViewInfo viewInfo = ExtendedData.AssemblyViewInfo.GetPersisted(v);
                            // When the view has no extended data, viewInfo is null and the
                            // view-number check returns false.
                            if (IsViewNumbersEqual(viewInfo, x))
                            {
                                if (IsFramingTool)
                                {
                                    if (viewInfo != null)
                                    {
                                        return x.LayerType == viewInfo.LayerType;
                                    }
                                    return false;
                                }
                                return true;
                            }
                        }
                    }
                    else if (v is ViewSheet)
                    {
                        // This covers a sheet that resolves no template name, not even from its
                        // extended data, while the config names one. It is then matched by sheet
                        // number or view name instead of by template.
                        if (string.IsNullOrWhiteSpace(templateOnViewName) && !string.IsNullOrWhiteSpace(configTemplateName))
                        {
                            if (IsViewSheetsEqual(x, v))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch { }
            return false;
        }

        private static List<ElementAndIdAndName> GetAllViewTemplates(Document document)
        {
            return AssemblyViewConfig.InitAllViewTemplates(document);
        }

        /// <summary>
        /// For sheet config items, the sheet number must start with the prefix and end with the
        /// postfix. For example, prefix "A-" and postfix "-01" match sheet "A-12-01". Empty strings
        /// match any number. Other item types, or any exception during the cast or the string
        /// checks, fall back to comparing the view name with the config's ViewName.
        /// </summary>
        private static bool IsViewSheetsEqual(IViewConfigItem x, View v)
        {
            try
            {
                if (x is AssemblyViewSheetConfigItem)
                {
                    AssemblyViewSheetConfigItem configSheet = x as AssemblyViewSheetConfigItem;

                    bool resPostfixEquality = (v as ViewSheet).SheetNumber.EndsWith(configSheet.SheetNumberPostfix);
                    bool resPrefixEquality = (v as ViewSheet).SheetNumber.StartsWith(configSheet.SheetNumberPrefix);
                    return resPostfixEquality & resPrefixEquality;
                }
            }
            catch { }
            return v.GetViewName() == x.ViewName;
        }

        /// <summary>
        /// Compares two configuration items. The schedule and non-schedule branches apply the same
        /// test, because both template names come from the items themselves: same type, same
        /// template name, same view number, and, in framing mode, the same LayerType.
        /// </summary>
        private static bool IsEqual(IViewConfigItem x, IViewConfigItem y, Document doc)
        {
            try
            {
                if (x.AssemblieViewType != RevitAssemblyViewType.Invalid && x.AssemblieViewType == y.AssemblieViewType)
                {
                    // Although this variable is named for a view, here it holds x's configured
                    // template name.
                    string templateOnViewName = GetTemplateName(x, doc);
                    string configTemplateName;
                    if (AssemblyViewTypeUtiltes.IsSchedule(x.AssemblieViewType))
                    {
                        configTemplateName = GetTemplateName(y, doc);
                        if (templateOnViewName == configTemplateName)
                        {
                            if (IsViewNumbersEqual(x, y))
                            {
                                if (IsFramingTool)
                                {
                                    return x.LayerType == y.LayerType;
                                }
                                return true;
                            }
                        }
                        return false;
                    }
                    configTemplateName = GetTemplateName(y, doc);
                    if (templateOnViewName == configTemplateName)
                    {
                        if (IsViewNumbersEqual(x, y))
                        {
                            if (IsFramingTool)
                            {
                                return x.LayerType == y.LayerType;
                            }
                            return true;
                        }
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// View types come from each view's extended data. If either view has none, the result is
        /// false, either through the caught null access in the view-number check or through a type
        /// mismatch. LayerType is not compared here.
        /// </summary>
        public static bool IsEqual(View v0, View v1)
        {
            try
            {
                // compared by extended data
                //compared by templates
                ExtendedData.AssemblyViewInfo inf0 = ExtendedData.AssemblyViewInfo.GetPersisted(v0);
                ExtendedData.AssemblyViewInfo inf1 = ExtendedData.AssemblyViewInfo.GetPersisted(v1);

                RevitAssemblyViewType viewType0 = AssemblyViewConfigItem.GetViewType(inf0);
                RevitAssemblyViewType viewType1 = AssemblyViewConfigItem.GetViewType(inf1);

                if (viewType0 == viewType1)
                {
                    if (IsViewNumbersEqual(inf0, inf1))
                    {
                        if (IsViewTemplatesOfViewsEqual(v0, v1))
                        {
                            return true;
                        }
                    }
                }

            }
            catch { }
            return false;

        }

        /// <summary>
        /// Within one document, template ids are compared directly. Across documents, ids differ
        /// even for the same template, so two views with no template count as equal, and otherwise
        /// the template elements are looked up in their own documents and compared by name. If
        /// either lookup yields nothing, the result is false.
        /// </summary>
        public static bool IsViewTemplatesOfViewsEqual(View v0, View v1)
        {
            try
            {
                if (v0.Document.IsDocumentsEqual(v1.Document))
                {
                    return v0.ViewTemplateId == v1.ViewTemplateId;
                }
                else
                {
                    if ((v0.ViewTemplateId == ElementId.InvalidElementId) && (v1.ViewTemplateId == ElementId.InvalidElementId))
                    {
                        return true;
                    }
                    Element g = CollectorUtils.GetElement(v0.Document, v0.ViewTemplateId);
                    Element g1 = CollectorUtils.GetElement(v1.Document, v1.ViewTemplateId);
                    if (g != null && g1 != null)
                    {
                        if (g.Name == g1.Name)
                            return true;
                    }
                }
            }
            catch { }
            return false;
        }


        /// <summary>
        /// Stricter than IsEqual(View, View): both views must have extended data, and the views'
        /// own templates and the templates recorded in their extended data must both match before
        /// view numbers and, in framing mode, LayerType are checked.
        /// </summary>
        public static bool IsEqualExtendedData(View v0, View v1)
        {
            try
            {
                // compared by extended data
                //compared by templates
                ExtendedData.AssemblyViewInfo info0 = ExtendedData.AssemblyViewInfo.GetPersisted(v0);
                ExtendedData.AssemblyViewInfo info1 = ExtendedData.AssemblyViewInfo.GetPersisted(v1);
                if (info0 != null && info1 != null)
                {
                    if (info0.AssemblieViewType == info1.AssemblieViewType)
                    {
                        if (IsViewTemplatesOfViewsEqual(v0, v1))
                        {
                            if (IsExtendedDatasTemplatesEqual(info0, info1, v0, v1))
                            {
                                if (IsViewNumbersEqual(info0, info1))
                                {
                                    if (IsFramingTool)
                                    {
                                        return info0.LayerType == info1.LayerType;
                                    }

                                    return true;
                                }
                            }
                            return false;
                        }

                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// The template id is stored in the extended data as an integer, so it is compared with
        /// IntegerValue. A name comparison happens only when the views come from different
        /// documents and both ids are set. Every other case, including null views or one unset id,
        /// falls back to raw id equality, so two unset ids match.
        /// </summary>
        private static bool IsExtendedDatasTemplatesEqual(ExtendedData.AssemblyViewInfo info0, ExtendedData.AssemblyViewInfo info1, View v0, View v1)
        {
            if (v0 != null && v1 != null)
            {
                if (!v0.Document.IsDocumentsEqual(v1.Document))
                {
                    if (info0.ViewTemplateId != ElementId.InvalidElementId.IntegerValue &&
                    info1.ViewTemplateId != ElementId.InvalidElementId.IntegerValue)
                    {
                        Element g = CollectorUtils.GetElement(v0.Document, info0.ViewTemplateId);
                        Element g1 = CollectorUtils.GetElement(v1.Document, info1.ViewTemplateId);
                        return g != null && g1 != null && g.Name == g1.Name;
                    }
                }
            }

            return info0.ViewTemplateId == info1.ViewTemplateId;
        }
        /// <summary>
        /// For Sheet items, the sheet template from SheetTemplateDecorator replaces the template
        /// resolved from ViewTemplate. A missing ViewTemplate, an unresolved element or any
        /// exception yields "".
        /// </summary>
        private static string GetTemplateName(IViewConfigItem x, Document doc)
        {
            try
            {
                if (x.ViewTemplate != null)
                {
                    Element g = x.ViewTemplate.GetViewTemplate(doc);
                    if (x.AssemblieViewType == RevitAssemblyViewType.Sheet)
                    {
                        g = Classes.WorkShop.SmartAssemblies.SheetTemplateDecorator.GetSheetTemplate(x, doc);
                    }
                    if (g != null)
                    {
                        if (g is ViewSheet)
                        {
                            return (g as ViewSheet).SheetNumber + " - " + g.Name;
                        }
                        return g.Name;
                    }
                }
            }
            catch { }
            return "";
        }

        /// <summary>
        /// A view's own template takes precedence. A sheet without one falls back to the template
        /// id stored in its extended data. The result is "" when nothing resolves or an exception
        /// is thrown, for example when the sheet has no extended data.
        /// </summary>
        private static string GetTemplateName(View v)
        {

            try
            {
                if (v.ViewTemplateId != ElementId.InvalidElementId)
                {
                    Element g = CollectorUtils.GetElement(v.Document, v.ViewTemplateId);
                    if (g is ViewSheet)
                    {
                        return (g as ViewSheet).SheetNumber + " - " + g.Name;
                    }
                    return g.Name;
                }
                else
                {
                    if (v is ViewSheet)
                    {
                        ViewSheet viewSheetTemplate = CollectorUtils.GetElement(v.Document, ExtendedData.AssemblyViewInfo.GetPersisted(v).ViewTemplateId) as ViewSheet;
                        if (viewSheetTemplate != null)
                        {
                            return viewSheetTemplate.SheetNumber + " - " + viewSheetTemplate.Name;
                        }
                    }
                }
            }
            catch { }
            return "";
        }

        /// <summary>
        /// Compares the config items stored in each view's extended data. A missing item on either
        /// side means the views do not match.
        /// </summary>
        private static bool IsViewNumbersEqual(ExtendedData.AssemblyViewInfo infoFirst, ExtendedData.AssemblyViewInfo infoSecond)
        {
            if (infoFirst.AssemblyViewConfigItem != null && infoSecond.AssemblyViewConfigItem != null)
            {
                return IsViewNumbersEqual(infoFirst.AssemblyViewConfigItem, infoSecond.AssemblyViewConfigItem);
            }
            return false;
        }
        /// <summary>
        /// Null-safe on the info, so views without extended data simply return false.
        /// </summary>
        private static bool IsViewNumbersEqual(ExtendedData.AssemblyViewInfo infoFirst, IViewConfigItem configItemSecond)
        {
            if (infoFirst?.AssemblyViewConfigItem != null && configItemSecond != null)
            {
                return IsViewNumbersEqual(infoFirst.AssemblyViewConfigItem, configItemSecond);
            }
            return false;
        }
        /// <summary>
        /// A null item on either side returns false, even when both are null.
        /// </summary>
        private static bool IsViewNumbersEqual(IViewConfigItem configItemFirst, IViewConfigItem configItemSecond)
        {
            if (configItemFirst != null && configItemSecond != null)
            {
                return configItemFirst.ViewNumber == configItemSecond.ViewNumber;
            }
            return false;
        }
    }

}
