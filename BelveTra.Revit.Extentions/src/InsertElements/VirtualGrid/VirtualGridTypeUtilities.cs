/*
 * Classifies a grid family type by probing its string parameters in a fixed order, and falls back
 * to Return when nothing matches.
 */
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.InsertElements.VirtualGrid
{
    public static class VirtualGridTypeUtilities
    {
        /// <summary>
        /// Checks the classification parameter for the supply value, then the same parameter for
        /// the return value, then the sub-component parameter for the sprinkler value; the first
        /// match wins. Each probe swallows its own exceptions, so a failing lookup just moves on to
        /// the next one.
        /// </summary>
        public static VirtualGridType GetGridType(FamilySymbol gridFs)
        {
            if (gridFs != null)
            {
                try
                {
                    Parameter p = gridFs.GetParameter(GlobalParametersVG.VirtualGridClassificationTypeParameter);
                    if (p != null)
                    {
                        string value = p.AsString();
                        if (value == GlobalParametersVG.VirtualGridSubComponentParameterValueSupply)
                        {
                            return VirtualGridType.Supply;
                        }
                    }
                }
                catch { }
                try
                {
                    Parameter p = gridFs.GetParameter(GlobalParametersVG.VirtualGridClassificationTypeParameter);
                    if (p != null)
                    {
                        string value = p.AsString();
                        if (value == GlobalParametersVG.VirtualGridSubComponentParameterValueReturn)
                        {
                            return VirtualGridType.Return;
                        }
                    }
                }
                catch { }
                try
                {
                    Parameter p = gridFs.GetParameter(GlobalParametersVG.VirtualGridSubComponentParameter);
                    if (p != null)
                    {
                        string value = p.AsString();
                        if (value == GlobalParametersVG.VirtualGridSubComponentParameterValueSprinkler)
                        {
                            return VirtualGridType.Sprinkler;
                        }
                    }
                }
                catch { }
            }
            // Reached for a null symbol, missing parameters or unrecognized values, so callers
            // cannot tell these cases from a real Return type.
            return VirtualGridType.Return;
        }
    }
}
