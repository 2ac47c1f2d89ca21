namespace BelveTra.ElementExtentions.StorageClasses.CNC.DataClasses
{
    /// <summary>Machine families among the CNC export types.</summary>
    public static class CncTypeUtils
    {
        public static bool IsAMS_XL206(this CncType cncType) => cncType == CncType.RoyalAMS_XL206;

        /// <summary>The Howick machines that are not fed log (timber) members.</summary>
        public static bool IsHowickNoLog(this CncType cncType) =>
            cncType == CncType.Howick || cncType == CncType.HowickMetroll || cncType == CncType.HowickV2;
    }
}
