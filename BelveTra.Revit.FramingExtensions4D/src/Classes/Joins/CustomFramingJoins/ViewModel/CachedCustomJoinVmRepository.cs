/*
 * Returns one shared repository per folder name, made on first request and reused for the rest of
 * the process, so configurations are read once however many joints ask for them.
 */
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel
{
    /// <summary>
    /// Custom joint repositories read once per folder, for linking many joints to their
    /// configurations.
    /// </summary>
    public class CachedCustomJoinVmRepository : CustomJoinVmRepository
    {
        /// <summary>
        /// Static and never cleared here. Keys use the default case-sensitive string comparison,
        /// and a null folder name makes the lookup throw.
        /// </summary>
        private static readonly Dictionary<string, CachedCustomJoinVmRepository> _cache = new Dictionary<string, CachedCustomJoinVmRepository>();

        private CachedCustomJoinVmRepository(string folderName) : base(folderName)
        {
        }

        public static CachedCustomJoinVmRepository GetCachedRepository(string folderName)
        {
            if (!_cache.TryGetValue(folderName, out var repository))
            {
                repository = new CachedCustomJoinVmRepository(folderName);
                _cache[folderName] = repository;
            }
            return repository;
        }
    }
}
