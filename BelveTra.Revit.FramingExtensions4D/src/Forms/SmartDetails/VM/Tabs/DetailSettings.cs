using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.CommonControls.HelperClasses;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs
{
    /// <summary>
    /// The detail family type a rule inserts and how it is placed (flips, cut and join). Only the
    /// integer FamilySymbolID, the UID and the names are written with the rule; the id wrapper,
    /// the document and the transaction are not.
    /// </summary>
    public class DetailSettings : TypeElementData, ICloneable
    {
        /// <summary>
        /// Document the rules of the open configuration resolve their types in.
        /// </summary>
        [XmlIgnore]
        public static Document doc;

        /// <summary>
        /// Transaction the inserting runs in; inserters commit and restart it.
        /// </summary>
        [XmlIgnore]
        public static Transaction SmartDetailsTransaction;

        private int _familySymbolID = -1;
        private string _familySymboUID = "";
        private bool _insertDetails;

        public string FamilyTypeName { get; set; } = "";

        public string FamilyName { get; set; } = "";

        public string FamilySymboUID
        {
            get { return _familySymboUID; }
            set
            {
                _familySymboUID = value;
                OnPropertyChanged("FamilySymboUID");
            }
        }

        /// <summary>
        /// -1 means no type is chosen.
        /// </summary>
        public int FamilySymbolID
        {
            get { return _familySymbolID; }
            set
            {
                _familySymbolID = value;
                OnPropertyChanged("FamilySymbolID");
            }
        }

        [XmlIgnore]
        public ElementId FamilySymbolId
        {
            get { return new ElementId(_familySymbolID); }
            set { FamilySymbolID = value != null ? value.IntegerValue : -1; }
        }

        public SelectCategory SelectCategory { get; set; } = SelectCategory.allcategories;

        public bool InsertDetails
        {
            get { return _insertDetails; }
            set
            {
                _insertDetails = value;
                OnPropertyChanged("InsertDetails");
            }
        }

        public bool ReverseBeam { get; set; }

        public bool FlipByProject { get; set; }

        public bool FlipFacing { get; set; }

        public bool FlipHand { get; set; }

        public bool FlipWorkPlane { get; set; }

        public bool CutGeometry { get; set; }

        public bool JoinGeometry { get; set; }

        public bool ShowLaterVersion { get; set; }

        public ConnectionFamilyTypeFilter Filter { get; set; } = new ConnectionFamilyTypeFilter();

        /// <summary>
        /// The categories of the chosen detail category (all detail categories for allcategories).
        /// </summary>
        public HashSet<BuiltInCategory> GetCategories()
        {
            return new HashSet<BuiltInCategory>(SelectCategory.ToBuiltinCategories());
        }

        public List<Common.Filtering.Interfaces.IFilterBy<Element, Parameter, Object>> CollectFrameElementAvailableFilters(UIApplication uiApplication, BuiltInCategory hostCategory)
        {
            return ConnTypeSettings.CollectFrameElementAvailableFilters(new ElementExtentions.DocumentContainer(uiApplication), new List<BuiltInCategory> { hostCategory });
        }

        /// <summary>
        /// Text of the enum value's Description attribute.
        /// </summary>
        public static string GetDescription(Enum value)
        {
            return value.GetDescription();
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
