/*
 * Pairs an opening configuration, and optionally a joined opening configuration, with the missing
 * type entries found in them. The two TypeIsChangingFromTo overloads retarget the matching entries
 * in the same way as the custom connection variant and record that a change happened. Persist
 * writes both configurations from a private copy of the frame configuration data, but only after
 * at least one entry has been retargeted.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes.FixTypes
{
    public class OpeningConfigAndMissingTypes
    {
        private readonly FrameInfoOpeningConfig _openingConfig;

        private readonly FrameConfigurationData _confData;

        private JoinedOpeningConfig _joinedConfig;


        /// <summary>
        /// Although the field is readonly, the constructor replaces this initial list with the
        /// caller's list, so changes made here are shared with the caller.
        /// </summary>
        private readonly List<SerializedTypeByDepth>
            _missingTypes = new List<SerializedTypeByDepth>();
        /// <summary>
        /// Either overload sets this when at least one entry matches, and nothing resets it, so
        /// once it is true every later Persist call writes.
        /// </summary>
        private bool _someTypesFixed = false;             

        public OpeningConfigAndMissingTypes(FrameInfoOpeningConfig openingConfig, FrameConfigurationData confData, 
            JoinedOpeningConfig joinedConfig, List<SerializedTypeByDepth> missingTypes)
        {
            _openingConfig = openingConfig;            
            _missingTypes = missingTypes;
            // An XML deep copy is taken, so Persist writes this copy and never the caller's
            // object.
            _confData = ObjectCopier.CloneXML(confData);
            // The join type is assigned after cloning, so the copy carries the caller's value for
            // it whatever the XML round trip produced.
            _confData.OpeningToOpeningJoinType = confData.OpeningToOpeningJoinType;
            _joinedConfig = joinedConfig;
        }

        public void TypeIsChangingFromTo(string fromUid, string toUid)
        {            
            _missingTypes.Where(x => x.TypeUID == fromUid).ForEachExt(x =>
            {
                x.TypeUID = toUid;                
                x.UpdateTypeInfo(GLOBAL_SETTINGS.DocumentStatic, false);
                _someTypesFixed = true;
            });
        }

        public void TypeIsChangingFromTo(SerializedType from, ITypeUIDAndUpdate to)
        {            
            try
            {
                // When the flag is set, entries are matched by the old UID; otherwise they are
                // matched by family name and type name.
                if (GLOBAL_SETTINGS.TEMPORARY_FIND_TYPES_BY_ID)
                {
                    _missingTypes.Where(x => x.TypeUID == from.TypeUID).ForEachExt(x =>
                    {
                        x.TypeUID = to.NewTypeUID;
                        x.UpdateTypeInfo(GLOBAL_SETTINGS.DocumentStatic, false);
                        _someTypesFixed = true;
                    });
                }
                else
                {
                    _missingTypes.Where(x => x.TypeFamilyName == from.TypeFamilyName && x.TypeName == from.TypeName)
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
            // When no entry was changed, neither configuration is written.
            if (_someTypesFixed)
            {
                // Either configuration may be null, and each one is written on its own.
                _openingConfig?.Persist(_confData, "", false);
                _joinedConfig?.Persist(_confData, "", false);            
            }
        }
    }
}
