/*
 * Prepares a title-block configuration for display by keeping the configuration and building the
 * sorted list of title-block types offered for it. Each entry is named by family and type, and one
 * extra entry with InvalidElementId stands for having no title block.
 */
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM
{
    public class AssemblyViewSheetConfigItemVM
    {
        private AssemblyViewSheetConfigItem _config;
        private List<ElementIdAndName> _allTitleBlocks = new List<ElementIdAndName>();

        public AssemblyViewSheetConfigItem Config {
            get => _config;
            set => _config = value;
        }
        public List<ElementIdAndName> AllTitleBlocks {
            get => _allTitleBlocks;
            set => _allTitleBlocks = value;
        }
        public AssemblyViewSheetConfigItemVM(Document doc, AssemblyViewSheetConfigItem config)
        {
            _config = config;

            try
            {
                config.GetTitleBlockId(doc);

                var allTitleBlocks = AssemblyViewSheetConfigItem.GetTitleBlocksFamilySymbols(doc);
                // The list stays empty, without even the no-title-block entry, when the document
                // is null or has no title-block types. An exception keeps the entries added so
                // far, unsorted.
                if (doc != null && allTitleBlocks != null && allTitleBlocks.Count > 0)
                {
                    foreach (var allTitleBlock in allTitleBlocks)
                    {
                        if (allTitleBlock != null)
                        {
                            AllTitleBlocks.Add(new ElementIdAndName(allTitleBlock, ElementInfoUtils.GetFamilyAndTypeName));
                        }
                    }

                    // InvalidElementId marks this entry as the choice for no title block; it is
                    // sorted by its label along with the real types.
                    AllTitleBlocks.Add(new ElementIdAndName(Autodesk.Revit.DB.ElementId.InvalidElementId, Ac.Mui.Localization.GetString("globalListItemNoTitleblock", "-- No Titleblock --")));
                    AllTitleBlocks = AllTitleBlocks.OrderBy(x => x.Name).ToList();
                }
            }
            catch { }
        }
    }
}
