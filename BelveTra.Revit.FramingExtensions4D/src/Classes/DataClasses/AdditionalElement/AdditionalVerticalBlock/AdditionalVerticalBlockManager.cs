/*
 * Holds the additional vertical blocks of a frame and gathers the beam instances that their
 * created segments hold in the document.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.AdditionalVerticalBlock
{
    /// <summary>
    /// The additional vertical blocks of a frame.
    /// </summary>
    public class AdditionalVerticalBlockManager
    {
        public List<AdditionalVerticalBlock> Blocks { get; set; } = new List<AdditionalVerticalBlock>();

        public AdditionalVerticalBlockManager()
        {
        }

        public List<FamilyInstance> GetAllBeams(Document doc)
        {
            // Skips null blocks and blocks with no created segment; the beams come out in block
            // order.
            return Blocks.Where(x => x?.CreatedSegment != null).SelectMany(x => x.CreatedSegment.GetAllBeams(doc)).ToList();
        }
    }
}
