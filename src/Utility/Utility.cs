/*
 * Shared helpers for the background tasks: flattening a pushed XML message into name-to-values
 * lists, reading the MDM's managed settings, and posting form-encoded fields to the MDM's handlers
 * over one shared HttpClient. Posting blocks until the reply arrives and returns its body as text,
 * and job responses log errors instead of throwing them.
 */
using System.Xml.Linq;
using Windows.Storage;

namespace Utility.Common
{
    public static class Utility
    {
        private static readonly HttpClient client = new();

        public static void DomView(Dictionary<string, List<string>> dictionary, string xml)
        {
            try
            {
                // Only leaf elements count, so
                // <NixMessage><ResponseJobID>7</ResponseJobID></NixMessage> gives ResponseJobID →
                // ["7"]; repeated names append in document order. Parsing finishes before anything
                // is added, so text that is not XML leaves the dictionary unchanged.
                foreach (XElement element in XDocument.Parse(xml).Descendants().Where(element => !element.HasElements))
                {
                    dictionary.TryAdd(element.Name.LocalName, new List<string>());
                    dictionary[element.Name.LocalName].Add(element.Value);
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.LogException(ex);
            }
        }

        public static string GetKeyValue(Dictionary<string, List<string>> dictionary, string key)
        {
            // First value stored for the key, or null when the key is absent.
            return dictionary.TryGetValue(key, out List<string> values) ? values[0] : null;
        }

        public static string PostToPushNotificationHandler(string channelUri, string mdmUrl, string customerID, string deviceID)
        {
            return Post(mdmUrl + "/PushNotificationHandler", new() { ["ChannelUri"] = channelUri, ["CustomerID"] = customerID, ["DeviceID"] = deviceID });
        }

        public static void SendResponseToMDM(string jobID)
        {
            try
            {
                IDictionary<string, object> settings = GetManagedSettings();
                // Once the managed container is gone, nothing is sent.
                if (settings != null)
                {
                    Post(settings["MDMUrl"] + "/JobResponse", new() { ["JobID"] = jobID, ["CustomerID"] = (string)settings["CustomerID"], ["DeviceID"] = (string)settings["DeviceID"] });
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.LogException(ex);
            }
        }

        // the MDM's settings for this app, or null
        public static IDictionary<string, object> GetManagedSettings()
        {
            return ApplicationData.Current.LocalSettings.Containers.TryGetValue("Managed.App.Settings", out ApplicationDataContainer container) ? container.Values : null;
        }

        private static string Post(string url, Dictionary<string, string> fields)
        {
            return client.PostAsync(url, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
        }
    }
}
