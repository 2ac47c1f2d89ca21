using System;

namespace BelveTra.ElementUtils
{
    /// <summary>
    /// One PARAM line of a shared parameter file, as SharedParameterUtils.CreateSharedParametersFileContent writes it.
    /// </summary>
    public class SharedParameterEntry
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string FormatOptionsName { get; set; }
        public string DATACATEGORY { get; set; } = string.Empty;
        public int GroupId { get; set; }
        public int Visible { get; set; } = 1;
    }
}
