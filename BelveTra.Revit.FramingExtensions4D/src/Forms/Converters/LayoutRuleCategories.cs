/*
 * Binding helpers for the rule editing views: multi-value converters that reshape bound values,
 * and an invisible element that mirrors one property into another. LayoutRuleCategories filters
 * and relabels the enumeration members offered for a layout rule, while RuleAndGroupName and
 * SimpleMultiBindingConverter bundle several bound values into one object. Each converter returns
 * itself from ProvideValue so XAML can use it inline. Each ConvertBack throws, so these converters
 * fit only one-way bindings.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Converters;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Resources;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using Ac.Mui;
using Localization = Ac.Mui.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
    public class LayoutRuleCategories : MarkupExtension, IMultiValueConverter
    {
        public LayoutRuleCategories() { }

        /// <summary>
        /// Expects values[0] to be the array of enumeration members and values[1] a fallback. The
        /// fallback is returned when values[0] is null, is neither of the two member array types,
        /// or a lookup throws.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values[0] != null)
                {
                    object container = values[0], valueIn = values[1];

                    if (values[0] is MultilangEnumerationExtension.EnumerationMember[])
                    {
                        List<MultilangEnumerationExtension.EnumerationMember>  allItems = (values[0] as MultilangEnumerationExtension.EnumerationMember[]).ToList();
                        List<MultilangEnumerationExtension.EnumerationMember> filtered = new List<MultilangEnumerationExtension.EnumerationMember>();
                        // Used only for its IsRelativeDistance and IsFixedSpacing tests on each
                        // member value.
                        LayoutRuleConverter lc = new LayoutRuleConverter(true, true, LayoutDirection.StartEnd);
                        foreach(var dimension in allItems)
                        {
                            // Matching is by caption text against the current localized strings. A
                            // member is dropped when its caption is the fixed maximal spacing
                            // label, or when its value counts as a relative distance or as fixed
                            // spacing.
                            if (dimension.Description != Localization.GetString("labelFixedMaximalSpacing") && !lc.IsRelativeDistance(dimension.Value))
                            {
                                if(dimension.Description == Localization.GetString("globalCaptionFixedNumberFixedSpacing"))
                                {
                                    // The description is changed on the member object itself, so
                                    // the new caption also shows in the source array and anywhere
                                    // else that member is displayed.
                                    dimension.Description = Localization.GetString("globalCaptionFixedNumberFixedLength");
                                }
                                // This test runs after the relabel, so a member dropped here still
                                // keeps its new caption. Example: members captioned with the
                                // labelFixedMaximalSpacing text, the
                                // globalCaptionFixedNumberFixedSpacing text and one other yield at
                                // most the last two, with the second renamed.
                                if (!lc.IsFixedSpacing(dimension.Value))
                                    filtered.Add(dimension);
                            }   
                        }

                        return filtered.ToArray();
                    }

                    if (values[0] is MultilangEnumerationExtensionOrdered.EnumerationMember[])
                    {
                        List<MultilangEnumerationExtensionOrdered.EnumerationMember> filtered = new List<MultilangEnumerationExtensionOrdered.EnumerationMember>();
                        LayoutRuleConverter lc = new LayoutRuleConverter(true, true, LayoutDirection.StartEnd);
                        foreach (var dimension in (values[0] as MultilangEnumerationExtensionOrdered.EnumerationMember[]).ToList())
                        {
                            if (dimension.Description != Localization.GetString("labelFixedMaximalSpacing") && !lc.IsRelativeDistance(dimension.Value))
                            {
                                if (dimension.Description == Localization.GetString("globalCaptionFixedNumberFixedSpacing"))
                                {
                                    dimension.Description = Localization.GetString("globalCaptionFixedNumberFixedLength");
                                }
                                if (!lc.IsFixedSpacing(dimension.Value))
                                    filtered.Add(dimension);
                            }
                                
                        }

                        return filtered.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return values[1];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) { throw new NotSupportedException("Not implemented"); }
        public override object ProvideValue(IServiceProvider serviceProvider) { return this; }
    }

    public class RuleAndGroupName : MarkupExtension, IMultiValueConverter
    {
        public RuleAndGroupName() { }

        /// <summary>
        /// Builds a new SDRuleWithGroupName on each call from the rule in values[0] and the group
        /// name in values[1]. When a third value is bound, the details configuration comes from
        /// values[2].
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values[0] != null)
                {
                    BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules.SDRuleWithGroupName targetItem = new BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules.SDRuleWithGroupName();
                    // The as casts leave rule, Name or DetailsConfig null when the bound value has
                    // another type; they raise no error.
                    targetItem.rule = values[0] as BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules.SDRule;
                    targetItem.Name = values[1] as string;
                    if(values.Length > 2)
                    {
                        targetItem.DetailsConfig = values[2] as BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs.SmartDetailsConfiguration;
                    }
                    return targetItem;
                }
            }
            catch { }
            // With no rule bound, the group name value itself is passed through.
            return values[1];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) { throw new NotSupportedException("Not implemented"); }
        public override object ProvideValue(IServiceProvider serviceProvider) { return this; }
    }

    /// <summary>
    /// Hands the bound values array to the target unchanged, in the order of the child bindings, so
    /// one target property can carry several values.
    /// </summary>
    public class SimpleMultiBindingConverter : MarkupExtension, IMultiValueConverter
    {
        public SimpleMultiBindingConverter() { }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return values;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) { throw new NotSupportedException("Not implemented"); }
        public override object ProvideValue(IServiceProvider serviceProvider) { return this; }
    }

    /// <summary>
    /// A change of In is copied to Out. A change to Out that does not come from a local value is
    /// reset to In at data-binding priority, so Out follows In.
    /// </summary>
    public class ProxyInOut : FrameworkElement
    {
        public static DependencyProperty InProperty;
        public static DependencyProperty OutProperty;

        public ProxyInOut()
        {
            Visibility = Visibility.Collapsed;
        }

        static ProxyInOut()
        {
            InProperty = DependencyProperty.Register("In", typeof(object), typeof(ProxyInOut), new FrameworkPropertyMetadata((DependencyObject p, DependencyPropertyChangedEventArgs args) =>
            {
                // In is pushed to Out only when Out has a binding; otherwise Out keeps its
                // previous value.
                if (BindingOperations.GetBinding(p, OutProperty) != null)
                {
                    (p as ProxyInOut).Out = args.NewValue;
                }
            })
            {
                BindsTwoWayByDefault = false,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            OutProperty = DependencyProperty.Register("Out", typeof(object), typeof(ProxyInOut), new FrameworkPropertyMetadata((DependencyObject p, DependencyPropertyChangedEventArgs args) =>
            {
                // Locally set values are left alone, while values from any other source are
                // checked against In.
                if (DependencyPropertyHelper.GetValueSource(p, args.Property).BaseValueSource != BaseValueSource.Local)
                {
                    ProxyInOut proxy = (p as ProxyInOut);
                    var newValue = proxy.In;
                    // The != compares object references, so two separately boxed doubles holding
                    // 1.0 still count as different and queue a reset.
                    if (args.NewValue != newValue)
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, (System.Action)(() =>
                        {
                            // Deferred through the current dispatcher at DataBind priority instead
                            // of being set inside the change callback.
                            proxy.Out = proxy.In;
                        }));
                }
            })
            {
                // Out binds two-way by default, so a plain binding on Out writes the mirrored In
                // value back to its source as soon as it changes.
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
        }

        public object In
        {
            get { return GetValue(InProperty); }
            set { SetValue(InProperty, value); }
        }

        public object Out
        {
            get { return GetValue(OutProperty); }
            set { SetValue(OutProperty, value); }
        }
    }

    class TagSymbolsByCategory
    {

        public TagSymbolsByCategory()
        {
        }

    }
}
