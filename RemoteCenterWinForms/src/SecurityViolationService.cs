using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RemoteCenterWinForms
{
    /// <summary>
    /// Reports tool detections to the license server and can block the license, always resolving
    /// the license from memory first and disk second.
    /// </summary>
    internal static class SecurityViolationService
    {
        public static async Task RegisterSecurityEventAsync(string eventType, string toolName, string message)
        {
            await SendSecurityEventAsync(eventType, toolName, message);
        }

        /// <summary>
        /// The count comes from the server after it records this event, so the escalation level is
        /// decided server-side.
        /// </summary>
        public static async Task<int> IncrementAndGetViolationCountAsync(string toolName)
        {
            var result = await SendSecurityEventAsync(
                "security_tool_detected",
                toolName,
                "Ferramenta de inspeção/debug detectada: " + toolName);

            return result.ViolationCount;
        }

        /// <summary>
        /// Does nothing when no license can be loaded; otherwise it rethrows whatever the post
        /// throws, which the caller relies on to tell a failed block apart.
        /// </summary>
        public static async Task BlockLicenseForDebuggingAsync(string toolName)
        {
            LicenseData license = LicenseManager.CurrentLicense ?? LicenseManager.LoadLocalLicense();
            if (license == null)
            {
                return;
            }

            string reason = "Licença bloqueada por tentativa de debugging usando a ferramenta " + toolName + ".";

            Dictionary<string, object> request = BuildBaseRequest(license);
            request["tool_name"] = toolName;
            request["reason"] = reason;

            await SecureApiClient.PostJsonAsync(
                LicenseConfig.BaseUrl + "/api/license/block-security.php",
                request,
                false);
        }

        /// <summary>
        /// Startup detections use a separate event type and ignore the returned count.
        /// </summary>
        public static async Task RegisterStartupDetectionAsync(string toolName)
        {
            await RegisterSecurityEventAsync(
                "security_tool_detected_startup",
                toolName,
                "Tentativa de iniciar o RemoteCenter com ferramenta de debugging/proxy aberta: " + toolName);
        }

        /// <summary>
        /// With no local license nothing is sent and Success is false with ViolationCount 0, which
        /// callers treat as a first warning.
        /// </summary>
        private static async Task<SecurityEventResult> SendSecurityEventAsync(string eventType, string toolName, string message)
        {
            LicenseData license = LicenseManager.CurrentLicense ?? LicenseManager.LoadLocalLicense();
            if (license == null)
            {
                return new SecurityEventResult { Success = false, Message = "Licença local não encontrada." };
            }

            Dictionary<string, object> request = BuildBaseRequest(license);
            request["event_type"] = eventType;
            request["tool_name"] = toolName;
            request["message"] = message;

            Dictionary<string, object> response = await SecureApiClient.PostJsonAsync(
                LicenseConfig.BaseUrl + "/api/license/security-event.php",
                request,
                false);

            // Missing or null response fields fall back to false, 0 or empty, so a null response
            // also yields a count of 0.
            return new SecurityEventResult
            {
                Success = response != null && response.ContainsKey("success") && Convert.ToBoolean(response["success"]),
                ViolationCount = response != null && response.ContainsKey("violation_count") && response["violation_count"] != null
                    ? Convert.ToInt32(response["violation_count"])
                    : 0,
                LicenseStatus = response != null && response.ContainsKey("license_status")
                    ? Convert.ToString(response["license_status"])
                    : string.Empty,
                Message = response != null && response.ContainsKey("message")
                    ? Convert.ToString(response["message"])
                    : string.Empty
            };
        }

        /// <summary>
        /// Every request carries the key, machine hash, version and executable hash so the server
        /// can tie the event to this install.
        /// </summary>
        internal static Dictionary<string, object> BuildBaseRequest(LicenseData license)
        {
            Dictionary<string, object> request = new Dictionary<string, object>();
            request["license_key"] = license.LicenseKey;
            request["machine_hash"] = LicenseManager.GetMachineHash();
            request["app_version"] = AppIntegrityService.GetAppVersion();
            request["app_hash"] = AppIntegrityService.GetCurrentExecutableSha256();
            return request;
        }
    }
}
