/*
 * Public six-value enum numbered in declaration order; the default is Spin.
 */
using KSA;

namespace KSArmory;

public enum TurretRung
{
    Spin,

    Manual,

    Cursor,

    Designated,

    Stowed,

    Tracking
}
