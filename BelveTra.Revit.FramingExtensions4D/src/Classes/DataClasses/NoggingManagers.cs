using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// The blocking rows of one kind (standard, vertical or cut opening) of a frame.
    /// </summary>
    public class NoggingManagers
    {
        [XmlAttribute]
        public bool IsVertical { get; set; }

        [XmlAttribute]
        public bool IsCutOpening { get; set; }

        public List<NoggingsManager> Managers { get; set; } = new List<NoggingsManager>();

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public NoggingManagers() { }

        /// <summary>
        /// Takes over the single managers of frames stored before the manager lists.
        /// </summary>
        public NoggingManagers(TotalFrame frame, bool isVertical, bool isCutOpening)
        {
            IsVertical = isVertical;
            IsCutOpening = isCutOpening;
            if (frame == null) return;
            if (isVertical)
            {
                Managers.Add(frame.VerticalNoggingManager);
            }
            else if (isCutOpening)
            {
                Managers.Add(frame.CutOpeningsManager);
            }
            else
            {
                Managers.AddRange(new[] { frame.NoggingManager, frame.NoggingManager2, frame.NoggingManager3, frame.NoggingManager4,
                    frame.NoggingManager5, frame.NoggingManager6, frame.NoggingManager7, frame.NoggingManager8 });
            }
            Managers = Managers.Where(x => x != null).ToList();
        }
    }
}
