using System;
using UnityEngine;

namespace Garrito.Universe
{
    /// <summary>Shared native mobile/touch mode used by Mobile Preview and real devices.</summary>
    public static class NativeDevice
    {
        public static bool ForceMobile;
        /// <summary>
        /// Mobile mode is on for a mobile platform, the static flag, or the
        /// --garrito-mobile-preview argument.
        /// </summary>
        public static bool Mobile => Application.isMobilePlatform || ForceMobile ||
            Array.IndexOf(Environment.GetCommandLineArgs(), "--garrito-mobile-preview") >= 0;
    }
}
