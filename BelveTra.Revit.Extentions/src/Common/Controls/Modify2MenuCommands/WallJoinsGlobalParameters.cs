using System;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands
{
  public class WallJoinsGlobalParameters
  {
    /// <summary>
    /// Wall joins Guid.
    /// </summary>
    /// To create new Guid tap - tools/create guid in VS
    public static string SchemaGuid = "2842CC65-885D-454D-91F5-79B5AACCC518";

    /// <summary>
    /// Wall join schema field.
    /// </summary>
    public const string SchemaField = "WallJoinsInformation";

    /// <summary>
    /// Shared wall join parameter name.
    /// </summary>
    public const string SchemaName = "WallJoinsSchema";
  }
}
