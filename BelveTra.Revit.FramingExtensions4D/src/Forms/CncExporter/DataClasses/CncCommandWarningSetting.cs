/*
 * Pairs a CNC command with a numeric limit. CncConfig.ValidationSettings holds a list of them.
 */
using BelveTra.ElementExtentions.StorageClasses.CNC.DataClasses;

namespace BelveTra.Revit.FramingExtensions4D.Forms.CncExporter.DataClasses
{
    public class CncCommandWarningSetting
    {
        public CncCommand Command;
        public double Limit;
    }
}
