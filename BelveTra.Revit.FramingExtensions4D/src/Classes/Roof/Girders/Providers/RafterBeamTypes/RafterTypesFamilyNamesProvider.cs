/*
 * Maps a Revit display unit system to the set of rafter family names the roof tools use. IMPERIAL
 * selects names prefixed "I_Rafter_", and every other value, including metric, falls to the
 * default branch with "M_Rafter_" names. Both branches set the same sixteen fields, so no name is
 * ever left unset. Each call returns a new object, so a caller may change it without affecting
 * other callers.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Classes;
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.RafterBeamTypes
{
    public class RafterTypesFamilyNamesProvider : IValueProvider<Autodesk.Revit.DB.DisplayUnit, RafterTypesFamilyNames>
    {
        public RafterTypesFamilyNames Provide(Autodesk.Revit.DB.DisplayUnit du)
        {
            RafterTypesFamilyNames r = new RafterTypesFamilyNames();
            switch (du)
            {
                case Autodesk.Revit.DB.DisplayUnit.IMPERIAL:
                    r.FAMILY_COMMON_BEAM = "I_Rafter_Common Beam";
                    r.FAMILY_ROOF_BEAM = "I_Rafter_Roof Beam";
                    r.FAMILY_COMMON_RAFTER = "I_Rafter_Common Rafter";
                    r.FAMILY_HIP_BEAM = "I_Rafter_Hip Rafter";
                    r.FAMILY_VALLEY_BEAM = "I_Rafter_Valley Rafter";
                    r.FAMILY_RIDGE_BEAM = "I_Rafter_Ridge Beam";
                    r.FAMILY_GIRDER_BEAM = "I_Rafter_Girder Beam";
                    r.FAMILY_COLLAR_BEAM = "I_Rafter_Collar Beam";
                    r.FAMILY_COLLAR_DOUBLE_BEAM = "I_Rafter_Collar Double Beam";
                    r.FAMILY_BATTEN_BEAM = "I_Rafter_Batten Beam";
                    r.FAMILY_SLEEPER = "I_Rafter_Sleeper";
                    r.FAMILY_TRIMMER = "I_Rafter_Trimmer";
                    r.FAMILY_DORMER_FRAME_FRONT_DOUBLE = "I_Rafter_Dormer Front Double Pitch Frame";
                    r.FAMILY_DORMER_FRAME_SIDE_MONO = "I_Rafter_Dormer Side Mono Pitch Frame";
                    r.FAMILY_DORMER_FRAME_SIDE_DOUBLE = "I_Rafter_Dormer Side Double Pitch Frame";
                    r.FAMILY_FRAMING_SORT_TAG = "I_Rafter_Framing Member Sort Mark Tag";
                    break;
                // Any unit value other than IMPERIAL lands here, so new or unexpected enum values
                // get the metric family names instead of an exception.
                default:
                    r.FAMILY_COMMON_BEAM = "M_Rafter_Common Beam";
                    r.FAMILY_ROOF_BEAM = "M_Rafter_Roof Beam";
                    r.FAMILY_COMMON_RAFTER = "M_Rafter_Common Rafter";
                    r.FAMILY_HIP_BEAM = "M_Rafter_Hip Rafter";
                    r.FAMILY_VALLEY_BEAM = "M_Rafter_Valley Rafter";
                    r.FAMILY_RIDGE_BEAM = "M_Rafter_Ridge Beam";
                    r.FAMILY_GIRDER_BEAM = "M_Rafter_Girder Beam";
                    r.FAMILY_COLLAR_BEAM = "M_Rafter_Collar Beam";
                    r.FAMILY_COLLAR_DOUBLE_BEAM = "M_Rafter_Collar Double Beam";
                    r.FAMILY_BATTEN_BEAM = "M_Rafter_Batten Beam";
                    r.FAMILY_SLEEPER = "M_Rafter_Sleeper";
                    r.FAMILY_TRIMMER = "M_Rafter_Trimmer";
                    r.FAMILY_DORMER_FRAME_FRONT_DOUBLE = "M_Rafter_Dormer Front Double Pitch Frame";
                    r.FAMILY_DORMER_FRAME_SIDE_MONO = "M_Rafter_Dormer Side Mono Pitch Frame";
                    r.FAMILY_DORMER_FRAME_SIDE_DOUBLE = "M_Rafter_Dormer Side Double Pitch Frame";
                    r.FAMILY_FRAMING_SORT_TAG = "M_Rafter_Framing Member Sort Mark Tag";
                    break;
            }
            return r;
        }
    }
}
