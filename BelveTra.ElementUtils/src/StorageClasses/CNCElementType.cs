/*
 * Labels CNC element kinds; none comes first, so it is the default.
 */
namespace BelveTra.ElementUtils.StorageClasses
{
    public enum CNCElementType
    {
        none,
        chord,
        web,
        plate,
        hole,
        stud,
        log,
        frameBeam,
        detail,
        panel,
        BEAM,
        BEAM_L
    }
}
