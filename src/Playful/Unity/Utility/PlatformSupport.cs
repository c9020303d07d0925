using System;
using UnityEngine;

namespace Playful.Unity.Utility
{
    public static class PlatformSupport
    {
        /// <summary>
        /// Returns the same fixed string for every caller.
        /// </summary>
        public static string GetOnlineUserUniqueID()
        {
            return "offline user";
        }

        // Guid for current running session, to be used in online transactions for session uniqueness
        public static Guid SessionGuid;

        /// <summary>
        /// Runs once before first use, so each process run gets one new Guid.
        /// </summary>
        static PlatformSupport()
        {
            SessionGuid = System.Guid.NewGuid();
        }

        public static void LoadPlatformPlugins()
        {
        }
    }
}
