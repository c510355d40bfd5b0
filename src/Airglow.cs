/*
 * Internal enum of four values; its default is Neutral, numbered zero.
 */
using Brutal.Vulkan;

namespace KSArmory;

internal enum Airglow
{
    Neutral,
    OxygenNitrogen,
    CarbonDioxide,
    Hydrogen
}
