using System;

namespace RemoteCenterWinForms
{
    /// <summary>
    /// The license saved on this computer after a successful activation.
    /// </summary>
    internal sealed class LicenseData
    {
        public string LicenseKey { get; set; }
        public DateTime ExpiresAt { get; set; }
    }
}
