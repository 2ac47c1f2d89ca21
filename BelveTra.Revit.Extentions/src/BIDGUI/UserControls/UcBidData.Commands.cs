using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Revit.Extentions.BIDGUI.Utils;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses;
using Localization = Ac.Mui.Localization;

namespace BelveTra.Revit.Extentions.BIDGUI.UserControls
{
    /// <summary>
    /// The grid's value commands that its menu and its cell editing call: copy a column's value
    /// into another parameter, change the value of the selected cells, and move spaces into a zone.
    /// </summary>
    public partial class UcBidData
    {
        /// <summary>
        /// Copies the values of the selected cells' column into a parameter the user picks, on
        /// the selected elements (all shown when one or none is selected).
        /// </summary>
        public void menuItemCopyValue_ClickTask(object sender, EventArgs e)
        {
            if (dataGridView.SelectedCells.Count == 0)
                return;
            string sourceName = dataGridView.SelectedCells[0].OwningColumn.Name;
            List<Element> elements = BidDataUtils.GetSelectedElements(dataGridView);
            if (elements.Count < 2)
                elements = BidDataUtils.GetGridViewRowsElements(dataGridView);
            if (elements.Count == 0 || elements[0].Category == null)
                return;
            string targetName = InstaceTextParametersGetter.GetAllVisibleNotReadOnlyParameters(DocumentHolder.CurrentProjectDocument, elements[0].Category, "", null, Localization.GetString("globalCaptionSelectWhereToCopy"));
            if (string.IsNullOrWhiteSpace(targetName) || targetName == sourceName)
                return;
            var values = new List<ElementParameterAndObject>();
            foreach (Element element in elements)
            {
                Parameter source = ParameterUtilsAc.GetParameter(element, sourceName);
                Parameter target = ParameterUtilsAc.GetParameter(element, targetName);
                if (source != null && target != null && !target.IsReadOnly)
                    values.Add(new ElementParameterAndObject(element, target, source.StorageType == StorageType.String ? source.AsString() : source.AsValueString()));
            }
            AddToSelectedAndAllParametersIfNotExist(targetName, elements);
            SetValuesForElementsAndParameter_Task(targetName, values);
        }

        /// <summary>Writes the value entered for the selected cell to the selected elements.</summary>
        public void menuItemChangeValue_Click(object sender, EventArgs e)
        {
            if (dataGridView.SelectedCells.Count == 0)
                return;
            DataGridViewCell cell = dataGridView.SelectedCells[0];
            string parameterName = cell.OwningColumn.Name;
            var form = new FormGetValue(Localization.GetString("menuItemChangeValue"), cell);
            if (form.ShowDialog() != DialogResult.OK)
                return;
            var values = BidDataUtils.GetSelectedElements(dataGridView)
                .Where(el => !DocumentUtils.IsElementLinked(el, DocumentHolder.CurrentProjectDocument))
                .Select(el => new { el, p = ParameterUtilsAc.GetParameter(el, parameterName) })
                .Where(x => x.p != null && !x.p.IsReadOnly)
                .Select(x => new ElementParameterAndObject(x.el, x.p, form.ReturnValue)).ToList();
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() => SetValuesForElementsAndParameter_Task(parameterName, values), ModelessDomainName);
        }

        /// <summary>Moves the spaces into the zone; false when none could be moved.</summary>
        private bool ChangeSpaceZone(List<Space> selectedSpaces, Zone zone, List<Zone> zones, ref List<Element> processedElements)
        {
            var spaces = new SpaceSet();
            foreach (Space space in selectedSpaces.Where(s => s != null))
            {
                var single = new SpaceSet();
                single.Insert(space);
                space.Zone?.RemoveSpaces(single);
                spaces.Insert(space);
                processedElements.Add(space);
            }
            return spaces.Size > 0 && zone.AddSpaces(spaces);
        }
    }
}
