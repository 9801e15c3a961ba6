using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace RemoteCenterWinForms
{
    /// <summary>
    /// Activates a key on the license server and keeps the activated license in the data folder.
    /// </summary>
    internal static class LicenseManager
    {
        private static readonly string LicensePath = Path.Combine(AppPaths.DataDirectory, "license.json");

        public static LicenseData CurrentLicense { get; private set; }

        /// <summary>
        /// The reply is read in the server's snake_case fields; only a successful one is saved.
        /// </summary>
        public static async Task<LicenseResult> ActivateAsync(string licenseKey)
        {
            Dictionary<string, object> response = await SecureApiClient.PostJsonAsync(
                LicenseConfig.BaseUrl + "/api/license/activate.php",
                SecurityViolationService.BuildBaseRequest(new LicenseData { LicenseKey = licenseKey }),
                false);

            LicenseResult result = new LicenseResult
            {
                Success = Convert.ToBoolean(Field(response, "success")),
                Status = Convert.ToString(Field(response, "status")),
                Message = Convert.ToString(Field(response, "message")),
                RetryAfterSeconds = NullableInt(Field(response, "retry_after")),
                AttemptsRemaining = NullableInt(Field(response, "attempts_remaining")),
                AttemptsLimit = NullableInt(Field(response, "attempts_limit"))
            };

            if (result.Success)
            {
                CurrentLicense = new LicenseData
                {
                    LicenseKey = licenseKey,
                    ExpiresAt = Convert.ToDateTime(Field(response, "expires_at"), CultureInfo.InvariantCulture)
                };
                Directory.CreateDirectory(AppPaths.DataDirectory);
                File.WriteAllText(LicensePath, new JavaScriptSerializer().Serialize(CurrentLicense));
            }
            return result;
        }

        public static LicenseData LoadLocalLicense()
        {
            if (!File.Exists(LicensePath))
            {
                return null;
            }

            CurrentLicense = new JavaScriptSerializer().Deserialize<LicenseData>(File.ReadAllText(LicensePath));
            return CurrentLicense;
        }

        public static void ClearLocalLicense()
        {
            CurrentLicense = null;
            File.Delete(LicensePath);
        }

        public static string GetMachineHash()
        {
            string identity = Environment.MachineName + "|" + Environment.ProcessorCount;
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(identity)))
            {
                return AppIntegrityService.Sha256Hex(stream);
            }
        }

        private static object Field(Dictionary<string, object> response, string name)
        {
            object value;
            return response != null && response.TryGetValue(name, out value) ? value : null;
        }

        private static int? NullableInt(object value)
        {
            return value == null ? (int?)null : Convert.ToInt32(value);
        }
    }
}
