/*
 * Holds a nullable dialog outcome flag together with a string value.
 */
namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.InserdDetailsDialog
{
    public class SMResult
    {
        public bool? ShowResult;
        public string Last;
    }
}
