/*
 * Extends the by-depth serialized type with the CopyThisTypeToAllTrimmers flag and reads that flag
 * from rule parameters after the base fields.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes
{
    public class SerizlizedMainTrimmerType : SerializedTypeByDepth
    {
        public bool CopyThisTypeToAllTrimmers { get; set; }

        public SerizlizedMainTrimmerType()
        { }

        public SerizlizedMainTrimmerType(SerializedTypeByDepth serializedType) : base(serializedType)
        {
        }

        /// <summary>
        /// The base update runs first, then the flag is read from rpCopyThisTypeToAllTrimmers, with
        /// the current value passed in. Any exception, including one from the base, is swallowed
        /// and leaves the flag unchanged.
        /// </summary>
        public override void UpdateFromRuleParameters(ObservableCollectionEx<RuleParameterExtended> ruleParameters, string groupName, int index, Document doc)
        {
            try
            {
                base.UpdateFromRuleParameters(ruleParameters, groupName, index, doc);

                CopyThisTypeToAllTrimmers = ruleParameters.UpdateBoolean("rpCopyThisTypeToAllTrimmers", CopyThisTypeToAllTrimmers);
            }
            catch
            { }
        }
    }
}
