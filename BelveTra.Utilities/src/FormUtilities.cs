using System.Windows.Forms;

namespace BelveTra.Utilities
{
    /// <summary>
    /// Finds the tools' open windows by form name.
    /// </summary>
    public static class FormUtilities
    {
        public static Form GetFormOpen(string formName)
        {
            return Application.OpenForms[formName];
        }

        /// <summary>
        /// True when the form is open; it is then brought to the front.
        /// </summary>
        public static bool CheckIfFormIsAlreadyOpenAndBringToFron(string formName)
        {
            Form form = GetFormOpen(formName);
            if (form == null)
                return false;
            form.BringToFront();
            return true;
        }

        public static void CloseForm(string formName)
        {
            GetFormOpen(formName)?.Close();
        }
    }
}
