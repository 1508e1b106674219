/*
 * Values start at 1, so default(FindPathType) is 0, which matches no member.
 */
namespace Zalvivo.Sim.Utils
{
    public enum FindPathType
    {
        INDUCT = 1,
        VOLTAGE = 2,
        SHORT = 3,
        CAP_V = 4
    };
}
