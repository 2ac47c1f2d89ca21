// Stand-in for WPF's PresentationFramework under Mono (see PresentationFramework.csproj): the
// window and control types the progress window (001 Ac.ProgressBar) is built from, empty, so that
// its static state loads where the window is never shown; Control and Image, which 005's command
// provider and its items hold, so that the commands load too. A window built in code (016's licence
// dialogs) is shown as a Windows Forms form made from its content: a stack panel as a flow of
// controls, text boxes, buttons (the default one the form's accept button) and text blocks.
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace System.Windows
{
    public class FrameworkElement : UIElement
    {
        public double Width { get; set; } = double.NaN;
        public Thickness Margin { get; set; }
    }

    public struct Thickness
    {
        public Thickness(double uniformLength) { Left = Top = Right = Bottom = uniformLength; }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public class Window : ContentControl
    {
        private Forms.Form _form;
        private bool? _dialogResult;

        public string Title { get; set; }
        public SizeToContent SizeToContent { get; set; }

        /// <summary>Setting it closes the shown window, whose ShowDialog then returns it.</summary>
        public bool? DialogResult
        {
            get => _dialogResult;
            set { _dialogResult = value; _form?.Close(); }
        }

        /// <summary>Null when the window is closed without a DialogResult.</summary>
        public bool? ShowDialog()
        {
            _dialogResult = null;
            using (_form = new Forms.Form { Text = Title, AutoSize = SizeToContent != SizeToContent.Manual, AutoSizeMode = Forms.AutoSizeMode.GrowAndShrink, StartPosition = Forms.FormStartPosition.CenterScreen })
            {
                _form.Controls.Add(ToControl(Content as UIElement));
                _form.ShowDialog();
            }
            _form = null;
            return _dialogResult;
        }

        private Forms.Control ToControl(UIElement element)
        {
            Forms.Control control;
            switch (element)
            {
                case StackPanel panel:
                    control = new FlowPanel { AutoSize = true, WrapContents = false, FlowDirection = panel.Orientation == Orientation.Horizontal ? Forms.FlowDirection.LeftToRight : Forms.FlowDirection.TopDown };
                    control.Controls.AddRange(panel.Children.Select(ToControl).ToArray());
                    break;
                case TextBox box:
                    control = new Forms.TextBox { Text = box.Text };
                    control.TextChanged += (s, e) => box.Text = ((Forms.TextBox)s).Text;
                    break;
                case Button button:
                    control = new Forms.Button { Text = button.Content?.ToString() };
                    control.Click += (s, e) => button.OnClick();
                    if (button.IsDefault) _form.AcceptButton = (Forms.Button)control;
                    break;
                default:
                    control = new Forms.Label { Text = (element as TextBlock)?.Text, AutoSize = true };
                    break;
            }
            var framework = element as FrameworkElement;
            if (!double.IsNaN(framework?.Width ?? double.NaN)) control.Width = (int)framework.Width;
            Thickness margin = framework?.Margin ?? default;
            control.Margin = new Forms.Padding((int)margin.Left, (int)margin.Top, (int)margin.Right, (int)margin.Bottom);
            control.Left = (int)margin.Left;
            control.Top = (int)margin.Top;
            return control;
        }

        /// <summary>A stack panel's flow, whose text is the text of its controls, as a form's.</summary>
        private class FlowPanel : Forms.FlowLayoutPanel
        {
            public override string Text => string.Join(" ", Controls.Cast<Forms.Control>().Select(c => c.Text).Where(t => t.Length > 0));
        }
    }
}

namespace System.Windows.Controls
{
    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class ProgressBar
    {
    }

    public class Border
    {
    }

    public class Control : FrameworkElement
    {
    }

    public class Image
    {
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class Button : ButtonBase
    {
        public bool IsDefault { get; set; }
    }

    public class TextBox : Control
    {
        public string Text { get; set; } = string.Empty;
    }

    public class UIElementCollection : Collections.ObjectModel.Collection<UIElement>
    {
        public new int Add(UIElement element)
        {
            base.Add(element);
            return Count - 1;
        }
    }

    public class Panel : FrameworkElement
    {
        public UIElementCollection Children { get; } = new UIElementCollection();
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; } = Orientation.Vertical;
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        internal void OnClick() => Click?.Invoke(this, new RoutedEventArgs());
    }
}
