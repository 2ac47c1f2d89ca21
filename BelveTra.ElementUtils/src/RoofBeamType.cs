using System;

namespace BelveTra.ElementUtils
{
    /// <summary>
    /// Values are powers of two so several kinds can be combined in one value.
    /// </summary>
    [Flags]
    public enum RoofBeamType
    {
        Undefined = 0,
        Rafter = 1,
        Hip = 2,
        Valley = 4,
        Ridge = 8,
        Trimer = 16,
        Girder = 32,
        Sleeper = 64,
        /// <summary>Edge where one face ends at its top and the other at its bottom.</summary>
        SlopeChangeLine = 128,
        /// <summary>Edge on the side of a valley slope face.</summary>
        Rake = 256,
        Sash = 512,
        Angle = 1024,
        /// <summary>Members of roof trusses.</summary>
        BottomChord = 2048,
        TopChord = 4096,
        VerticalWeb = 8192,
        /// <summary>Rafter along the edge of a roof face.</summary>
        EdgeRafter = 16384,
        /// <summary>Other names of Hip, Valley, Ridge, Trimer and Rafter.</summary>
        HipRafter = Hip,
        ValleyRafter = Valley,
        RidgeBeam = Ridge,
        TrimmerRafter = Trimer,
        Trimmer = Trimer,
        RoofBeam = Rafter,
        /// <summary>Other names of Hip and Valley, the two beams the hip/valley commands place.</summary>
        HipValleyRafter = Hip,
        ValleyBeamOnMultilayerRoof = Valley,
    }

}
