using System;
using System.IO;
using System.Linq;

namespace BelveTra.Utilities
{
    /// <summary>
    /// File and folder operations that report failure by their result instead of throwing.
    /// </summary>
    public static class InputOutputUtilities
    {
        public static bool FileExists(this string path) => !string.IsNullOrWhiteSpace(path) && File.Exists(path);

        public static bool DirectoryExists(string path) => !string.IsNullOrWhiteSpace(path) && Directory.Exists(path);

        public static string GetFileName(string path) => string.IsNullOrEmpty(path) ? string.Empty : Path.GetFileName(path);

        /// <summary>
        /// True when the name is not blank and holds no character that a file name can't hold.
        /// </summary>
        public static bool ValidateFileName(string fileName) => !StringUtils.CheckForValidName(fileName);

        public static bool CreateDirectory(string path)
        {
            try { Directory.CreateDirectory(path); return true; }
            catch { return false; }
        }

        /// <summary>
        /// Deletes the file, clearing its read-only flag first; true when the file is gone.
        /// </summary>
        public static bool DeleteFile(string path)
        {
            try
            {
                if (FileExists(path))
                {
                    RemoveReadOnlyAtribute(path);
                    File.Delete(path);
                }
                return !FileExists(path);
            }
            catch { return false; }
        }

        /// <summary>
        /// Copies the file over any existing target; false when the source is missing or the copy fails.
        /// </summary>
        public static bool CopyFile(string source, string destination)
        {
            try
            {
                if (!FileExists(source)) return false;
                if (FileExists(destination)) RemoveReadOnlyAtribute(destination);
                File.Copy(source, destination, true);
                return true;
            }
            catch { return false; }
        }

        public static bool RemoveReadOnlyAtribute(string path)
        {
            try
            {
                var attributes = File.GetAttributes(path);
                if ((attributes & FileAttributes.ReadOnly) != 0) File.SetAttributes(path, attributes & ~FileAttributes.ReadOnly);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Copies the files matching searchPattern from source and all its subfolders into the same
        /// structure under destination. Existing files are replaced only when overwrite is true.
        /// </summary>
        public static void CopyDirectoryAndSubDirectories(string source, string destination, bool overwrite, string searchPattern)
        {
            foreach (var file in Directory.GetFiles(source, searchPattern, SearchOption.AllDirectories))
            {
                var target = Path.Combine(destination, file.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (overwrite || !File.Exists(target)) File.Copy(file, target, overwrite);
            }
        }
    }
}
