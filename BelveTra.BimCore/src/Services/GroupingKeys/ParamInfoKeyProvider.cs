/*
 * Produces a grouping key for a BIM element from a value that KeyValueProviderByElement reads off
 * its Revit element and that KeyValueFormatter then transforms. When a split string and a positive
 * member index are set, the key's text is split, one piece is kept, and that piece may be cut to
 * its first NumberOfLetters characters. Otherwise the formatted value is returned unchanged.
 * ToString returns Name.
 */
using BelveTra.Common.Grouping;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.BimCore.Models.BimElement;
using System;
using System.Linq;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.BimCore.Services.GroupingKeys {
    public class ParamInfoKeyProvider<T>: IKeyProvider<T> where T : IBimElement {
        public string Guid { get; set; }
        public string Name { get; set; }
        public IValueProvider<T, object> KeyValueProvider { get; set; }
        public IValueProvider<Element, object> KeyValueProviderByElement { get; set; } = new EmptyValueProvider<Element, Parameter, object>();
        public IValueProvider<object, object> KeyValueFormatter { get; set; } = new GenericEmptyValueProvider<object>();

        public string SplitValueCharacter { get; set; }
        /// <summary>
        /// A 1-based index of the split piece to keep. Zero or less turns splitting off.
        /// </summary>
        public int TakeSplitMember { get; set; }
        /// <summary>
        /// The maximum length of the kept piece. Zero or less keeps the piece whole.
        /// </summary>
        public int NumberOfLetters { get; set; }

        public ParamInfoKeyProvider(string name, string guid, IValueProvider<Element, object> keyValueProviderByElement) {
            Name = name;
            Guid = guid;

            KeyValueProviderByElement = keyValueProviderByElement;
        }

        public object Provide(T item) {
            object k = KeyValueFormatter.Provide(KeyValueProviderByElement.Provide(item.E));

            try {
                if(!string.IsNullOrWhiteSpace(SplitValueCharacter) && TakeSplitMember > 0 && !string.IsNullOrWhiteSpace(k?.ToString())) {
                    string s = string.Empty;
                    List<string> separators = new List<string>() { SplitValueCharacter };

                    var keySplited = k.ToString().Split(separators.ToArray(), StringSplitOptions.None).ToList();
                    // Example: the key "A-12-B" with separator "-" and TakeSplitMember 2 gives
                    // "12", and with NumberOfLetters 1 it gives "1". An index past the last piece
                    // returns an empty string, not the key.
                    if(keySplited.Count > TakeSplitMember - 1) {
                        s = keySplited[TakeSplitMember - 1];
                    }
                    if(!string.IsNullOrWhiteSpace(s) && NumberOfLetters > 0) {
                        s = s.Substring(0, Math.Min(NumberOfLetters, s.Length));
                    }
                    return s;
                }
            } catch { }

            return k;
        }

        public override string ToString() {
            return Name;
        }
    }
}
