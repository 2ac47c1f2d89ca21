using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// A frame data segment that carries a profile curve with its framing members (plate and
    /// stud segments alike).
    /// </summary>
    public interface IProfileCurve
    {
        string UID { get; set; }

        ProfileCurve ProfileCurve { get; set; }

        List<FamilyInstance> GetAllBeams(Document doc);
    }
}
