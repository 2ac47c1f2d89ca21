using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter
{
    /// <summary>
    /// Base of the plate end mitres: the frame whose plates are mitred.
    /// </summary>
    public class PlatesEndPointMiterBase
    {
        protected readonly TotalFrame dic;

        public PlatesEndPointMiterBase(TotalFrame frame)
        {
            dic = frame;
        }
    }
}
