using System;

namespace BelveTra.Global
{
    /// <summary>
    /// Groups of element fields a browser collects (flags, combined with |). The other names are the
    /// same groups as the callers name them.
    /// </summary>
    [Flags]
    public enum ElementFieldGroups
    {
        None = 0,
        Common = 1,
        Mechanical = 2,
        Architectural = 4,
        BID = 8,
        Host = 16,
        Assembly = 32,
        Costs = 64,
        Commmon = Common,
        CommonField = Common,
        MEP = Mechanical,
        MechanicalField = Mechanical,
        ArchitecturalField = Architectural,
        HostField = Host,
        NSCostTitle = Costs
    }
}
