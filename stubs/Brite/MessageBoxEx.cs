// Stand-in for Brite.Controls (extended message box): a message box whose buttons carry values and
// which can show an option check box. Show returns the value of the button pressed (empty when the
// box is closed without one); the first button is the default.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Brite.Controls
{
    public enum MessageBoxExIcons
    {
        None,
        Information,
        Question,
        Warning,
        Error
    }

    public class MessageBoxExButton
    {
        public MessageBoxExButton(string value, string text)
        {
            Value = value;
            Text = text;
        }

        public string Value { get; }
        public string Text { get; }
    }

    public class MessageBoxExInfo
    {
        public IWin32Window FormOwner { get; set; }
        public string Title { get; set; } = "";
        public string Text { get; set; } = "";
        public MessageBoxExIcons Icon { get; set; }
        public List<MessageBoxExButton> Buttons { get; set; } = new List<MessageBoxExButton>();
        public bool UseOptionCheck { get; set; }
        public string OptionCheckText { get; set; } = "";
        public bool? OptionCheckValue { get; set; }
    }

    public static class MessageBoxEx
    {
        /// <summary>The box with the text, caption, buttons and icon given directly.</summary>
        public static string Show(string text, string caption, List<MessageBoxExButton> buttons, MessageBoxExIcons icon) =>
            Show(new MessageBoxExInfo { Text = text, Title = caption, Buttons = buttons ?? new List<MessageBoxExButton>(), Icon = icon });

        public static string Show(MessageBoxExInfo info)
        {
            string result = "";
            using (var form = new Form { Text = info.Title, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink })
            {
                var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Dock = DockStyle.Fill };
                panel.Controls.Add(new Label { Text = info.Text, AutoSize = true, MaximumSize = new Size(480, 0) });
                CheckBox check = null;
                if (info.UseOptionCheck)
                {
                    check = new CheckBox { Text = info.OptionCheckText, Checked = info.OptionCheckValue == true, AutoSize = true };
                    panel.Controls.Add(check);
                }
                var buttons = new FlowLayoutPanel { AutoSize = true };
                foreach (var b in info.Buttons)
                {
                    var button = new Button { Text = b.Text.Replace("_", "&"), AutoSize = true };
                    button.Click += (s, e) => { result = b.Value; form.Close(); };
                    buttons.Controls.Add(button);
                }
                panel.Controls.Add(buttons);
                form.Controls.Add(panel);
                form.AcceptButton = buttons.Controls.OfType<Button>().FirstOrDefault();
                form.ShowDialog(info.FormOwner);
                if (check != null)
                {
                    info.OptionCheckValue = check.Checked;
                }
            }
            return result;
        }
    }
}
