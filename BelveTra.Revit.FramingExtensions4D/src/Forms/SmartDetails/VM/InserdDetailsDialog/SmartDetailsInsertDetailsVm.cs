/*
 * Holds the counts shown by the insert-details dialog for the current selection: the total, the
 * number of elements with an empty mark, the current category and the count for each category.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using Ac.Mui;
using System.Collections.Generic;
using System.Text;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.InserdDetailsDialog
{
    public class CatageoryNameAndElementCount
    {
        public string CategoryName { get; set; }
        public int ElementCount { get; set; }

        public CatageoryNameAndElementCount(string categoryName, int elementCount)
        {
            CategoryName = categoryName;
            ElementCount = elementCount;
        }
    }

    public class SelectedElementsForInserting
    {
        public string PluralElementEmptyMarkCount
        {
            get
            {
                // Exactly one empty-mark element takes the singular caption; zero and every other
                // count take the plural.
                if (EmptyMarkCount == 1)
                {
                    return Localization.GetString("globalCaptionElement", "Element");
                }
                else return Localization.GetString("globalCaptionElements", "Elements");
            }
        }

        public bool ShowEmptyMarkItems
        {
            get
            {
                // The empty-mark row is shown only for a positive count.
                return this.EmptyMarkCount > 0;
            }
        }

        public int TotalCount { get; set; } = 0;
        public int EmptyMarkCount { get; set; } = 0;
        public bool ShowSelectedCounts { get; set; } = true;
        public string CurrentCategory { get; set; } = "";
        /// <summary>
        /// Not initialized, so it stays null until a caller assigns a list.
        /// </summary>
        public List<CatageoryNameAndElementCount> SelectedCategories { get; set; }

        public SelectedElementsForInserting()
        {
        }
    }
}
