using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.Extentions.Common.Controls.DataReader;
using BelveTra.Revit.Extentions.Common.Controls.DataSerializations;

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

        /// <summary>
        /// The grouping filter over the fields, kept in the data reader's configure filter file
        /// (which the reader deletes for each new table); no field is grouped at first.
        /// </summary>
        public override void GetFilter(out ElementFilter filter, out ElementFilterSelected filterSelected)
        {
            filter = new ElementFilter { Fields = Fields.Select(f => new Field { Name = f, mlCode = f }).ToList(), Groups = new List<Group>(), SerializationName = GlobalParametersDataReader.XML_ReadDataConfigureFilter_DataFile };
            filterSelected = filter.DeserializeSelected();
            if (filterSelected == null)
            {
                filterSelected = new ElementFilterSelected { Fields = new List<string>(), Groups = new List<string>() };
                filter.SerializeSelected(filterSelected);
            }
        }
    }
}
