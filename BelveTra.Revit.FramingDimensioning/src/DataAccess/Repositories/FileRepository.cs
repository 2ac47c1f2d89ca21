/*
 * Exposes the files with one extension in a directory as string ids. The directory path is taken
 * from the provider on every call, so a changed path or new files are picked up without a new
 * instance. Get() lists the names without extension, minus ignored names, and Get(string) appends
 * the extension and checks that such a file exists.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Repository.Repositories.Interfaces;
using System.IO;
using System;

namespace BelveTra.Revit.FramingDimensioning.DataAccess.Repositories
{
    public class FileRepository : IGetRepositoryWithMaybe<string>, IGetRepositoryWithId<string>
    {
        private IProvider<string> _directoryProvider;
        private string _extension;

        /// <summary>
        /// Entries are compared to FileInfo.Name, which includes the extension, so "beam.json" is
        /// filtered but "beam" is not.
        /// </summary>
        public List<string> ConfigNamesToIgnore = new List<string>();

        public FileRepository(string directory, string extension) : this(new QuickProvider<string>(directory), extension) { }

        public FileRepository(IProvider<string> directoryProvider, string extension)
        {
            if (extension == null)
            {
                throw new ArgumentNullException("extension");
            }
            if (directoryProvider == null)
            {
                throw new ArgumentNullException("directoryProvider");
            }
            _directoryProvider = directoryProvider;
            _extension = extension;
        }
        public List<string> Get() {
            return GetFiles().Where(x => !ConfigNamesToIgnore.Any(y => x.Name == y)).Select(f => Path.GetFileNameWithoutExtension(f.FullName)).ToList();
        }

        public Maybe<string> Get(string id) {
            // For example, id "beam" with extension ".json" looks for "beam.json". GetFile returns
            // null when no file matches, and that null is what is passed to Some.
            return Maybe<string>.Some(GetFile(id + _extension));
        }

        public IEnumerable<FileInfo> GetFiles() {
            DirectoryInfo directory = new DirectoryInfo(_directoryProvider.Provide());
            // A missing directory gives an empty list instead of an exception.
            if (!directory.Exists)
            {
                return Enumerable.Empty<FileInfo>();
            }
            // The files are enumerated lazily, each time the result is iterated.
            return directory.EnumerateFiles("*" + _extension);

        }

        public string GetFile(string fileName) {
            // Exact, case-sensitive match on the full file name.
            FileInfo fi = GetFiles().FirstOrDefault(f => f.Name == fileName);
            return fi != null ? fileName : null;
        }
    }
}
