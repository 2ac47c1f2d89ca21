using System.IO;

namespace BelveTra.Repository.Common
{
    using Repositories.Interfaces;

    /// <summary>
    /// Simple helper class, keeping information about the deserialized object,
    /// the object itself, file information and repository, that deserialized the object.
    /// </summary>
    /// <typeparam name="T">Type of the deserialized object.</typeparam>
    public class DeserializedObjectFromFile<T>
    {
        /// <summary>
        /// Path of the deserialized file from which <see cref="Item"/> was deserialized.
        /// </summary>
        private string path;

        /// <summary>
        /// The deserialized item.
        /// </summary>
        private T item;

        /// <summary>
        /// File information about the file from which <see cref="Item"/> was deserialized.
        /// </summary>
        private FileInfo fileInformation;

        /// <summary>
        /// The deserialized item.
        /// </summary>
        public T Item
        {
            get
            {
                return item;
            }
            set
            {
                item = value;
            }
        }

        /// <summary>
        /// File information about the file from which <see cref="Item"/> was deserialized.
        /// </summary>
        public FileInfo FileInformation
        {
            get
            {
                return fileInformation;
            }
            set
            {
                fileInformation = value;
            }
        }

        /// <summary>
        /// Repository, that deserialized the object.
        /// </summary>
        public IRepository<T> FileRep
        {
            // The constructor never sets this, so it is null until a caller assigns it.
            get;
            set;
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="item">The deserialized item.</param>
        /// <param name="fullPath">Path of the deserialized file from which <see cref="Item"/> was deserialized.</param>
        public DeserializedObjectFromFile(T item, string fullPath)
        {
            this.item = item;
            path = fullPath;
            // FileInformation is only filled for a non-blank path; for a null, empty or whitespace
            // path it stays null.
            if (!string.IsNullOrWhiteSpace(fullPath))
            {
                // File.Exists is false for a missing file or a directory, so FileInformation stays
                // null in both cases.
                if (File.Exists(fullPath))
                {
                    // Any exception from building the FileInfo is swallowed, leaving
                    // FileInformation null rather than failing construction.
                    try
                    {
                        this.fileInformation = new FileInfo(fullPath);
                    }
                    catch { }
                }
            }
        }
    }
}
