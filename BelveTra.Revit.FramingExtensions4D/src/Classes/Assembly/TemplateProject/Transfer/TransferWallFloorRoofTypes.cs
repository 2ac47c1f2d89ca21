/*
 * Lets the user pick element types of class T from the template document and copies the chosen
 * ones into the current document. PromptToTransfer resolves the template document and refuses when
 * it is the current document. It then collects the types, shows a multi-select dialog and hands
 * the selection to WallFloorRoofTypesCopier. A warning is shown when no template is defined or
 * when the current document is the template.
 */
using BelveTra.Common.UI;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Library;
using BelveTra.Revit.FramingExtensions4D.Classes.Library.View;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartAssemblies;
using BelveTra.Revit.WPFStyles.Base;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Ac.Mui;
using Localization = Ac.Mui.Localization;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.TemplateProject.Transfer
{
    /// <summary>
    /// T is the Revit class collected from the template, such as WallType, and the title is used as
    /// the dialog caption.
    /// </summary>
    public class TransferWallFloorRoofTypes<T> where T : Element
    {
        private Document _currentDocument;
        private IElementTransfer<T> _elementTransfer;
        private string _title;

        public TransferWallFloorRoofTypes(Document currentDocument, string title)
        {
            _currentDocument = currentDocument;
            _title = title;
            _elementTransfer = new WallFloorRoofTypesCopier<T>();
        }

        public Result PromptToTransfer()
        {
            Document templateDoc = SheetTemplateDecorator.GetTemplateDocument(_currentDocument);

            if (templateDoc != null)
            {
                if (DocumentUtils.IsDocumentsEqual(templateDoc, _currentDocument))
                {
                    MessageBoxUtilities.ShowMessage1(Localization.GetString("globalMessageCurrentDocumentIsTemplate"), MessageBoxIcon.Warning, true);
                    return Result.Cancelled;
                }

                // Every element of class T in the template is offered, not only those missing from
                // the current document.
                var typesInTemplate = new FilteredElementCollector(templateDoc)
                .OfClass(typeof(T)).Cast<T>();

                // Wall types are limited to basic walls, so curtain and stacked wall types are
                // never offered. The cast back to IEnumerable<T> holds because T is WallType in
                // this branch.
                if (typeof(T) == typeof(WallType))
                {
                    typesInTemplate = (typesInTemplate as IEnumerable<WallType>).Where(wt => wt.Kind == WallKind.Basic) as IEnumerable<T>;
                }

                var wallFloorRoofTypes = typesInTemplate.ToList();

                wallFloorRoofTypes = PromptUserToSelectTypes(wallFloorRoofTypes);

                // Returns Cancelled when the user cancels or deselects everything.
                if (wallFloorRoofTypes.Any())
                {
                    _elementTransfer.Transfer(templateDoc, _currentDocument, wallFloorRoofTypes);

                    return Result.Succeeded;
                }
            }
            else
            {
                MessageBoxUtilities.ShowMessage1(Localization.GetString("messageNoTemplateDocumentDefined"), MessageBoxIcon.Warning, true);
            }

            return Result.Cancelled;
        }

        /// <summary>
        /// Every type starts selected. Returns the checked types when the dialog closes with OK,
        /// and an empty list otherwise.
        /// </summary>
        private List<T> PromptUserToSelectTypes(List<T> wallFloorRoofTypes)
        {
            MultiSelectModelBase<T> multiSelectModelBase = new MultiSelectModelBase<T>()
            {
                Items = new MultiSelectItemsWithColumnCaptions<T>()
                {
                    DisplayColumnCaption = FramingLocalizationUtils.GetString("globalCaptionBasicWallType"),
                    SelectColumnCaption = FramingLocalizationUtils.GetString("globalCaptionTransfer")
                }
            };

            multiSelectModelBase.Items.ItemsEditable = wallFloorRoofTypes.Select(wt => new MultiSelectItemModel<T>(true, GetDisplayName(wt), wt)).ToList();

            var view = new MultiSelectOkCancelWindow();

            // Both commands set DialogResult before closing, and that value decides what
            // ShowDialog returns below.
            multiSelectModelBase.OkCommand = new RelayCommand(x => { view.DialogResult = true; view.Close(); });
            multiSelectModelBase.CancelCommand = new RelayCommand(x => { view.DialogResult = false; view.Close(); });
            
            view.DataContext = multiSelectModelBase;
            view.DataContext = multiSelectModelBase;
            view.Width = 400;
            view.Height = 550;
            view.Title = _title;
            // Window settings are bound to the named file after the default size and title are
            // set.
            ConfigurabelWindowSettingsAutomatic.BindWindowSettingsToFile(view, @"TransferWallTypesWindowSettings.xml");

            // ShowDialog gives false or null unless OK was used, and GetValueOrDefault turns null
            // into false.
            if (view.ShowDialog().GetValueOrDefault())
            {
                return multiSelectModelBase.Items.ItemsEditable
                        .Where(x => x.IsSelected)
                        .Select(x => x.Item)
                        .ToList();
            }

            return new List<T>();
        }

        private string GetDisplayName(T wt)
        {
            return wt.Name;
        }

        /// <summary>
        /// Returns the template document only when it differs from the current one and warns
        /// otherwise; it gives null in both failure cases.
        /// </summary>
        private Document GetTemplateDocument()
        {
            Document templateDoc = SheetTemplateDecorator.GetTemplateDocument(_currentDocument);

            if (templateDoc != null)
            {
                if (!DocumentUtils.IsDocumentsEqual(templateDoc, _currentDocument))
                {
                    return templateDoc;
                }
                else
                {
                    MessageBoxUtilities.ShowMessage1(Localization.GetString("globalMessageCurrentDocumentIsTemplate"), MessageBoxIcon.Warning, true);
                }
            }

            return null;
        }
    }
}
