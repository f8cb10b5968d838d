using System;

namespace EvlaTor
{
    /// <summary>
    /// Quota headers of the last lowest-offer response, read by SetTimers.
    /// </summary>
    public static class _LowestOfferState
    {
        public static double QuotaRemaining { get; set; }
        public static double QuotaMax { get; set; }
        public static DateTime QuotaResetsAt { get; set; }
    }
}
