namespace EvlaTor
{
    /// <summary>
    /// The job's status for a caller: the marketplace service status, or the step at which a run
    /// stopped.
    /// </summary>
    public static class _ServiceStatus
    {
        public static string status { get; set; }
        public static string timestamp { get; set; }
    }
}
