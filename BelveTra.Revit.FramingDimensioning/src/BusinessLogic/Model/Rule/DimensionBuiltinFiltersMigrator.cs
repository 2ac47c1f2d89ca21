/*
 * Upgrades a loaded MeasureConfiguration in place by replacing old stored identifiers with new
 * composite ones from a fixed lookup table. It visits each non-null rule. In each one it rewrites
 * the FilterByGuid of every common filter, and the Parameter.Id of the horizontal, vertical and
 * length text-note settings of every measure detail. Ids not found in the table are left as they
 * are. Any exception ends the pass silently, so rules already visited stay migrated while later
 * ones keep their old ids.
 */
using System.Collections.Generic;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Config;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule
{
    public class DimensionBuiltinFiltersMigrator
    {
        /// <summary>
        /// Keys are old ids and values are their replacements. No value is itself a key, so calling
        /// Migrate again on an already migrated configuration changes nothing.
        /// </summary>
        private static readonly Dictionary<string, string> _migrations = new Dictionary<string, string>
        {
            { "-1002500", "UNIFORMAT_CODE-Type--1--1002500" }, //UNIFORMAT_CODE
            { "-1002501", "UNIFORMAT_DESCRIPTION-Type--1--1002501" }, //UNIFORMAT_DESCRIPTION
            { "-1010103", "ALL_MODEL_DESCRIPTION-Type--1--1010103" }, //ALL_MODEL_DESCRIPTION
            { "-1140422", "KEYNOTE_PARAM-Type--1--1140422" }, //KEYNOTE_PARAM
            { "-1010109", "ALL_MODEL_MODEL-Type--1--1010109" }, //ALL_MODEL_MODEL
            { "-1010105", "ALL_MODEL_TYPE_COMMENTS-Type--1--1010105" }, //ALL_MODEL_TYPE_COMMENTS
            { "-1001405", "WINDOW_TYPE_ID-Type--1--1001405" }, //WINDOW_TYPE_ID
            { "-1001205", "DOOR_COST-Type--1--1001205" }, //DOOR_COST
            { "-1010108", "ALL_MODEL_MANUFACTURER-Type--1--1010108" }, //ALL_MODEL_MANUFACTURER
            { "-1010104", "ALL_MODEL_URL-Type--1--1010104" }, //ALL_MODEL_URL
            { "-1001127", "DPART_MATERIAL_ID_PARAM-Instance--1--1001127" }, //DPART_MATERIAL_ID_PARAM(Instance)
        };

        /// <summary>
        /// A null configuration, Rules list, detail section or TextNoteText throws inside the try
        /// and is swallowed, so the call simply returns at that point.
        /// </summary>
        public static void Migrate(MeasureConfiguration configuration)
        {
            try
            {                
                foreach (var rule in configuration.Rules)
                {
                    if (rule != null)
                    {

                        if (rule.CommonDetails?.Filters != null)
                        {
                            foreach (var f in rule.CommonDetails.Filters.Filters)
                            {
                                // A null FilterByGuid makes ContainsKey throw, which also ends the
                                // whole pass through the outer catch.
                                if (f != null &&  _migrations.ContainsKey(f.FilterByGuid))
                                {                                    
                                    f.FilterByGuid = _migrations[f.FilterByGuid];
                                }
                            }       
                        }
                        foreach (var details in rule.MeasureDetails)
                        {
                            // Only a present parameter is looked up. The three sections are
                            // handled alike and independently, so within one detail some ids may
                            // be replaced while others stay because they are not in the table.
                            if (details.HorizontalDetails.TextNoteText.Parameter != null && _migrations.ContainsKey(details.HorizontalDetails.TextNoteText.Parameter.Id))
                            {                            
                                details.HorizontalDetails.TextNoteText.Parameter.Id = _migrations[details.HorizontalDetails.TextNoteText.Parameter.Id];
                            }                            
                            if (details.VerticalDetails.TextNoteText.Parameter != null && _migrations.ContainsKey(details.VerticalDetails.TextNoteText.Parameter.Id))
                            {                                   
                                details.VerticalDetails.TextNoteText.Parameter.Id = _migrations[details.VerticalDetails.TextNoteText.Parameter.Id];
                            }                            
                            if (details.LengthDetails.TextNoteText.Parameter != null && _migrations.ContainsKey(details.LengthDetails.TextNoteText.Parameter.Id))
                            {                            
                                details.LengthDetails.TextNoteText.Parameter.Id = _migrations[details.LengthDetails.TextNoteText.Parameter.Id];
                            }                            
                        }
                    }
                }
            }
            catch { }   
        }
    }
}
