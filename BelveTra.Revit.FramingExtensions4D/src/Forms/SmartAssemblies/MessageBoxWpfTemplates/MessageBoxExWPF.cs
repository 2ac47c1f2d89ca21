using System.Linq;
using Brite.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.MessageBoxWpfTemplates
{
    /// <summary>
    /// Message box with buttons that carry values and an option check box, whose text is filled
    /// from the message data (the numbered places of SmartAssembliesMessageData).
    /// </summary>
    public static class MessageBoxExWPF
    {
        /// <summary>
        /// Shows the message; returns the value of the button pressed and sets info.OptionCheckValue.
        /// </summary>
        public static string Show(MessageBoxExInfo info, object data)
        {
            if (data is SmartAssembliesMessageData message)
            {
                var places = new[] { message.Zero, message.One, message.Two, message.Three, message.Four, message.Five };
                info.Text = string.Join("\n", new[] { info.Text }.Concat(places).Where(x => !string.IsNullOrEmpty(x)));
            }
            return MessageBoxEx.Show(info);
        }
    }
}
