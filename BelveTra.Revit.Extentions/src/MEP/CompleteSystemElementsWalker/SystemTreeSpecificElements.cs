using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.MEP.CompleteSystemElementsWalker
{
    /// <summary>
    /// Ids of the sprinkler leaves and range pipes met while the system tree is classified.
    /// </summary>
    public class SystemTreeSpecificElements
    {
        public List<int> sprinklerLeaves = new List<int>();
        public List<int> rangePipes = new List<int>();
    }
}
