// Stand-ins for what the scripts name in using lines or attributes only: Steamworks, uGUI
// (UnityEngine.UI), Unity's assertions (UnityEngine.Assertions), the VFX Graph's utilities
// (UnityEngine.VFX.Utility), Netcode's root namespace (Unity.Netcode) and IL2CPP's AOT attribute.
using System;

namespace Steamworks
{
    internal static class SteamworksStandIn { }
}

namespace UnityEngine.UI
{
    internal static class UiStandIn { }
}

namespace UnityEngine.Assertions
{
    internal static class AssertionsStandIn { }
}

namespace UnityEngine.VFX.Utility
{
    internal static class VfxUtilityStandIn { }
}

namespace Unity.Netcode
{
    internal static class NetcodeStandIn { }
}

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
