/*
 * Builds one entry of a report for detail placement: the Revit element it concerns, a message, a
 * report item type, a localized rule label, a configuration name and a view name. The main
 * constructor fills these from an element and an optional rule. The two view overloads run that
 * constructor first and then add the view name. The getters at the end give the UI the element and
 * the title of its document.
 */
using System;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View.SmartDetailsErrorLogItem;
using Ac.Mui;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View.SmartDetailsErrorLogItem
{
    public class SmartDetailsErrorLogItem
    {
        /// <summary>
        /// Category of the entry, set only through the constructors or directly, as it is a public
        /// field.
        /// </summary>
        public SDReportItemType TypeOfLogItem;

        string _message = "";
        string _viewName = "";
        string _ruleName = "";
        int _elementId = -1;
        string _familyAndTypeName = "";
        string _configurationName = "";

        Element _elem;
        Autodesk.Revit.DB.View _v;        

        private Element Elem { get => _elem; set => _elem = value; }
        public string Message { get => _message; set => _message = value; }
        private Autodesk.Revit.DB.View V { get => _v; set => _v = value; }

        /// <summary>
        /// Gives "All" when the stored name is null, empty or whitespace, for example for an item
        /// built without a view or with a null view.
        /// </summary>
        public string ViewName { get
            {
                if (!String.IsNullOrWhiteSpace(_viewName))
                {
                    return _viewName;
                }
                else                
                    return "All";
                
                
            }
            set => _viewName = value; }
        public int ElementIdInteger { get => _elementId; set => _elementId = value; }
        public string FamilyAndTypeName { get => _familyAndTypeName; set => _familyAndTypeName = value; }
        public string ConfigurationName { get => _configurationName; set => _configurationName = value; }
        public string RuleName { get => _ruleName; set => _ruleName = value; }

        public SmartDetailsErrorLogItem()
        {

        }

        public SmartDetailsErrorLogItem(Element elem, String message, SDReportItemType typeOfLogItem, string configurationName, SDRule currentRule)
        {
            TypeOfLogItem = typeOfLogItem;
            Elem = elem;

            // A null rule gets the localized mass-calculating label instead of a placement label,
            // so the rule name is never left empty by that branch.
            if (currentRule != null)
            {
                _ruleName = GetPlacemenetTypeByRule(currentRule);
            }
            else
            {
                
                    _ruleName = Localization.GetString("labelMassCalculating");
            }

            // If elem is null, elem.Id throws and the catch swallows it, so ElementIdInteger stays
            // -1 and FamilyAndTypeName stays "". ConfigurationName also stays "" because its
            // assignment comes after the throwing line.
            try
            {
                ElementIdInteger = elem.Id.IntegerValue;
                FamilyAndTypeName = ElementInfoUtils.GetFamilyAndTypeName(elem, false);
                ConfigurationName = configurationName;
            }
            catch
            {
            }
            // Set outside the try, so the message is kept even when the element data could not be
            // read.
            Message = message;

        }

        /// <summary>
        /// Maps a rule's RuleName to a localized tree label, and returns "" for any name not
        /// listed. Both "LineVerticalSideFaces" and "LineSideFaces" map to the same label. The rule
        /// must not be null, because RuleName is read directly.
        /// </summary>
        public static string GetPlacemenetTypeByRule(SDRule rule)
        {
            if (rule.RuleName == "PointBased")
            {
                return Localization.GetString("treenodePointBasedTopBottomFaces");
            }
            else if(rule.RuleName == "PointEndFaces")
            {
                return Localization.GetString("treenodePointBasedEndFaces");
            }
            else if(rule.RuleName == "PointSideFaces")
            {
                return Localization.GetString("treenodePointBasedSideFace");
            }
            else if(rule.RuleName == "LineVerticalSideFaces")
            {
                return Localization.GetString("treenodeLineSideBased");
            }
            else if(rule.RuleName == "LineTopBottomBased")
            {
                return Localization.GetString("treenodeLineTopBottomBased");
            }
            else if(rule.RuleName == "LineSideFaces")
            {
                return Localization.GetString("treenodeLineSideBased");
            }
            else if(rule.RuleName == "LineEndFaces")
            {
                return Localization.GetString("treenodeLineEndBased");
            }
            else
            return "";
        }

        /// <summary>
        /// Runs the main constructor first. The view's name is copied only for a non-null view, so
        /// a null view leaves ViewName reporting "All".
        /// </summary>
        public SmartDetailsErrorLogItem(Element elem, String message, Autodesk.Revit.DB.View v, SDReportItemType typeOfLogItem, string configurationName, SDRule currentRule) : this(elem, message, typeOfLogItem, configurationName, currentRule)
        {
            V = v;

            if (V != null)
            {
                ViewName = V.Name;
            }
            
        }

        /// <summary>
        /// Writes the field directly. A null or whitespace viewName still reads back as "All"
        /// through the getter.
        /// </summary>
        public SmartDetailsErrorLogItem(Element elem, String message, string viewName, SDReportItemType typeOfLogItem, string configurationName, SDRule currentRule) : this(elem, message, typeOfLogItem, configurationName, currentRule)
        {           
            _viewName = viewName;
        }

        /// <summary>
        /// Returns the stored element, which is null for items built with the empty constructor or
        /// a null element.
        /// </summary>
        public Element GetElementForShowElement()
        {
            try
            {
                return Elem;
            }
            catch
            {
                return null;
            }
        }        

        /// <summary>
        /// Returns the element's document title, or "" when there is no element or when reading the
        /// title throws.
        /// </summary>
        public string GetProjectName()
        {
            try
            {
                if (Elem != null)
                {
                    return Elem.Document.Title;
                }
            }
            catch
            {
                
            }

            return "";
        }

    }
}
