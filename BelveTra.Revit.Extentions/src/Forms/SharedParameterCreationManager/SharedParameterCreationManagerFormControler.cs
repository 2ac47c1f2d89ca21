/*
 * Supplies the column filter for the shared parameter creation form: five available fields and the
 * saved choice of which ones are selected. GetFilter builds the field list, then loads the
 * selection from the serialized configuration file. When no selection can be read, it saves a
 * default of the first three fields.
 */
using System.Collections.Generic;

using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Common.Controls.DataSerializations;

namespace BelveTra.Revit.Extentions.Forms.SharedParameterCreationManager
{
    internal class SharedParameterCreationManagerFormControler : BidBrowserControler
    {
        /// <summary>
        /// Both outputs start as null so they are assigned even if building fails. The outer catch
        /// swallows any exception, leaving each output as it was when the exception occurred.
        /// </summary>
        public override void GetFilter(out ElementFilter filter, out ElementFilterSelected filterSelected)
        {
            filter = null;
            filterSelected = null;
            try
            {
                ElementFilter filterCurrent = new ElementFilter();
                filterCurrent.Fields = new List<Field>();
                filterCurrent.Groups = new List<Group>();
                filterCurrent.SerializationName = "_SharedParameterCreationConfigurationData.xml";

                // Each field uses the same string for its Name and its mlCode.
                Field field = new Field();
                field.Name = "globalCaptionFileName";
                field.mlCode = "globalCaptionFileName";
                filterCurrent.Fields.Add(field);

                field = new Field();
                field.Name = "globalCaptionGroup";
                field.mlCode = "globalCaptionGroup";
                filterCurrent.Fields.Add(field);

                field = new Field();
                field.Name = "globalCaptionParameterName";
                field.mlCode = "globalCaptionParameterName";
                filterCurrent.Fields.Add(field);

                field = new Field();
                field.Name = "globalCaptionParameterType";
                field.mlCode = "globalCaptionParameterType";
                filterCurrent.Fields.Add(field);

                field = new Field();
                field.Name = "globalCaptionParameterGroup";
                field.mlCode = "globalCaptionParameterGroup";
                filterCurrent.Fields.Add(field);

                filter = filterCurrent;

                try
                {
                    // A read failure is treated the same as having no saved selection.
                    filterSelected = filter.DeserializeSelected();
                }
                catch
                {
                    filterSelected = null;
                }

                // The default selects file name, group and parameter name, leaves parameter type
                // and parameter group unselected, and has no groups.
                if (filterSelected == null)
                {
                    filterSelected = new ElementFilterSelected();
                    filterSelected.Fields = new List<string>();
                    filterSelected.Groups = new List<string>();
                    filterSelected.Fields.Add("globalCaptionFileName");
                    filterSelected.Fields.Add("globalCaptionGroup");
                    filterSelected.Fields.Add("globalCaptionParameterName");

                    // Writing the default back means a later call finds it instead of rebuilding
                    // it.
                    filter.SerializeSelected(filterSelected);
                }
            }
            catch
            {
            }
        }
    }
}
