/*
 * Supplies the view models for the repair dialog, with one combo box row for each group of missing
 * types. Choosing any value other than the "-1" placeholder writes the chosen UID into the row's
 * missing type and into every other entry of its group, updating each one against the static
 * document. It then reports the old identity and the new target through the fix callback.
 * RepairMissingTypesVM only holds the rows the dialog binds to.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Common.Model;
using BelveTra.CommonControls.UI.DisplayModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes.FixTypes
{
    public class MissingItemVM : ComboBoxVm<string>
    {
        public ITypeUIDAndUpdate MissingType;
        private IEnumerable<ITypeUIDAndUpdate> _otherOfSameType;
        
        private Action<string, string> _typeIsChangingFromTo;

        private Action<SerializedType, ITypeUIDAndUpdate> _onTypeFixes;

        public MissingItemVM(ITypeUIDAndUpdate missingType, string name, string currentMissingTypeUID, 
            IEnumerable<ITypeUIDAndUpdate> otherOfSameType, 
            Action<string, string> typeIsChangingFromTo, Action<SerializedType, ITypeUIDAndUpdate> onTypeFixes)
        {
            _onTypeFixes = onTypeFixes;
            _otherOfSameType = otherOfSameType;
            MissingType = missingType;
            Name = name;
            // The base property is set directly, so the initial value skips the overriding setter
            // and triggers no replacement.
            base.CurrentItem = currentMissingTypeUID;
            _typeIsChangingFromTo = typeIsChangingFromTo;
        }

        public string Name { get; set; }

        public override string CurrentItem 
        { 
            get => base.CurrentItem; 
            set
            {
                try
                {
                    // "-1" is the placeholder entry at the top of the list, and selecting it
                    // leaves the types and the current selection unchanged.
                    if (value != "-1")
                    {
                        // The old family, name and UID are captured before the UID is overwritten,
                        // because the callback needs the old identity to find the matching
                        // entries; the zeros and false fill the remaining constructor arguments.
                        SerializedType oldType =
                            new SerializedType(MissingType.MissingTypeFamilyName,
                            MissingType.MissingTypeName, MissingType.TypeUID, 0d, 0d, false);

                        MissingType.TypeUID = value;
                        MissingType.Update(GLOBAL_SETTINGS.DocumentStatic);

                        // The selection is stored only after Update succeeds, so an exception
                        // thrown by Update leaves the previous selection in place.
                        base.CurrentItem = value;

                        _otherOfSameType.ForEachExt(other =>
                        {
                            other.TypeUID = value;
                            other.Update(GLOBAL_SETTINGS.DocumentStatic);
                        });

                        // The missing type itself is passed as the target, and the receivers read
                        // its NewTypeUID.
                        _onTypeFixes?.Invoke(oldType, MissingType);
                    }                                    
                }
                catch { }                
            }
        }
    }

    public class RepairMissingTypesVM
    {
        public ObservableCollection<MissingItemVM> Items { get; set; } = new ObservableCollection<MissingItemVM>();
    }
}
