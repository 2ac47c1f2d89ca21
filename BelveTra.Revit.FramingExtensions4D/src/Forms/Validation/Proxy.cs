/*
 * A hidden element that relays a value from its In property to its Out property. In pushes each
 * new value to Out, but only while Out has a binding. Out binds two-way by default. When Out
 * changes with a non-local base value that differs from In, it is set back to In on the
 * dispatcher.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Validation {
    public class Proxy : FrameworkElement {
        public Proxy() { this.Visibility = Visibility.Hidden; }

        #region In
        /// <summary>
        /// If Out has no binding, In only stores the value and nothing reaches Out.
        /// </summary>
        public static readonly DependencyProperty InProperty =
            DependencyProperty.Register("In", typeof(object), typeof(Proxy), new FrameworkPropertyMetadata(
                (p, args) => { if (BindingOperations.GetBinding(p, OutProperty) != null) { (p as Proxy).Out = args.NewValue; } })
            { BindsTwoWayByDefault = false, DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, });

        public object In { get { return GetValue(InProperty); } set { SetValue(InProperty, value); } }
        #endregion

        #region Out
        public static readonly DependencyProperty OutProperty =
            DependencyProperty.Register("Out", typeof(object), typeof(Proxy), new FrameworkPropertyMetadata(
                (p, args) => {
                    // A value whose base source is Local is left as it is, so only values from
                    // other sources are put back to In.
                    if (DependencyPropertyHelper.GetValueSource(p, args.Property).BaseValueSource != BaseValueSource.Local) {
                        var proxy = p as Proxy;
                        var oldValue = proxy.In;
                        // This is an object reference comparison, so two equal boxed values that
                        // are separate objects still count as different.
                        if (args.NewValue != oldValue) {
                            // delay is needed because the Out is validated when the In changes
                            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.DataBind, new System.Action(() => {
                                // In is read when the queued call runs, not when it was queued, so
                                // Out receives the latest In.
                                proxy.Out = proxy.In;
                            }));
                        }
                    }
                })
            { BindsTwoWayByDefault = true, DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, });

        public object Out {
            get { return GetValue(OutProperty); }
            set { SetValue(OutProperty, value); }
        }
        #endregion
    }
}
