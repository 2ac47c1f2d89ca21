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
    }

}
