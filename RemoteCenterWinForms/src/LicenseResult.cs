namespace RemoteCenterWinForms
{
    /// <summary>
    /// The license server's reply to an activation.
    /// </summary>
    internal sealed class LicenseResult
    {
        public bool Success { get; set; }
        public string Status { get; set; }
        public string Message { get; set; }
        public int? RetryAfterSeconds { get; set; }
        public int? AttemptsRemaining { get; set; }
        public int? AttemptsLimit { get; set; }
    }
}
