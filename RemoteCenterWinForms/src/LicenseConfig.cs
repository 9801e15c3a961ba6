namespace RemoteCenterWinForms
{
    internal static class LicenseConfig
    {
        /// <summary>
        /// RC_LICENSE_BASE_URL, when set, points the client at another license server.
        /// </summary>
        public static string BaseUrl
        {
            get { return System.Environment.GetEnvironmentVariable("RC_LICENSE_BASE_URL") ?? "https://license-server.example/multidesk"; }
        }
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
