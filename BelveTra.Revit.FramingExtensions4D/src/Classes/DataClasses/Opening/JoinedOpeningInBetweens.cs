/*
 * Holds the list of in-between vertical joins for a joined opening. The list starts empty, and the
 * setter replaces it with whatever list it is given, null included.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening {
    using System.Collections.Generic;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.JoinedOpening;

    public class JoinedOpeningInBetweens {
        List<InBetweenVerticalOpeningJoin> _inBetweens = new List<InBetweenVerticalOpeningJoin>();

        public List<InBetweenVerticalOpeningJoin> InBetweens {
            get => _inBetweens;
            set => _inBetweens = value;
        }
    }
}
