/*
 * Yields -1 while insults exist and LastHeard is under 120 unscaled seconds old, otherwise 0.
 */
using UnityEngine;

namespace StreetTalkMod
{
    internal static class MindExtensions
    {
        public static float RecentInsult(this Mind m) =>
            m.D.Insults > 0 && UnityEngine.Time.unscaledTime - m.LastHeard < 120f ? -1f : 0f;
    }
}
