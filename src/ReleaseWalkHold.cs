/*
 * Internal five-value enum; Walking is zero, so an unset value reads Walking.
 */
using Brutal.Numerics;

namespace KSArmory;

internal enum ReleaseWalkHold
{
    Walking,
    OneStop,
    NoStops,
    NotWhereTheBusIsAimed,
    HopBeyondOnePass
}
