/*
 * Shows messages and yes/no questions in WPF message boxes; plain messages use the question icon
 * and errors the hand icon.
 */
using System.Windows;

namespace BelveTra.Revit.FramingDimensioning.Common.Messaging
{
    public class DefaultMessenger : IMessenger
    {


        public void ShowMessage(string text, string caption)
        {
            ShowMessage(text, caption, MessageBoxImage.Question);
        }

        public void ShowError(string text, string caption)
        {
            ShowMessage(text, caption, MessageBoxImage.Hand);
        }

        public bool AskQuestion(string text, string caption)
        {
            // True only when the user picks Yes.
            return MessageBox.Show(text, caption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// The icon argument is what separates this private overload from the public two-argument
        /// one.
        /// </summary>
        private void ShowMessage(string text, string caption, MessageBoxImage image)
        {
            MessageBox.Show(text, caption, MessageBoxButton.OK, image);
        }
    }
}
