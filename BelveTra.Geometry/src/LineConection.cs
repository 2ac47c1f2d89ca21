/*
 * Names how or where lines connect; None, START and END alias Undefined, Start and End.
 */
namespace BelveTra.Geometry
{
    public enum LineConection
    {
        Undefined = 0,
        Start = 1,
        End = 2,
        None = Undefined,
        START = Start,
        END = End,
        ANY = 3,
        Origin = 4,
        EndToEnd = 5,
        EndToStart = 6,
    }
}
