/*
 * Gathers the elements that make up a framing assembly: members derived from the supplied
 * super-components, adjusted by the first framing element, plus extra elements each frame host
 * contributes, filtered and merged without repeats. The frame-host lookup sees the adjusted member
 * list before filtering, so filtering the members afterwards does not change which host elements
 * are found.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Members
{
    public static class AssemblyMembersManager
    {
        public static List<Element> GetAdditonalElementsForFrameAssembly<T>(this List<FramingHost> frameHosts,
            List<Element> assemblyMembers, List<T> allFrameElements, bool searchForLinked = true) where T : Element
        {
           // Flattens each host's own additional elements into one list; repeats across hosts are
           // kept here and only removed later by GetSubComponents.
           return frameHosts.SelectMany(frameHost =>  frameHost.GetAdditonalElementsForFrameAssembly<T>(assemblyMembers, allFrameElements, searchForLinked)).ToList();
        }

        /// <param name="elements">Framing elements</param>
        /// <param name="frameHosts">Framing elements hosts</param>
        /// <param name="superComponents">additional elements for framing</param>
        public static List<Element> GetSubComponents<T>
            (this List<FramingHost> frameHosts, List<T> elements, 
            List<Element> superComponents, bool removeElementsAlreadyInAssembly = true,
            bool filterOutBuildInPlaceAndLinkToConnected = true) where T : Element
        {
            var members = new List<Element>();

            members = FrameAssemblyUtilities.GetAllElementsForAssemblyFromElements(superComponents, false, removeElementsAlreadyInAssembly, true);                        

            if (elements.Any())
            {
                // For this category id the first gathered member is dropped instead of inserting
                // the first element. Nothing is dropped when members is empty.
                if (elements[0].Category.Id.IntegerValue == -2001336)
                {
                    if (members.Any())
                        members.RemoveAt(0);
                }
                else
                {
                    // Example: members [a, b] and a first element e of any other category give [e,
                    // a, b].
                    members.Insert(0, elements.First());
                }
            }
            var frameHostElements = frameHosts.GetAdditonalElementsForFrameAssembly(members, elements, true);

            if (filterOutBuildInPlaceAndLinkToConnected)
            {
                // Host elements and members are filtered with different flags, so the two lists
                // are not cleaned the same way.
                frameHostElements = FrameAssemblyUtilities.FilterOutElementsFromAssembly(frameHostElements, false);
                members = FrameAssemblyUtilities.FilterOutElementsFromAssembly(members, true);
            }

            members.AddRange(frameHostElements);
            // Distinct runs after merging so an element found both as a member and through a host
            // appears once.
            members = members.Distinct().ToList();

            return members;
        }
    }
}
