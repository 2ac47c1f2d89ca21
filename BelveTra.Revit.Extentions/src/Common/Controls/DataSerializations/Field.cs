/*
 * Describes one catalogue field: its key name, display caption, group membership and an initially
 * empty list of order parameters.
 */
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.Common.Controls.DataSerializations
{
    public class Field
    {
        public string Name;
        public string Caption;
        public string mlCode;
        public string Group;
        public List<string> GroupCollection;
        public List<FieldOrderParameter> fieldOrderIndex = new List<FieldOrderParameter>();
    }
}
