using System;

using Autodesk.Revit.DB;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace BelveTra.Revit.Extentions.Utilities
{
    /// <summary>
    /// Утилиты информации по программе
    /// </summary>
    public class ProgramData
    {
        /// <summary>
        /// Путь к папке с библиотеками
        /// </summary>
        /// <param name="assembly">Сборка, из которой запускается программа</param>
        /// <param name="document">Документ</param>
        /// <returns>Путь к папке с бибиотеками</returns>
        public static string GetPath(Assembly assembly, Document document)
        {
            string path = "";
            string currDirectory = Path.GetDirectoryName(assembly.Location);
            string fileName = "";
            // Unit systems other than imperial and metric leave fileName empty, so the path falls
            // back to the assembly folder itself.
            switch (document.DisplayUnitSystem)
            {
                
                case DisplayUnit.IMPERIAL:
                    // The library folder sits next to the assembly and is chosen by the document's
                    // display unit system, e.g. "Libraries\Metric Library" for metric.
                    fileName = @"Libraries\Imperial Library";
                    break;
                case DisplayUnit.METRIC:
                    fileName = @"Libraries\Metric Library";
                    break;
                default:
                    break;
            }
            path = Path.Combine(currDirectory, fileName);

            return path;
        }

        /// <summary>
        /// Same folder lookup without a document: always the Libraries folder beside this assembly.
        /// </summary>
        public static string GetPath()
        {
            string path = "";
            Assembly assembly = typeof(ProgramData).Assembly;
            string currDirectory = Path.GetDirectoryName(assembly.Location);
            string fileName = @"Libraries";
            path = Path.Combine(currDirectory, fileName);

            return path;
        }

        /// <summary>
        /// Полный путь к библиотекам
        /// </summary>
        /// <param name="assembly">Сборка, из которой запускается программа</param>
        /// <param name="document">Документ</param>
        /// <param name="FileName">Имя файла</param>
        /// <returns>Полный путь к файлу с бибиотеками</returns>
        public static string GetFullPath(Assembly assembly, Document document, string FileName)
        {
            string path = GetPath(assembly, document);
            return Path.Combine(path, FileName);
        }

        public static string GetFullPath(string FileName)
        {
            string path = GetPath();
            return Path.Combine(path, FileName);
        }

        /// <summary>
        /// Открывает файл из папки библиотек
        /// </summary>
        /// <param name="assembly">Сборка, из которой запускается программа</param>
        /// <param name="document">Документ</param>
        /// <param name="FileName">Имя файла</param>
        public static void OpenFile(Assembly assembly, Document document, string FileName)
        {
            try
            {
                string fullPath = GetFullPath(assembly, document, FileName);
                // A missing file is silently ignored, and errors from the shell launch are
                // swallowed.
                if (File.Exists(fullPath))
                {
                    // The file is opened with its associated application rather than read by the
                    // plug-in.
                    Process.Start(fullPath);
                }
            }
            catch (Exception ex)
            {

            }
        }

        public static void OpenFile(string FileName)
        {
            try
            {
                string fullPath = GetFullPath(FileName);
                if (File.Exists(fullPath))
                {
                    Process.Start(fullPath);
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
