/*
 * Shows the extensible storage schemas returned by Schema.ListSchemas in a grid dialog and lets
 * the user erase selected ones. ManageSchemas copies each schema's main properties and GUID into a
 * DataTable, opens FormShowData on it and subscribes to the form's ShowDataAfterShown event. That
 * handler adds a Delete Schemas item to the grid's context menu. Its click handler erases each
 * selected schema and its entities in the document that ManageSchemas stored in _doc, so _doc is
 * set before the dialog opens and read only while it is open.
 */
using BelveTra.Revit.Extentions.Common.Forms;
using BelveTra.ElementUtils.ExtensibleStorageUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Data;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common {
    public class MySchemaManager {
        private Document _doc;
        public void ManageSchemas(Document doc) {
            _doc = doc;
            // Schema.ListSchemas returns the schemas loaded in memory, so the list can include
            // schemas that have no entities in this document.
            System.Collections.Generic.IList<Schema> schemas = Schema.ListSchemas();

            System.Data.DataTable table = new System.Data.DataTable();
            table.Columns.Add("SchemaName");
            table.Columns.Add("Documentation");
            table.Columns.Add("VendorId");
            table.Columns.Add("WriteAccessLevel");
            // The GUID column is typed as Guid; the delete handler turns the cell back into its
            // string form to name the schema.
            table.Columns.Add("GUID", typeof(System.Guid));

            foreach (Schema schema in schemas) {
                table.Rows.Add(schema.SchemaName, schema.Documentation, schema.VendorId,
                               schema.WriteAccessLevel.ToString(), schema.GUID);
            }

            FormShowData oFormShowData = new FormShowData(table.DefaultView, "Schema Manager",
                                                          DataGridViewSelectionMode.FullRowSelect,
                                                          null, null, null, -1,
                                                          new System.Drawing.Size(550, 300), null);
            oFormShowData.InitGridContextMenuStrip(oFormShowData);
            //Дополнительные пункты контекстного меню
            oFormShowData.ShowDataAfterShown += CheckParametersValuesAll_ShowDataAfterShown;
            // The dialog is modal, so every deletion runs while this call is still waiting here.
            oFormShowData.ShowDialog();
        }

        private void CheckParametersValuesAll_ShowDataAfterShown(object        sender,
                                                                 System.EventArgs e) {
            FormShowData oFormShowData = sender as FormShowData;

            if (oFormShowData != null) {
                // Удалить Schemas
                ToolStripMenuItem miDeleteSchemas = new ToolStripMenuItem();
                miDeleteSchemas.Name   = "miDeleteSchemas";
                miDeleteSchemas.Text   = "Delete Schemas";
                miDeleteSchemas.Click += miDeleteSchemas_Click;

                oFormShowData.GridContextMenuStrip.Items.Add(miDeleteSchemas);
            }
        }

        private void miDeleteSchemas_Click(object        sender,
                                           System.EventArgs e) {
            ToolStripMenuItem mi = sender as ToolStripMenuItem;

            if (mi != null) {
                ContextMenuStrip cms = mi.GetCurrentParent() as ContextMenuStrip;
                // The form is found from the control the context menu was opened on, not from the
                // menu item itself.
                FormShowData oFormShowData = cms.SourceControl.FindForm() as FormShowData;

                if (oFormShowData != null) {
                    // In FullRowSelect mode, clicking any cell selects its whole row, so each
                    // selected row yields one erase call.
                    foreach (DataGridViewRow item in oFormShowData.dataGrid.SelectedRows) {
                        SchemaUtils.EraseSchemaAndAllEntities(
                                                              item.Cells["GUID"].Value.ToString(), _doc);
                    }
                }
            }
        }
    }
}
