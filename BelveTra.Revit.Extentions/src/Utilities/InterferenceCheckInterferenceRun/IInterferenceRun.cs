using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Utilities.InterferenceCheckInterferenceRun
{
    /// <summary>
    /// One kind of interference check: finds the elements that clash with an element, looking in the
    /// spaces the elements were found in.
    /// </summary>
    public interface IInterferenceRun
    {
        void RunInterferenceCheckForSelectedSprinkler(Element element, ref List<Element> intersectingElements, double defaultRadius,
            Dictionary<int, int> elementSpaceDictionary, Dictionary<int, List<ElementId>> spaceElementsDictionary);

        void RunInterferenceCheckForElement(Element element, ref List<Element> intersectingElements,
            Dictionary<int, int> elementSpaceDictionary, Dictionary<int, List<ElementId>> spaceElementsDictionary);
    }
}
