/*
 * Holds the per-category, per-parameter settings for swing-direction marks: the left and right
 * labels and a flag that inverts the side. The settings are stored as XML through ApplicationData,
 * under a file name made from a fixed prefix, the category name and the parameter name. Load gives
 * back a default instance whenever reading fails or yields nothing, so callers never get null.
 * Save writes to the same name pattern, built from the instance's own fields.
 */
using BelveTra.Utilities.AppDomainUtils;
using System;

namespace BelveTra.Revit.Extentions.Common.Controls.SwingDirection.Config
{
    [Serializable]
    public class SDConfig
    {
        public string CategoryName = "Unknown";
        public string ParameterName = "Undefined";

        public bool InversedSwingDirection = false;
        public string MarkLeft = "Left";
        public string MarkRight = "Right";

        /// <summary>
        /// Replaces the literal defaults with localized label text.
        /// </summary>
        public SDConfig()
        {
            MarkLeft = Ac.Mui.Localization.GetString("SwingDirection_MarkLeft");
            MarkRight = Ac.Mui.Localization.GetString("SwingDirection_MarkRight");
        }

        public SDConfig(string categoryName, string parameterName)
            : this()
        {
            CategoryName = categoryName;
            ParameterName = parameterName;
        }

        public static SDConfig Load(string categoryName, string parameterName)
        {
            SDConfig res = null;

            try
            {
                res =
                    ApplicationData.DeserializeXml(
                        typeof(SDConfig), "PelreLia.Revit.BID.SwingDirection.Config.SDConfig-" + categoryName + "-" + parameterName + ".xml")
                        as SDConfig;

                // Only ParameterName is forced to the requested value; CategoryName keeps whatever
                // the stored XML held.
                if (res != null)
                    res.ParameterName = parameterName;
            }
            catch (Exception)
            {
            }

            if (res == null)
                res = new SDConfig(categoryName, parameterName);

            return res;
        }

        public void Save()
        {
            ApplicationData.SerializeXml(this,
                "PelreLia.Revit.BID.SwingDirection.Config.SDConfig-" + CategoryName + "-" + ParameterName + ".xml");
        }
    }
}
