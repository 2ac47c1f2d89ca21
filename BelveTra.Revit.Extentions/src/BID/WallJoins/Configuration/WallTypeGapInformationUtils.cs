/*
 * Reads the wall-type gap settings from an XML file in application data and falls back to a new,
 * empty settings object, so callers never receive null.
 */
namespace BelveTra.Revit.Extentions.BID.WallJoins.Configuration
{
    using BelveTra.Utilities;
    using AppDomainUtils = BelveTra.Utilities.AppDomainUtils;

    public class WallTypeGapInformationUtils
    {
        /// <summary>
        /// Always returns an instance: an empty one when the file is missing or fails to
        /// deserialize.
        /// </summary>
        public static WallTypesXmlInformation InitalizeWallTypeGaps()
        {
            WallTypesXmlInformation wallTypesInformation = null;

            // Any exception from reading or deserializing is swallowed, so a corrupt file is
            // handled the same way as a missing one.
            try
            {
                // The "as" cast yields null if the file deserializes to another type, and the null
                // check below covers that case too.
                wallTypesInformation = AppDomainUtils.ApplicationData.DeserializeXml(
                    typeof(WallTypesXmlInformation),
                    WallJoinsManager.wallTypesXmlFileName)
                    as WallTypesXmlInformation;
            }
            catch
            {
            }

            if (wallTypesInformation == null)
            {
                wallTypesInformation = new WallTypesXmlInformation();
            }

            return wallTypesInformation;
        }
    }
}
