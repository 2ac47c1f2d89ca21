/*
 * Builds the view model for one nogging block, choosing from the nogging type which sub view model
 * and which stud type it gets. Cut-opening noggings get a CutOpeningsInfoVM, and vertical free
 * noggings get a VerticalFreeNogingInfoVM plus a custom display name and visibility. All other
 * types get a NoggingInfoVM, with VerticalNogging mapped to the vertical nogging stud and the rest
 * to the plain nogging stud. Every block is created as a type-level configuration, never an
 * instance one.
 */
using System.CodeDom;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Forms;
using BelveTra.Repository;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Point = System.Windows.Point;
using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.MenuBuilder;
using BelveTra.Revit.WPFStyles.EventsHandlers;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;
using Prism.Events;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
    public static class NoggingVmFactory
    {
        public static NoggingBlockVm CreateStandard(NoggingSettings noggingSettings, ConfigurationType ct, TypeOfNogging typeOfNogging, int index, TypesFilter typesFilter, bool extendEndsEnabled,
            Document doc, IEventAggregator eventAggregator)
        {
            bool isInstanceConfiguration = false;

            // Cut-opening blocks have no NoggingInfoVM, so they get no index, no Roman numeral and
            // none of the shared external/internal, split or siding settings.
            if (typeOfNogging == TypeOfNogging.CutOpeningsNogging)
            {
                CutOpeningsInfoVM cutOpeningVm = new CutOpeningsInfoVM(noggingSettings.Settings, typesFilter, ct);
                return new NoggingBlockVm(noggingSettings, null, noggingSettings.Block, extendEndsEnabled, StudType.CutOpeningStud, ct, isInstanceConfiguration, typesFilter, doc, typeOfNogging, eventAggregator, cutOpeningVm);
            }
            else if (typeOfNogging == TypeOfNogging.VerticalFreeNogging)
            {
                // Settings is cast with as, so settings that are not of the vertical free type
                // arrive as null. The sub view model goes into the last constructor slot, where
                // the block treats it as its vertical free part. OrderNumber is set to 99 in
                // memory only, because that field is not serialized.
                VerticalFreeNogingInfoVM horAdditionalVm = new VerticalFreeNogingInfoVM(noggingSettings.Settings as VerticalFreeNogingInfo, typesFilter, ct, noggingSettings);
                noggingSettings.OrderNumber = 99;
                NoggingBlockVm ret = new NoggingBlockVm(noggingSettings, null, noggingSettings.Block, extendEndsEnabled, StudType.VerticalNoggingStud, ct, isInstanceConfiguration, typesFilter, doc, typeOfNogging, eventAggregator, null, null, horAdditionalVm);
                // Overrides the TAG set by the constructor and supplies a fixed localized display
                // name; visibility follows TreeNodesInfoVM.IsConcreteVisible.
                ret.TAG = "CustomDisplayName";
                ret.DisplayName = FramingLocalizationUtils.GetString("globalCaptionVerticalFreeNoggingSecondaryFrame");
                ret.IsVisible = TreeNodesInfoVM.IsConcreteVisible();
                return ret;
            }
            else
            {
                // Only this branch uses index, which becomes the NoggingInfoVM's index and so the
                // block's Roman numeral.
                NoggingInfoVM otherSettingsVM = new NoggingInfoVM(noggingSettings.Settings, ct, typeOfNogging, index, typesFilter, extendEndsEnabled);

                // Both remaining cases share the same kind of NoggingInfoVM and differ only in
                // stud type. In CreateRuleParameters, the stud type decides which split option may
                // be added and whether the external/internal choice appears.
                if (typeOfNogging == TypeOfNogging.VerticalNogging)
                {
                    return new NoggingBlockVm(noggingSettings, otherSettingsVM, noggingSettings.Block, extendEndsEnabled, StudType.VerticalNoggingStud, ct, isInstanceConfiguration, typesFilter, doc, typeOfNogging, eventAggregator);
                }
                else
                {
                    return new NoggingBlockVm(noggingSettings, otherSettingsVM, noggingSettings.Block, extendEndsEnabled, StudType.NoggingStud, ct, isInstanceConfiguration, typesFilter, doc, typeOfNogging, eventAggregator);
                }
            }
        }
    }
}
