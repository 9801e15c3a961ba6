using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace RemoteCenterWinForms
{
    internal static class SecureApiClient
    {
        /// <summary>
        /// Posts the body as JSON and returns the JSON reply. A failed post, an HTTP error or a reply
        /// that is not JSON throws; with requireSuccess, so does a reply whose "success" is not true.
        /// </summary>
        public static async Task<Dictionary<string, object>> PostJsonAsync(string url, Dictionary<string, object> body, bool requireSuccess)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                string reply = await client.UploadStringTaskAsync(url, "POST", serializer.Serialize(body));
                Dictionary<string, object> response = serializer.Deserialize<Dictionary<string, object>>(reply);
                if (requireSuccess && !(response.ContainsKey("success") && Convert.ToBoolean(response["success"])))
                {
                    throw new WebException("O servidor recusou a requisição: " + url);
                }
                return response;
            }
        }
    }
}
