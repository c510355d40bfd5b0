// Stand-in markers for host namespaces that the mod names in its usings but whose members it never
// calls (KSA, the Brutal engine libraries and the UiTools helpers cannot be had here). Each holds
// one empty class so the namespace exists. No part of the mod.

namespace KSA.Numerics
{
    /// <summary>Marks the namespace; nothing in it is called.</summary>
    public static class Marker;
}

namespace KSA.Programs
{
    /// <summary>Marks the namespace; nothing in it is called.</summary>
    public static class Marker;
}

namespace Brutal.ImGui
{
    /// <summary>Marks the namespace; nothing in it is called.</summary>
    public static class Marker;
}

namespace Brutal.Logging
{
    /// <summary>Marks the namespace; nothing in it is called.</summary>
    public static class Marker;
}

namespace Brutal.VulkanApi
{
    /// <summary>Marks the namespace; nothing in it is called.</summary>
    public static class Marker;
}

namespace Brutal.Vulkan
{
    /// <summary>Marks the namespace; nothing in it is called.</summary>
    public static class Marker;
}

namespace UiTools
{
    /// <summary>Marks the namespace; nothing in it is called.</summary>
    public static class Marker;
}

namespace UiTools.Extensions
{
    /// <summary>Marks the namespace; nothing in it is called.</summary>
    public static class Marker;
}
