/*
 * Returns true only when the instance's MEP model is a MechanicalFitting whose part type is Elbow.
 * Null input, any other MEP model and any exception all give false.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using System;

namespace BelveTra.MepUtils
{
    public class ElbowUtils
    {
        public static bool IsElbow(FamilyInstance fi)
        {
            try
            {
                if (fi != null)
                {
                    MechanicalFitting mf = fi.MEPModel as MechanicalFitting;
                    if (mf != null)
                    {
                        if (mf.PartType == PartType.Elbow)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception) { }
            return false;
        }
    }
}
