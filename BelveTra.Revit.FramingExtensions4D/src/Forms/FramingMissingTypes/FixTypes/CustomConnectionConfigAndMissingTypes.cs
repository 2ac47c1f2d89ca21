/*
 * Pairs a custom join configuration with its list of missing type entries and rewrites those
 * entries when the user picks a replacement type. Both TypeIsChangingFromTo overloads find the
 * matching entries, set the new type UID on each and refresh it against the static document. The
 * second overload matches either by the old UID or by family and type name, depending on a global
 * flag. Persist forwards to the configuration's own Persist when one is present.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;

using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes.FixTypes
{
    public class CustomConnectionConfigAndMissingTypes
    {
        /// <summary>
        /// May be null, in which case Persist does nothing.
        /// </summary>
        public CustomJoinVm Config;

        /// <summary>
        /// The constructor replaces this initial list with the caller's list, so UID changes made
        /// here are seen by anyone holding that same list.
        /// </summary>
        public List<SerializedTypeByDepth>
            MissingTypes = new List<SerializedTypeByDepth>();
        private bool _someTypesFixed = false;             

        public CustomConnectionConfigAndMissingTypes(CustomJoinVm config, List<SerializedTypeByDepth> missingTypes)
        {
            Config = config;
            MissingTypes = missingTypes;            
        }

        /// <summary>
        /// Every entry whose TypeUID equals fromUid gets toUid; when no entry matches, nothing
        /// changes.
        /// </summary>
        public void TypeIsChangingFromTo(string fromUid, string toUid)
        {
            MissingTypes.Where(x => x.TypeUID == fromUid).ForEachExt(x =>
            {
                x.TypeUID = toUid;                
                // The UID is assigned before this call, so the refresh reads the new UID.
                x.UpdateTypeInfo(GLOBAL_SETTINGS.DocumentStatic, false);
                _someTypesFixed = true;
            });
        }

        public void TypeIsChangingFromTo(SerializedType from, ITypeUIDAndUpdate to)
        {                   
            try
            {
                // The flag picks the match key: the old UID, or the family name and type name
                // pair. For example, with family "F" and name "T", every F/T entry is retargeted
                // even when the entries carry different UIDs.
                if (GLOBAL_SETTINGS.TEMPORARY_FIND_TYPES_BY_ID)
                {
                    MissingTypes.Where(x => x.TypeUID == from.TypeUID).ForEachExt(x =>
                    {
                        x.TypeUID = to.NewTypeUID;
                        x.UpdateTypeInfo(GLOBAL_SETTINGS.DocumentStatic, false);
                        _someTypesFixed = true;
                    });
                }
                else
                {
                    MissingTypes.Where(x => x.TypeFamilyName == from.TypeFamilyName && x.TypeName == from.TypeName)
                        .ForEachExt(x =>
                        {
                            x.TypeUID = to.NewTypeUID;
                            x.UpdateTypeInfo(GLOBAL_SETTINGS.DocumentStatic, false);
                            _someTypesFixed = true;
                        });
                }
            }
            catch { }
        }

        public void Persist()
        {
            Config?.Persist("");            
        }
    }
}
