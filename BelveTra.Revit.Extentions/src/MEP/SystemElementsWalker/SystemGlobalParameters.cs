/*
 * Holds shared parameter names as public static strings, some read from localized captions and
 * some fixed, plus one helper that writes an integer into an element's design-point Yes/No
 * parameter and reports whether it could.
 */
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using System;
using System.Text;
using System.Windows.Controls;
using dg = Ac.Mui;

using ClosedXML.Excel;
using Autodesk.Revit.DB.Electrical;

namespace BelveTra.Revit.Extentions.MEP.SystemElementsWalker
{
    public class SystemGlobalParameters
    {
        /// <summary>
        /// Localized captions are read once, when the class is first used; the fields are not
        /// readonly, so other code can reassign them.
        /// </summary>
        public static string treeParentNodeName = Ac.Mui.Localization.GetString("globalCaptionBalancing");
        public static string supplyDirection = Ac.Mui.Localization.GetString("globalCaptionSupply");
        public static string returnDirection = Ac.Mui.Localization.GetString("globalCaptionReturn");
        /// <summary>
        /// These fixed names do not depend on the interface language, unlike the localized
        /// captions.
        /// </summary>
        public static string AGAElementHid_ParameterName = "AGAElementHid";
        public static string AGAElementHIDParameters_ParameterName = "AGAElementHIDParameters";
        public static string Mark_ParameterName = Ac.Mui.Localization.GetString("globalCaptionMark");
        public static string SelectedParametersRadiatorsDataFile = "SM_SP.xml";
        public static string Balanced_ParameterName = Ac.Mui.Localization.GetString("globalCaptionBalanced");
        public static string PressureDropB_ParameterName = Ac.Mui.Localization.GetString("parameterNamePressureDropB");
        public static string PressureDropR_ParameterName = Ac.Mui.Localization.GetString("parameterNamePressureDropR");
        public static string PressureDropV_ParameterName = Ac.Mui.Localization.GetString("parameterNamePressureDropV");
        public static string PressureDrop_ParameterName = Ac.Mui.Localization.GetString("parameterNamePressureDrop");
        public static string CenterRadius_ParameterName = Ac.Mui.Localization.GetString("parameterNameCenterRadius");
        public static string NominalDiameter_ParameterName = Ac.Mui.Localization.GetString("parameterNameNominalDiameter");
        public static string DesignPoint_ParameterName = Ac.Mui.Localization.GetString("DesignPoint_ParameterName");
        public static string ParameterName_RangeConnectionType = "RangeConnectionType";
        public static string ParameterName_NPF = "NPF";
        public static string ParameterName_RangeSprinklersCount = "RangeSprinklersCount";
        public static string ParameterName_RangeNumber = "RangeNumber";

        /// <summary>
        /// Returns true only when the parameter exists, is Yes/No and is writable; every other case
        /// returns false.
        /// </summary>
        public static bool SetDesignParameterForElement(Element e, int value)
        {
            try
            {
                // The lookup uses the localized design-point name, so it finds the parameter only
                // if its name matches the current language's caption.
                Parameter p = ElementUtils.ParameterUtilsAc.GetParameter(e, DesignPoint_ParameterName);
                if (p != null)
                {
                    // Restricting the write to Yes/No keeps the integer out of parameters of other
                    // types; Revit stores Yes/No as an integer, so 1 means yes and 0 means no.
                    if (p.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)                    
                    {
                        if (p.IsReadOnly == false)
                        {
                            p.Set(value);
                            // True is returned whatever Set itself returns.
                            return true;
                        }
                    }
                }
                return false;
            }
            catch
            {
                // Any exception from the lookup or write is swallowed and reported as false.
                return false;
            }
        }
    }
}
