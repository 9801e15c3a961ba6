namespace RemoteCenterWinForms
{
    internal static class LicenseConfig
    {
        public const string BaseUrl = "https://license-server.example/multidesk";
        public const string ApiSecret = "CHANGE_ME_TO_A_LONG_RANDOM_SECRET";
        public const string PayloadSharedSecret = "CHANGE_ME_TO_32_BYTES_MINIMUM_SECRET";
        public const string MidarixCertificateSha256Fingerprint = "";
        /// <summary>
        /// Number of days the grace period allows.
        /// </summary>
        public const int GraceDays = 3;
        /// <summary>
        /// Version string, set by hand.
        /// </summary>
        public const string AppVersion = "1.0.0";
    }
}
