/*
 * Serializable root of a measurement setup holding a random Guid, a name, general settings and the
 * rule list; the constructor makes all of them non-null so a new instance can be filled in without
 * null checks.
 */
using System;
using System.Collections.Generic;
using BelveTra.Common.Model;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Config;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule
{
    [Serializable]
    public class MeasureConfiguration : IConfiguration
    {
        public MeasureConfiguration()
        {
            ID = Guid.NewGuid();            
            Rules = new List<MeasureRule>();
            Settings = new MeasureConfigurationSettings();
            Name = String.Empty;
        }

        public Guid ID { get; set; }
        public string Name { get; set; }
        public MeasureConfigurationSettings Settings { get; set; }
        public List<MeasureRule> Rules { get; set; }


        /// <summary>
        /// Returns the same list object, not a copy.
        /// </summary>
        public List<MeasureRule> GetRules()
        {
            return Rules;
        }
    }
}
