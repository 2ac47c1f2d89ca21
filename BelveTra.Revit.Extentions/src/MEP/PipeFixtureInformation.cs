using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.MEP
{
    /// <summary>
    /// Fixtures (sprinklers) fed through a node of a piping system: SK counts them, FixturIdList
    /// keeps their distinct ids.
    /// </summary>
    public class PipeFixtureInformation
    {
        public int SK;
        public List<int> FixturIdList = new List<int>();
    }
}
