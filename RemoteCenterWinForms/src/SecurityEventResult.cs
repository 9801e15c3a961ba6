namespace RemoteCenterWinForms
{
    /// <summary>
    /// The license server's reply to a security event.
    /// </summary>
    internal sealed class SecurityEventResult
    {
        public bool Success { get; set; }
        public int ViolationCount { get; set; }
        public string LicenseStatus { get; set; }
        public string Message { get; set; }
    }
}
