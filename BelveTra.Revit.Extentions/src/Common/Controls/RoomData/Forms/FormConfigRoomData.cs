/*
 * Shows the RoomsData properties as a checked list and, on OK, writes each check state back to the
 * matching property's Value. Any grouping field missing from the properties is added first, so the
 * list always offers it. The compact variant also saves the updated settings to XML after OK.
 */
using System.Linq;
using System.Windows.Forms;
using BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses;

namespace BelveTra.Revit.Extentions.Common.Controls.RoomData.Forms
{
    /// <summary>Switches the options of the room data table (columns shown, grouping fields) on and off.</summary>
    public class FormConfigRoomData : Form
    {
        public CheckedListBox checkedListBoxProperties = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };

        public RoomsData RoomData { get; }

        public FormConfigRoomData(RoomsData roomData, string title)
        {
            RoomData = roomData;
            Text = title;
            // The missing fields are added to the caller's RoomsData itself and stay there even if
            // the dialog is cancelled.
            foreach (string field in RoomsData.GroupingFields.Where(f => !roomData.Properties.Any(p => p.Name == f)))
                roomData.Properties.Add(new RoomsDataProperty { Name = field });
            foreach (RoomsDataProperty property in roomData.Properties)
                checkedListBoxProperties.Items.Add(property.Name, property.Value);
            var buttonOk = new Button { Dock = DockStyle.Bottom, Text = "OK", DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] { checkedListBoxProperties, buttonOk });
            FormClosed += (s, e) =>
            {
                if (DialogResult != DialogResult.OK) return;
                for (int i = 0; i < roomData.Properties.Count; i++)
                    roomData.Properties[i].Value = checkedListBoxProperties.GetItemChecked(i);
            };
        }
    }

    /// <summary>The options of the compact room data table, saved on OK for the next table.</summary>
    public class FormConfigRoomDataCompact : FormConfigRoomData
    {
        public FormConfigRoomDataCompact(RoomsData roomData, string title) : base(roomData, title)
        {
            FormClosed += (s, e) =>
            {
                // This handler was subscribed after the base one, so it runs second and saves
                // values that already hold the new checks.
                if (DialogResult == DialogResult.OK)
                    BelveTra.Utilities.AppDomainUtils.ApplicationData.SerializeXml(roomData, RoomsData.CompactFileName);
            };
        }
    }
}
