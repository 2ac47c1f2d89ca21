/*
 * View models for two report windows that list validation results and act on the selected row.
 * Changing the selection pushes the selected item's element into a command object, so that command
 * always targets the current row. Each view model creates a document container from a
 * UIApplication built on the document's application. The compound-structure model also creates its
 * own type-properties command. The area model receives its select-in-view command from the caller.
 */
using System.Collections.Generic;
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.View
{
    public class CompoundStructureReportVm: BindableBase
    {
        public ObservableCollectionEx<CompoundStructureLayerValidationResult> Items { get; set; }

        private CompoundStructureLayerValidationResult _selectedItem;
        public CompoundStructureLayerValidationResult SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                SetProperty(ref _selectedItem, value);

                // The command may be null if it was reassigned after construction, hence the
                // check. A null selection clears the command's target.
                if (OpenTypeProperties != null)
                {
                    OpenTypeProperties.SelectedElement = value?.FrameHost;
                }
            }
        }
        
        public OpenTypePropertiesCommand OpenTypeProperties { get; set; }

        private bool _isOpenTypePropertiesVisible;
        public bool IsOpenTypePropertiesVisible
        {
            get => _isOpenTypePropertiesVisible;
            set
            {
                SetProperty(ref _isOpenTypePropertiesVisible, value);
                _isOpenTypePropertiesVisible = value;
            }
        }

        /// <summary>
        /// Chains to the document constructor first, so the UI application, document container and
        /// command exist before Items is filled.
        /// </summary>
        public CompoundStructureReportVm(IEnumerable<CompoundStructureLayerValidationResult> items, Document doc) : this(doc)
        {
            Items = new ObservableCollectionEx<CompoundStructureLayerValidationResult>(items);
        }

        /// <summary>
        /// When only this constructor is used, Items stays null.
        /// </summary>
        public CompoundStructureReportVm(Document doc)
        {
            var uiApp = new UIApplication(doc.Application);
            DocHolder = new ElementExtentions.DocumentContainer(uiApp);
            OpenTypeProperties = new OpenTypePropertiesCommand(uiApp);
        }

        public ElementExtentions.DocumentContainer DocHolder { get; set; }

    }

    public class AreaReportVm : BindableBase
    {
        public ObservableCollectionEx<AreaReport.AreaReportLine> Items { get; set; }

        private AreaReport.AreaReportLine _selectedItem;
        public AreaReport.AreaReportLine SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                SetProperty(ref _selectedItem, value);
                // SelectElementInViewCommand must be assigned before a selection is made. Only the
                // three-argument constructor assigns it, so with the document-only constructor
                // this setter throws unless the property is set first.
                this.SelectElementInViewCommand.SelectedElement = value?.Element;
            }
        }

        public SelectElementInViewCommand SelectElementInViewCommand { get; set; }

        public AreaReportVm(IEnumerable<AreaReport.AreaReportLine> items, Document doc, SelectElementInViewCommand selectElementInViewCommand) : this(doc)
        {
            Items = new ObservableCollectionEx<AreaReport.AreaReportLine>(items);
            SelectElementInViewCommand = selectElementInViewCommand;
        }

        /// <summary>
        /// Creates only the document container; Items and the command remain unset.
        /// </summary>
        public AreaReportVm(Document doc)
        {
            DocHolder = new ElementExtentions.DocumentContainer(new UIApplication(doc.Application));
        }

        public ElementExtentions.DocumentContainer DocHolder { get; set; }
    }

}
