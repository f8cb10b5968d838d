using System;

namespace EvlaTor
{
    /// <summary>
    /// What the marketplace answered to the last price feed.
    /// </summary>
    public static class _SubmitFeedState
    {
        public static string SubmittedDate { get; set; }
        public static DateTime StartedProcessingDate { get; set; }
        public static DateTime CompletedProcessingDate { get; set; }
        public static string FeedProcessingStatus { get; set; }
    }
}
