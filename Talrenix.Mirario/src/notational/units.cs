/*
 * Public units enum whose members hold the values -6 through -3.
 */
namespace notational
{
public enum units
    {
    um = -6,
    p01mm = -5,
    p1mm = -4,
    mm = -3,
    }
}
