using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    /// <summary>
    /// The sheet of a Smart Assemblies workshop configuration: its title block (found again by
    /// UID, then by name, then by id) and the prefix and postfix of its sheet number.
    /// </summary>
    public class AssemblyViewSheetConfigItem : AssemblyViewConfigItem
    {
        public string TitleBlockUID { get; set; } = "";

        public int TitleBlockID { get; set; } = -1;

        public string TitleBlockName { get; set; } = "";

        public string TitleBlockFamilyName { get; set; } = "";

        public string SheetNumberPrefix { get; set; } = "";

        public string SheetNumberPostfix { get; set; } = "";

        public string TitleBlockFullName => string.IsNullOrWhiteSpace(TitleBlockFamilyName) ? TitleBlockName : TitleBlockFamilyName + " : " + TitleBlockName;

        public AssemblyViewSheetConfigItem()
        {
        }

        public AssemblyViewSheetConfigItem(ViewSheet templateSheet, RevitAssemblyViewType viewType, bool createView, string viewName,
            Document doc, FamilySymbol titleBlock = null, bool createFreeView = false)
            : base(viewType, createView, viewName, createFreeView)
        {
            SetDoc(doc);
            if (templateSheet != null)
                ViewTemplate = new ViewTemplateConfigItem(viewType, templateSheet);
            if (titleBlock != null)
                SetTitleBlock(titleBlock);
        }

        /// <summary>The sheet its template names (from the template project when there is one), or null.</summary>
        public ViewSheet GetSheetTemplate(Document doc) => SmartAssemblies.SheetTemplateDecorator.GetSheetTemplate(this, doc);

        public void SetTitleBlock(FamilySymbol titleBlock)
        {
            TitleBlockUID = titleBlock.UniqueId;
            TitleBlockID = titleBlock.Id.IntegerValue;
            TitleBlockName = titleBlock.Name;
            TitleBlockFamilyName = titleBlock.FamilyName;
        }

        /// <summary>
        /// The saved title block type of the document, or null when none matches.
        /// </summary>
        public FamilySymbol GetTitleBlockSymbol(Document doc)
        {
            if (doc == null)
                return null;
            var titleBlocks = GetTitleBlocksFamilySymbols(doc);
            return titleBlocks.FirstOrDefault(x => !string.IsNullOrEmpty(TitleBlockUID) && x.UniqueId == TitleBlockUID)
                ?? titleBlocks.FirstOrDefault(x => !string.IsNullOrWhiteSpace(TitleBlockName) && x.Name == TitleBlockName
                    && (string.IsNullOrWhiteSpace(TitleBlockFamilyName) || x.FamilyName == TitleBlockFamilyName))
                ?? titleBlocks.FirstOrDefault(x => x.Id.IntegerValue == TitleBlockID);
        }

        /// <summary>The title block types of the document.</summary>
        public static List<FamilySymbol> GetTitleBlocksFamilySymbols(Document doc)
        {
            return new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_TitleBlocks)
                .OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().ToList();
        }

        public ElementId GetTitleBlockId(Document doc)
        {
            return GetTitleBlockSymbol(doc)?.Id;
        }

        /// <summary>
        /// Numbers the sheet of an assembly: the item's prefix, the assembly's name, the item's
        /// postfix. The number is left as it is when Revit refuses it (e.g. it is taken).
        /// </summary>
        public static void SetSheetNumberStatic(ViewSheet sheet, AssemblyInstance assembly, AssemblyViewSheetConfigItem config)
        {
            try
            {
                if (sheet != null && assembly != null && config != null)
                    sheet.SheetNumber = config.SheetNumberPrefix + assembly.Name + config.SheetNumberPostfix;
            }
            catch { }
        }
    }
}
