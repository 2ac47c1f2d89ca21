/*
 * Draws a preview of a custom join onto the control's canvas. Whenever the DataContext changes,
 * the control subscribes to the view model's item collection and that collection's property
 * changes. It then redraws. Every later change to the items triggers a full redraw through
 * CustomJoinChanged. Each redraw creates a new drawing strategy for the canvas, chosen from the
 * JoinType property and the view model.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.View.DrawStrategies;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.WPFStyles.EventsHandlers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.View.UserControls
{
    /// <summary>
    /// Interaction logic for PreviewOpening.xaml
    /// </summary>
    public partial class PreviewOpening : UserControl
    {
        /// <summary>
        /// The default value is built once, when the property is registered, so
        /// GLOBAL_STATE.IsWoodTool() is read only at that moment. Every instance that never sets
        /// JoinType shares this same L-join identity.
        /// </summary>
        public static readonly DependencyProperty JoinTypeProperty =
            DependencyProperty.Register("JoinType", typeof(CustomJoinTypeIdentity), typeof(PreviewOpening), new PropertyMetadata(new CustomJoinTypeIdentity(WallJoinType.L, GLOBAL_STATE.IsWoodTool(), CustomJoinVmRepository.GetNoneConfigurationType())));

        public CustomJoinTypeIdentity JoinType
        {
            get => (CustomJoinTypeIdentity) GetValue(JoinTypeProperty);
            set => SetValue(JoinTypeProperty, value);
        }
        
        public PreviewOpening()
        {
            InitializeComponent();
        }

       
        /// <summary>
        /// The checks run in a fixed order and the first match wins. A nogging that draws like a
        /// stud skips the nogging strategy and falls through to the plate, header/sill,
        /// reinforcement and wall-end checks. Wall-end joins are the fallback when nothing else
        /// matches.
        /// </summary>
        private void CustomJoinChanged()
        {
            if (JoinType.IsNogging() && !JoinType.DrawLikeStud())
            {
                var customJoinNoggings = new CustomJoinNoggings(canvas);
                customJoinNoggings.CustomJoinChanged(DataContext as CustomJoinVm, JoinType);
                return;
            }

            if (JoinType.IsPlate())
            {
                var customJoinNoggings = new CustomJoinPlates(canvas);
                customJoinNoggings.CustomJoinChanged(DataContext as CustomJoinVm, JoinType);
                return;
            }
            if (JoinType.IsCustomHeadersSills())
            {
                var customJoinNoggings = new CustomJoinHeaders(canvas);
                customJoinNoggings.CustomJoinChanged(DataContext as CustomJoinVm, JoinType);
                return;
            }

            if (IsWallReinfocementJoin())
            {
                var customJoinNoggings = new CustomJoinReinforcement(canvas);
                customJoinNoggings.CustomJoinChanged(DataContext as CustomJoinVm, JoinType);
                return;
            }

            {
                var customJoinNoggings = new CustomJoinWallEndJoins(canvas);
                customJoinNoggings.CustomJoinChanged(DataContext as CustomJoinVm, JoinType);
            }
        }

        private bool IsWallReinfocementJoin()
        {
            // This throws if DataContext is not a CustomJoinVm. It is only reached when none of
            // the earlier join-type checks matched.
            return (DataContext as CustomJoinVm).IsWallReinforcementEnviroment;
        }

        /// <summary>
        /// Any exception thrown here is swallowed, and that also skips the redraw. Examples are
        /// Items not being an ObservableCollection&lt;ItemInJoinVm&gt; or a failing strategy. The
        /// subscriptions are weak, so the view model does not keep this control alive.
        /// </summary>
        private void PreviewOpening_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                var customJoinVm = DataContext as CustomJoinVm;
                if (customJoinVm != null)
                {
                    ((ObservableCollection<ItemInJoinVm>) customJoinVm.Items).CollectionChanged += EventHandlerUtils.MakeWeakSpecial<NotifyCollectionChangedEventHandler>(
                        CollectionChanged,
                        h => ((ObservableCollection<ItemInJoinVm>) customJoinVm.Items).CollectionChanged -= CollectionChanged);

                    customJoinVm.Items.PropertyChanged += EventHandlerUtils.MakeWeakSpecial<PropertyChangedEventHandler>(
                        PropertyChanged,
                        h => customJoinVm.Items.PropertyChanged -= PropertyChanged);
                }

                // This redraws even when DataContext is null. In that case the reinforcement check
                // throws unless an earlier join-type branch matched, and the catch absorbs the
                // error.
                CustomJoinChanged();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// This ignores which property changed and always redraws the whole preview.
        /// </summary>
        private void PropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            CustomJoinChanged();
        }

        /// <summary>
        /// Adds, removes and moves all trigger the same full redraw.
        /// </summary>
        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            CustomJoinChanged();
        }
    }
}
