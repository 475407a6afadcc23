/*
 * Process-wide animation switch and animation type, on with OutTop by default.
 */
using System;
namespace LanreDex.Helpers
{
    public static class AnimationSettings
    {
        public static bool Animated { get; set; } = true;
        public static AnimationType Type { get; set; } = AnimationType.OutTop;
    }
}
