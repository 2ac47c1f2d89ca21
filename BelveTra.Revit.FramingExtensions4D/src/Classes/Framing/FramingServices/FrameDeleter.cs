using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.ReflectionUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices
{
    /// <summary>
    /// Deletes the framing members held anywhere inside a frame part (a segment, a manager, a
    /// list of them or a whole frame): every member and its split pieces is removed from the
    /// document and from its member list. The part itself stays, so indexes kept by callers
    /// still match.
    /// </summary>
    public class FrameDeleter
    {
        private readonly Document _doc;

        public FrameDeleter(Document doc)
        {
            _doc = doc;
        }

        public void Delete(object framePart)
        {
            Delete(framePart, _doc);
        }

        public static void Delete(object framePart, Document doc)
        {
            if (framePart == null || doc == null) return;

            var managers = new List<FramingBeamsManager>();
            if (framePart is IList list)
            {
                foreach (var item in list)
                {
                    managers.AddRange(ReflectionUtils.FindPropertiesOfType<FramingBeamsManager>(item));
                }
            }
            else
            {
                managers.AddRange(ReflectionUtils.FindPropertiesOfType<FramingBeamsManager>(framePart));
            }

            foreach (var manager in managers.Distinct())
            {
                if (manager.FramingBeams == null) continue;

                foreach (var framingBeam in manager.FramingBeams.Where(x => x != null))
                {
                    framingBeam.RemoveAll(doc);
                }
                manager.FramingBeams.Clear();
            }
        }
    }
}
