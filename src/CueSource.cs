/*
 * Internal enum of four values; None is zero and so the default.
 */
namespace KSArmory;

internal enum CueSource
{
    None,
    Designation,
    Launcher,
    Picture
}
