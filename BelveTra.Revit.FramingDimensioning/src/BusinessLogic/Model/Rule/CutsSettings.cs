/*
 * Cut settings: a base offset of 1.5, with cuts included by default.
 */
namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule
{
    public class CutsSettings
    {
        public double BaseOffset { get; set; } = 1.5;
        public bool IncludeCuts { get; set; } = true;
    }
}
