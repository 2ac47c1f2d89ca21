/*
 * Holds a sheet width and height, defaulting to 3.93700787 and 24.0, that callers may overwrite.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split
{
    public class PartSplittingSettings
    {
        double _sheetWidth = 3.93700787;
        double _sheetHeight = 24.0;
        public double SheetWidth
        {
            get { return _sheetWidth; }
            set { _sheetWidth = value; }
        }
        public double SheetHeight
        {
            get { return _sheetHeight; }
            set { _sheetHeight = value; }
        }
    }
}
