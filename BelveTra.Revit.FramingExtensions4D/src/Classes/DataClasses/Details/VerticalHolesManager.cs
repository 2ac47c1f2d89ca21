using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FaceBasedObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.VerticalHoles;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details
{
    /// <summary>
    /// The details or holes of one kind placed on a frame, with their settings.
    /// </summary>
    public class VerticalHolesManager
    {
        public VerticalHolesInfo VertHoleSettings { get; set; }

        public List<VerticalHoleInstance> InsertedDetails { get; set; } = new List<VerticalHoleInstance>();

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public VerticalHolesManager() { }

        /// <summary>
        /// Holes on plates, details on plates and horizontal members, or details on studs.
        /// </summary>
        public VerticalHolesManager(VerticalHolesInfo settings, bool isDetailsOnHorizontal = false, bool isDetailsOnStud = false)
        {
            VertHoleSettings = settings;
            if (settings != null)
            {
                settings.StudsType = isDetailsOnStud ? StudType.DetailsOnStud : isDetailsOnHorizontal ? StudType.DetailsOnHorizontal : StudType.VerHoleElement;
            }
        }

        public List<FamilyInstance> GetAllBeams(Document doc)
        {
            return InsertedDetails.Where(x => x?.CreatedSegment != null).SelectMany(x => x.CreatedSegment.GetAllBeams(doc)).ToList();
        }
    }
}
