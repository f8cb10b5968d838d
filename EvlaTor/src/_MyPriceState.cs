using System;

namespace EvlaTor
{
    /// <summary>
    /// Quota headers of the last own-price response, read by SetTimers.
    /// </summary>
    public static class _MyPriceState
    {
        public static double QuotaRemaining { get; set; }
        public static double QuotaMax { get; set; }
        public static DateTime QuotaResetsAt { get; set; }
    }
}
