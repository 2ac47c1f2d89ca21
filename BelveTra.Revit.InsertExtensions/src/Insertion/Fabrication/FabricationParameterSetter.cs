/*
 * Copies hanger measurements from a fabrication part into its named parameters: total rod length,
 * each rod's length, unistrut length and each rod's end coordinates. Elements that are not
 * fabrication parts are ignored. Lengths come from the part's ancillary usage list, and rod data
 * comes from its FabricationRodInfo. The length readers fall back to 0, and the rod loops stop
 * writing, when the data cannot be read.
 */
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Fabrication;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.InsertExtensions.Insertion.Fabrication
{
    public class FabricationParameterSetter
    {
        public FabricationParameterSetter()
        {
        }

        public void SetParameters(Element detail)
        {
            FabricationPart fabHanger = detail as FabricationPart;

            if (fabHanger != null)
            {
                SetTotalRodLength(fabHanger);
                SetSeparateRodLengths(fabHanger);
                SetUnistrutLength(fabHanger);
                SetRodCoordinates(fabHanger);
            }
        }

        private void SetTotalRodLength(FabricationPart fabHanger)
        {
            double totalRodLength = GetTotalRodLength(fabHanger);

            fabHanger.SetParameterValue("Total Length", totalRodLength);
        }

        private void SetUnistrutLength(FabricationPart fabHanger)
        {
            double unistrutLength = GetUnistrutLength(fabHanger);

            fabHanger.SetParameterValue("Unistrut Length", unistrutLength);
        }

        private void SetSeparateRodLengths(FabricationPart fabHanger)
        {
            try
            {
                FabricationRodInfo rodInfo = fabHanger.GetRodInfo();

                for (int i = 0; i < rodInfo.RodCount; i++)
                {
                    double rodLength = rodInfo.GetRodLength(i);

                    // Parameter names are one-based: rod index 0 writes "1 Rod Length" and index 1
                    // writes "2 Rod Length"; an exception on any rod stops the remaining ones.
                    fabHanger.SetParameterValue($"{i + 1} Rod Length", rodLength);
                }
            }
            catch { }
        }

        private void SetRodCoordinates(FabricationPart fabHanger)
        {
            try
            {
                FabricationRodInfo rodInfo = fabHanger.GetRodInfo();

                for (int i = 0; i < rodInfo.RodCount; i++)
                {
                    XYZ rodEndPosition = rodInfo.GetRodEndPosition(i);

                    // The parentheses from XYZ.ToString are stripped, leaving only the
                    // comma-separated coordinates as the parameter text.
                    fabHanger.SetParameterValue($"{i + 1} Rod Coordinates", rodEndPosition.ToString().Replace("(", "").Replace(")", ""));
                }
            }
            catch { }
        }

        private double GetTotalRodLength(FabricationPart fabHanger)
        {
            try
            {
                IList<FabricationAncillaryUsage> ancillaryUsageList = fabHanger?.GetPartAncillaryUsage();

                // An adjustable hanger length is preferred, and a non-adjustable one is used only
                // when none is found; a null usage list makes FirstOrDefault throw, which ends in
                // the catch and returns 0.
                FabricationAncillaryUsage adjustable = ancillaryUsageList.FirstOrDefault(x =>
                        x.Type == FabricationAncillaryType.AdjustableHanger
                        && x.UsageType == FabricationAncillaryUsageType.Length
                    );

                if (adjustable != null)
                    return adjustable.Length;

                FabricationAncillaryUsage nonAdjustable = ancillaryUsageList.FirstOrDefault(x =>
                        x.Type == FabricationAncillaryType.NonAdjustableHanger
                        && x.UsageType == FabricationAncillaryUsageType.Length
                    );

                if (nonAdjustable != null)
                    return nonAdjustable.Length;
            }
            catch
            { }

            return 0;
        }

        private double GetUnistrutLength(FabricationPart fabHanger)
        {
            try
            {
                IList<FabricationAncillaryUsage> ancillaryUsageList = fabHanger?.GetPartAncillaryUsage();

                // Only the non-adjustable length is read here, so a hanger whose only length usage
                // is non-adjustable gets the same value for Total Length and Unistrut Length.
                FabricationAncillaryUsage nonAdjustable = ancillaryUsageList.FirstOrDefault(x =>
                        x.Type == FabricationAncillaryType.NonAdjustableHanger
                        && x.UsageType == FabricationAncillaryUsageType.Length
                    );

                if (nonAdjustable != null)
                    return nonAdjustable.Length;
            }
            catch { }

            return 0;
        }
    }
}
