// Stand-in for TestStack.White (UI automation): finds the open windows of a process, their modal
// windows and their controls by automation id (a control's Name), and clicks buttons and picks
// combo box items. It drives the process's own Windows Forms windows; the call is marshalled to the
// thread that owns a window, as automation calls from another thread are.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Forms = System.Windows.Forms;
using TestStack.White.UIItems.WindowItems;

namespace TestStack.White
{
    public class Application
    {
        private readonly Process _process;

        private Application(Process process) { _process = process; }

        public static Application Attach(Process process) => new Application(process);

        /// <summary>The top-level windows of the process (only this process's windows can be reached).</summary>
        public List<Window> GetWindows() =>
            _process.Id != Process.GetCurrentProcess().Id ? new List<Window>()
            : Forms.Application.OpenForms.Cast<Forms.Form>().Where(f => Window.On(f, () => f.Owner == null)).Select(f => new Window(f)).ToList();
    }
}

namespace TestStack.White.UIItems.Finders
{
    public class SearchCriteria
    {
        internal string AutomationId { get; private set; }

        public static SearchCriteria ByAutomationId(string id) => new SearchCriteria { AutomationId = id };
    }
}

namespace TestStack.White.UIItems
{
    public class UIItem
    {
        internal Forms.Control Control { get; set; }
    }

    public class Button : UIItem
    {
        public void Click() => WindowItems.Window.On(Control, () => { ((Forms.Button)Control).PerformClick(); return true; });
    }
}

namespace TestStack.White.UIItems.ListBoxItems
{
    public class ListItem
    {
        public string Text { get; internal set; }
    }

    public class ComboBox : UIItem
    {
        private Forms.ComboBox Box => (Forms.ComboBox)Control;

        public List<ListItem> Items => WindowItems.Window.On(Control, () => Box.Items.Cast<object>().Select(i => new ListItem { Text = Box.GetItemText(i) }).ToList());

        /// <summary>Selects the item with the text.</summary>
        public void SetValue(object value) => WindowItems.Window.On(Control, () => Box.SelectedIndex = Box.FindStringExact(value?.ToString()));
    }
}

namespace TestStack.White.UIItems.WindowItems
{
    public class Window
    {
        private readonly Forms.Form _form;

        internal Window(Forms.Form form) { _form = form; }

        public string Title => On(_form, () => _form.Text);

        public List<Window> ModalWindows() => On(_form, () => _form.OwnedForms.Where(f => f.Visible).Select(f => new Window(f)).ToList());

        /// <summary>The control with the automation id; throws when the window has none.</summary>
        public T Get<T>(Finders.SearchCriteria criteria) where T : UIItem, new()
        {
            Forms.Control control = On(_form, () => _form.Controls.Find(criteria.AutomationId, true).FirstOrDefault())
                ?? throw new InvalidOperationException("No control with automation id " + criteria.AutomationId);
            return new T { Control = control };
        }

        internal static TResult On<TResult>(Forms.Control control, Func<TResult> read) =>
            control.InvokeRequired ? (TResult)control.Invoke(read) : read();
    }
}
