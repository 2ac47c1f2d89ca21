/*
 * Keeps the view template chosen for one kind of assembly view and applies it to views; the
 * template is saved as unique id, integer id and name. SetAllViewTemplates attaches the document
 * and candidate list, resolves the template and copies its data back into the item.
 * GetViewTemplate looks first by unique id, then by name with a check on the kind of view, then by
 * integer id, and logs a warning when a named template is missing. ApplyTo uses that lookup and
 * assigns the result only when Revit accepts it for the view. Changes to ViewTemplateId raise
 * PropertyChanged for bound views.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using BelveTra.Revit.FramingExtensions4D.Forms.AssemblyErrorReport;
using BelveTra.Revit.FramingExtensions4D.Resources.ML;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    public class ViewTemplateConfigItem : INotifyPropertyChanged
    {
        [XmlIgnore()]
        public Document _doc;
        private bool _readOnly = false;
        private List<ElementAndIdAndName> _allViewTemplates;
        string _viewTemplateUID = "";
        int _viewTemplateID = -1;
        string _viewTemplateName = "";
        /// <summary>
        /// Invalid until set. GetViewTemplate uses this value to decide which kind of view a name
        /// or id match must be.
        /// </summary>
        RevitAssemblyViewType _assViewType = RevitAssemblyViewType.Invalid;

        // Propperties to serialize
        #region Propperties to serialize
        public RevitAssemblyViewType AssViewType
        {
            get { return _assViewType; }
            set { _assViewType = value; }
        }   

        public bool ReadOnly
        {
            get { return _readOnly; }
            set { _readOnly = value; }
        }
        public string ViewTemplateUID {
            get { return _viewTemplateUID; }
            set { _viewTemplateUID = value; }
        }
        public Int32 ViewTemplateID
        {
            get { return _viewTemplateID; }
            set { _viewTemplateID = value; }
        }

        [XmlIgnore()]
        public Autodesk.Revit.DB.ElementId ViewTemplateId {
            // Built from the saved integer on each read; the default -1 gives InvalidElementId.
            get => new Autodesk.Revit.DB.ElementId(ViewTemplateID);
            set{
                if (value != null)
                {
                    ViewTemplateID = value.IntegerValue;
                    // Unique id and name are refreshed from _doc before the change is announced,
                    // so a listener reading the item sees the new data.
                    UpdateTypeInfo(_doc);
                    OnPropertyChanged("ViewTemplateId");
                }
            }
        }
        public string ViewTemplateName {
            get { return _viewTemplateName; }
            set { _viewTemplateName = value; }
        }
        #endregion

        public ViewTemplateConfigItem()
        {
            
        }
        /// <summary>
        /// Setting ViewTemplateId here runs UpdateTypeInfo before any document is attached. The
        /// unique id and name are then written directly, so they come from viewTemplate itself. A
        /// null template stores InvalidElementId.
        /// </summary>
        public ViewTemplateConfigItem(RevitAssemblyViewType assemblyViewType, View viewTemplate, bool readOnly = false)
        {
            AssViewType = assemblyViewType;
            _readOnly = readOnly;
            if(viewTemplate != null)
            {
                ViewTemplateId = viewTemplate.Id;
                ViewTemplateUID = viewTemplate.UniqueId;
                ViewTemplateName = viewTemplate.Name;
            }
            else
                ViewTemplateId = Autodesk.Revit.DB.ElementId.InvalidElementId;
        }

        /// <summary>
        /// When no view is found at the current id, unique id and name are kept unless the id is
        /// the invalid id, so they stay usable for the lookups in GetViewTemplate. Exceptions leave
        /// the fields unchanged.
        /// </summary>
        public void UpdateTypeInfo(Document doc)
        {
            try {
                var fsReal = CollectorUtils.GetElement(doc, this.ViewTemplateId) as View;
                if (fsReal != null)
                {
                    SetDataFromElement(fsReal);
                }
                else
                {
                    if (ViewTemplateId == Autodesk.Revit.DB.ElementId.InvalidElementId)
                    {
                        ViewTemplateUID = "";
                        ViewTemplateName = "";
                    }
                }
            }
            catch { }
        }

        private void SetDataFromElement(View fsReal)
        {
            ViewTemplateUID = fsReal.UniqueId;
            ViewTemplateID = fsReal.Id.IntegerValue;
            ViewTemplateName = fsReal.Name;
        }
        [XmlIgnore()]
        public List<ElementAndIdAndName> AllViewTemplates
        {
            get => _allViewTemplates;
            set => _allViewTemplates = value;
        }

        /// <summary>
        /// Must run before GetTemplate, and before GetViewTemplate when no list is passed to it,
        /// since those read the document and list set here. The found template's id, unique id and
        /// name replace the saved ones. When nothing is found, only the id is reset to the invalid
        /// id, and the name is kept for a later lookup.
        /// </summary>
        public void SetAllViewTemplates(Document doc, List<ElementAndIdAndName> viewTemplates, RevitAssemblyViewType revitAssemblyViewType)
        {
            _doc = doc;
            _allViewTemplates = viewTemplates;
            AssViewType = revitAssemblyViewType;

            try
            {
                // With no view and no item config passed, a missing template is not logged here.
                var foundedViewTemplate = this.GetViewTemplate(_doc, null);
                if (foundedViewTemplate != null)
                {
                    _viewTemplateID = foundedViewTemplate.Id.IntegerValue;
                    SetDataFromElement(foundedViewTemplate);
                }
                else
                {
                    _viewTemplateID = Autodesk.Revit.DB.ElementId.InvalidElementId.IntegerValue;
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the template in this order: the element with the saved unique id, of any view
        /// kind; then an element whose name matches, limited to the kind given by AssViewType; then
        /// the element at the saved integer id, if it is of that kind. When all fail and the name
        /// is not blank, a warning is logged against v, unless v is a sheet or schedule. With no v,
        /// it is logged against itemConfig; with neither, nothing is logged. Returns null on no
        /// match or on any exception.
        /// </summary>
        public View GetViewTemplate(Document doc, View v = null, IViewConfigItem itemConfig = null, List<ElementAndIdAndName> allViewTemplates = null)
        {
            try
            {
                // По уникальному идентификатору
                View foundViewTemplate = CollectorUtils.GetElement(doc, this.ViewTemplateUID) as View;
                if (foundViewTemplate != null)
                {
                    return foundViewTemplate;
                }

                // По названию 
                if(AllViewTemplates == null)
                    AllViewTemplates = allViewTemplates;

                if (!String.IsNullOrWhiteSpace(this.ViewTemplateName) && AllViewTemplates != null)
                {
                    List<ElementAndIdAndName> result = AllViewTemplates.FindAll(x => x.Name == this.ViewTemplateName);
                    if (result.Any())
                    {
                        // Deferred query: each FirstOrDefault below runs the element lookups
                        // again.
                        var foundedElements = result.Select(x => CollectorUtils.GetElement(doc, x.ElementID));

                        // For sheets, the first matching ViewSheet is returned; with none, the
                        // search goes on to the integer id.
                        if (this.AssViewType == RevitAssemblyViewType.Sheet)
                        {
                            ViewSheet foundViewSheetTemplate = foundedElements.FirstOrDefault(x => x is ViewSheet) as ViewSheet;
                            if (foundViewSheetTemplate != null)
                            {
                                return foundViewSheetTemplate;
                            }
                        }
                        else if (this.AssViewType == RevitAssemblyViewType.TreeDOrtho && foundViewTemplate is View3D == false)
                        {
                            // foundViewTemplate is always null here, since the unique-id step
                            // returns otherwise, so only the kind filter matters. Example: if two
                            // entries are named "A", one a floor plan and one a 3D view, the 3D
                            // view is returned. If only the floor plan exists, the result is null
                            // and the search moves on to the integer id.
                            foundViewTemplate = foundedElements.FirstOrDefault(x => x is View3D) as View;
                        }
                        else if (AssemblyViewTypeUtiltes.IsSchedule(this.AssViewType) && foundViewTemplate is ViewSchedule == false)
                        {
                            foundViewTemplate = foundedElements.FirstOrDefault(x => x is ViewSchedule) as View;
                        }
                        else
                        {
                            // For other view types, the first name match is returned without a
                            // kind check; it is null if that entry's element is not a View.
                            return foundedElements.First() as View;
                        }

                        if(foundViewTemplate != null)
                        {
                            return foundViewTemplate;
                        }
                    }
                }

                // По идентификатору
                foundViewTemplate = CollectorUtils.GetElement(doc, this.ViewTemplateId) as View;

                // An element of the wrong kind for AssViewType falls into the empty branches below
                // and is treated as not found.
                if (foundViewTemplate != null)
                {
                    if (this.AssViewType == RevitAssemblyViewType.Sheet && foundViewTemplate is ViewSheet == false)
                    {
                    }
                    else if (this.AssViewType == RevitAssemblyViewType.TreeDOrtho && foundViewTemplate is View3D == false)
                    {
                    }
                    else if (AssemblyViewTypeUtiltes.IsSchedule(this.AssViewType) && foundViewTemplate is ViewSchedule == false)
                    {
                    }
                    else
                        return foundViewTemplate;
                }

                if (!String.IsNullOrWhiteSpace(this.ViewTemplateName))
                {
                    if(v != null)
                    {
                        // Views that are sheets or schedules are not reported.
                        if (!(v is ViewSheet) && !(v is ViewSchedule))
                            AssemblyErrorLoger.Log(ReportItemType.ViewTemplateNotFoundInCurrentProject, v, String.Format(SmartAssembliesML.GetString(Resources.ML.SmartAssemblies.warnViewTemplateNotFoundInCurrentProject), this.ViewTemplateName));
                    }
                    else if(itemConfig != null)
                    {
                        AssemblyErrorLoger.Log(ReportItemType.ViewTemplateNotFoundInCurrentProject, itemConfig, String.Format(SmartAssembliesML.GetString(Resources.ML.SmartAssemblies.warnViewTemplateNotFoundInCurrentProject), this.ViewTemplateName));
                    }
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Looks up by integer id, accepting only a ViewSchedule. It then falls back to the first
        /// entry in AllViewTemplates with the same name and returns that element whatever its kind.
        /// AllViewTemplates is read without a null check, so the list must be set first; any
        /// exception gives null.
        /// </summary>
        public Element GetTemplate(Document doc)
        {
            try
            {
                // По идентификатору
                var foundViewTemplate = CollectorUtils.GetElement(doc, this.ViewTemplateId) as ViewSchedule;
                if (foundViewTemplate != null)
                {
                    return foundViewTemplate;
                }

                // По названию 
                if (!String.IsNullOrWhiteSpace(this.ViewTemplateName))
                {
                    ElementAndIdAndName result = AllViewTemplates.Find(x => x.Name == this.ViewTemplateName);
                    if (result != null)
                    {
                        return CollectorUtils.GetElement(doc, result.ElementID);
                    }
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Resolves the template in the view's own document. Nothing happens for a null view or
        /// when no template is found. Setting ViewTemplateId changes the document, so the caller
        /// needs an open Revit transaction.
        /// </summary>
        public void ApplyTo(View view, List<ElementAndIdAndName> allViewTemplates = null)
        {
            try
            {
                // Если в конфиге есть подходящий шаблон, то применить его

                if(view != null)
                {
                    var foundedViewTemplate = this.GetViewTemplate(view.Document, null, null, allViewTemplates);
                    if (foundedViewTemplate != null)
                    {
                        // The template's validity for this view is checked before assigning. A
                        // template that does not fit is logged instead, except for sheets and
                        // schedules.
                        if (view.IsValidViewTemplate(foundedViewTemplate.Id))
                        {
                            view.ViewTemplateId = foundedViewTemplate.Id;
                        }
                        else
                        {
                            if (!(view is ViewSheet) && !(view is ViewSchedule))
                                AssemblyErrorLoger.Log(ReportItemType.ViewTemplateIsInvalidForView, view, String.Format(SmartAssembliesML.GetString(Resources.ML.SmartAssemblies.warnViewTemplateIsInvalidForView), this.ViewTemplateName));
                        }
                    }
                }
            }
            catch { }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            // Copying the delegate keeps the null check and the call on the same set of handlers,
            // even if one unsubscribes in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }


        /// <summary>
        /// Saved with the other settings, and the display name labels it in property grids. By
        /// default, counts are made by assembly instance.
        /// </summary>
        [System.ComponentModel.DisplayName("Count Field Type")]
        public ScheduleCountType CountType
        {
            get { return countType; }
            set { countType = value; }
        }
        private ScheduleCountType countType = ScheduleCountType.ByAssemblyInstance;
    }
}
