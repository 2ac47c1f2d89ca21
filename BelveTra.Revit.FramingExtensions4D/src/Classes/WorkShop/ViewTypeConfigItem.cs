using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    /// <summary>
    /// Saved choice of a view family type for one assembly view. The id and name are serialized;
    /// the name finds the type again in another project. _doc and the type list exist only at run
    /// time.
    /// </summary>
    public class ViewTypeConfigItem
    {
        [XmlIgnore()]
        public Document _doc;
        int _viewTypeID = -1;

        public int ViewTypeID
        {
            get { return _viewTypeID; }
            set { _viewTypeID = value; }
        }

        public string ViewTypeName { get; set; } = "";

        [XmlIgnore()]
        public ElementId RevitElementId
        {
            get => new ElementId(ViewTypeID);
            set
            {
                if (value != null)
                {
                    ViewTypeID = value.IntegerValue;
                    var found = AllTemplates?.FirstOrDefault(x => x.ElementID == value);
                    if (found != null)
                        ViewTypeName = found.Name;
                }
            }
        }

        [XmlIgnore()]
        public List<ElementAndIdAndName> AllTemplates { get; set; }

        public ViewTypeConfigItem()
        {
        }

        public ViewTypeConfigItem(ElementId viewTypeId)
        {
            RevitElementId = viewTypeId;
        }

        public void InitDocument(Document doc)
        {
            _doc = doc;
        }

        public Document GetDocument()
        {
            return _doc;
        }

        public void SetTemplates(List<ElementAndIdAndName> allTemplates, Document doc)
        {
            _doc = doc;
            AllTemplates = allTemplates;
        }

        /// <summary>
        /// All view family types of the document; with detailViewsOnly, only those of the
        /// "Detail View" family.
        /// </summary>
        public static List<ElementAndIdAndName> GetAllTemplatesInProject(Document doc, bool detailViewsOnly)
        {
            if (doc == null)
                return new List<ElementAndIdAndName>();
            return new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
                .Where(x => !detailViewsOnly || x.FamilyName == "Detail View")
                .Select(x => new ElementAndIdAndName(x)).ToList();
        }

        /// <summary>
        /// The saved type is found by id, else by name; the view's type is changed only to a type
        /// Revit accepts for it. Failures are swallowed.
        /// </summary>
        public void ApplyTo(View view)
        {
            try
            {
                if (view == null)
                    return;
                var doc = view.Document;
                var type = doc.GetElement(RevitElementId) as ViewFamilyType;
                if (type == null && !string.IsNullOrWhiteSpace(ViewTypeName))
                    type = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
                        .FirstOrDefault(x => x.Name == ViewTypeName);
                if (type != null && view.GetTypeId() != type.Id && view.IsValidType(type.Id))
                    view.ChangeTypeId(type.Id);
            }
            catch { }
        }
    }
}
