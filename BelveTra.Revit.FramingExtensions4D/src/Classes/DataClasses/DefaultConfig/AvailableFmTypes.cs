/*
 * Holds a replaceable list of AvailableFmType pairs, each pairing an FM_Type value with an
 * FM_Gauge value. A new container starts with two pairs, (33, 30) and (44, 40). Assigning
 * AvailableTypes swaps the whole list.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    /// <summary>
    /// Container for already generate FM names
    /// </summary>
    public class AvailableFmTypes
    {
        private System.Collections.Generic.List<AvailableFmType> availableTypes = new System.Collections.Generic.List<AvailableFmType>() { new AvailableFmType(33,30), new AvailableFmType(44, 40) };
        
        public System.Collections.Generic.List<AvailableFmType> AvailableTypes { get => availableTypes; set => availableTypes = value; }
    }

    public class AvailableFmType
    {
        public double FM_Type = 0.0;
        public double FM_Gauge = 0.0;

        public AvailableFmType()
        {
        }

        public AvailableFmType(double fmType, double fmGauge)
        {
            this.FM_Type = fmType;
            this.FM_Gauge = fmGauge;
        }
    }
}
