/*
 * Pairs a Guid string with a display Name, comparing and hashing entries only by Guid, so two
 * entries that share a Guid but have different Names count as equal.
 */
using System;
using System.Windows.Controls;

namespace BelveTra.CommonControls.DTO
{
    public class EntryGuidAndName : IEquatable<EntryGuidAndName>
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        public override string ToString()
        {
            return $"{Name} - {Guid}";
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as EntryGuidAndName);
        }
        public bool Equals(EntryGuidAndName other)
        {
            return Guid == other?.Guid;
        }

        public override int GetHashCode()
        {
            // Hashes only Guid to stay consistent with Equals; a null Guid gives 0.
            return Guid?.GetHashCode() ?? 0;
        }
    }
}
