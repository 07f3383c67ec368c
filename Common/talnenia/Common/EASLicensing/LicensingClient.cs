using System;
using System.Net;
using Newtonsoft.Json;

namespace talnenia.Common.EASLicensing
{
    /// <summary>The subscription as the licensing service answers it.</summary>
    public class Subscription
    {
        public bool Active { get; set; }
        public bool FullDefs { get; set; }
    }

    public static class LicensingClient
    {
        /// <summary>
        /// Asks the licensing service for this machine's subscription. Null when the service
        /// cannot be reached or its answer cannot be read.
        /// </summary>
        public static Subscription GetSubscription()
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    string answer = client.UploadString(BackendConstants.LicensingURL, JsonConvert.SerializeObject(new { Machine = Environment.MachineName }));
                    return JsonConvert.DeserializeObject<Subscription>(answer);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
