/*
 * When the UI language is "fr" in any letter case, maps a file name to its French resource value.
 * Otherwise, or when that resource has no such entry, the name is returned unchanged.
 */
using Ac.Mui;
using BelveTra.Revit.FramingExtensions4D.Properties;
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public static class LocalizedFileNameProvider
    {
        public static string GetLocalizedFileName(string fileName)
        {
            if (Localization.Language.ToLower() == "fr")
            {
                var specificFileName = ResourcesPngPathFr.ResourceManager.GetObject(fileName)?.ToString();
                if (specificFileName != null)
                {
                    return specificFileName;
                }

            }
            return fileName;
        }
    }
}
