/*
 * Wraps an ordered list of serialized beam types as layers, in a generic form constrained to
 * SerializedType and a non-generic form over SerializedType. Both forms pass rule-parameter values
 * to each layer with a 1-based layer index, and both read a layer's Rotate180 by that same 1-based
 * index.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes
{
    public class LayeredTypes<T> where T: SerializedType
    {
        private List<T> types = new List<T>();

        public LayeredTypes()
        { }

        /// <summary>
        /// The setter accepts null; UpdateFromRuleParameters then does nothing and GetRotate
        /// returns false.
        /// </summary>
        public List<T> Types
        {
            get
            {
                return types;
            }
            set
            {
                this.types = value;
            }
        }

        /// <summary>
        /// Numbers the layers upward from the given index, so index 3 with two layers gives them 3
        /// and 4. An exception from a layer is swallowed, and the remaining layers are then not
        /// updated.
        /// </summary>
        internal void UpdateFromRuleParameters(ObservableCollectionEx<RuleParameterExtended> ruleParameters, string groupName, Autodesk.Revit.DB.Document doc, int index = 1)
        {
            try
            {
                if (Types != null)
                {
                    foreach (var type in types)
                    {
                        type.UpdateFromRuleParameters(ruleParameters, groupName, index, doc);

                        index++;
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// The index is 1-based, so GetRotate(1) reads the first layer. An index of 0 or past the
        /// count throws internally, and the method returns false.
        /// </summary>
        public bool GetRotate(int index)
        {
            try
            {
                return this.types[index - 1].Rotate180;
            }
            catch
            {
                return false;
            }
        }
    }

    public class LayeredTypes
    {
        private List<SerializedType> types = new List<SerializedType>();

        public LayeredTypes()
        { }

        public List<SerializedType> Types
        {
            get
            {
                return types;
            }
            set
            {
                this.types = value;
            }
        }

        /// <summary>
        /// Works like the generic version, except that numbering always starts at 1.
        /// </summary>
        internal void UpdateFromRuleParameters(ObservableCollectionEx<RuleParameterExtended> ruleParameters, string groupName, Autodesk.Revit.DB.Document doc)
        {
            try
            {
                if (Types != null)
                {
                    int index = 1;
                    foreach (var type in types)
                    {
                        type.UpdateFromRuleParameters(ruleParameters, groupName, index, doc);

                        index++;
                    }
                }
            }
            catch
            { }
        }

        public bool GetRotate(int index)
        {
            try
            {
                return this.types[index - 1].Rotate180;
            }
            catch
            {
                return false;
            }
        }
    }
}
