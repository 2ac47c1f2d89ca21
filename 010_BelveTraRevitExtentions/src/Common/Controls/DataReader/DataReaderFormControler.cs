using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    /// <summary>The data reader's grid controller: the fields it configures and the parameter number it starts at.</summary>
    public class DataReaderFormControler : BidBrowserControler
    {
        public List<string> Fields { get; } = new List<string>();
        public int ParameterNumber { get; }
        public bool InsertToConfigureOnlyYellowFields { get; set; }

        public DataReaderFormControler()
        {
        }

        public DataReaderFormControler(List<string> fields, int parameterNumber = 0)
        {
            Fields.AddRange(fields ?? new List<string>());
            ParameterNumber = parameterNumber;
        }
    }
}
