/*
 * Orders profile nodes from left to right: left-type nodes first in input order, then right-type
 * nodes in reverse input order. Both overloads build a new list, leave the input as it is and drop
 * nodes of neither type.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public static class ProfileNodeUtils
    {
        /// <summary>
        /// Example: input [L1, R1, L2, R2] gives [L1, L2, R2, R1].
        /// </summary>
        public static List<BottomProfileNode> SortFromLeftToRight(this List<BottomProfileNode> topProfileNodes)
        {
            List<BottomProfileNode> sorted = new List<BottomProfileNode>();

            topProfileNodes.FindAll(x => x is BottomLeftProfileNode).ForEach(y => sorted.Add(y));
            for (int i = topProfileNodes.Count - 1; i >= 0; i--)
            {
                if (topProfileNodes[i] is BottomRightProfileNode)
                {
                    sorted.Add(topProfileNodes[i]);
                }
            }
            return sorted;
        }

        public static List<TopProfileNode> SortFromLeftToRight(this List<TopProfileNode> topProfileNodes)
        {
            List<TopProfileNode> sorted = new List<TopProfileNode>();

            topProfileNodes.FindAll(x => x is TopLeftProfileNode).ForEach(y => sorted.Add(y));
            for (int i = topProfileNodes.Count - 1; i >= 0; i--)
            {
                if (topProfileNodes[i] is TopRightProfileNode)
                {
                    sorted.Add(topProfileNodes[i]);
                }
            }
            return sorted;
        }
    }
}
