using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut
{
    /// <summary>
    /// Cuts (or uncuts) a plate against the vertical members it meets (PlateCutterFactory).
    /// </summary>
    public interface ICutBeamsWithBeamEndCutter
    {
        bool Cut<T>(T beam, IEnumerable<T> allVertical) where T : Element;
    }
}
