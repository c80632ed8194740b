// Stand-in for the maker's parking lot web API plumbing (outside code that can't be had): base address, HTTP and JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Galsatec.DataRepository.Domain.Services.Entities.Config;
using Renrodor.Park.Common;

namespace Renrodor.Park.WebApiClient
{
    /// <summary>A pushed notification: Kind is Reset (Slots), Update (Slot) or Reminder (Type, Message, Slot).</summary>
    [DataContract]
    internal class ParkNotification
    {
        [DataMember]
        public string Kind { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public ParkSlot Slot { get; set; }

        [DataMember]
        public List<ParkSlot> Slots { get; set; }
    }

    internal static class ParkWire
    {
        private static readonly DataContractJsonSerializerSettings jsonSettings = new DataContractJsonSerializerSettings
        {
            DateTimeFormat = new DateTimeFormat("o", CultureInfo.InvariantCulture) { DateTimeStyles = DateTimeStyles.RoundtripKind }
        };

        /// <summary>
        /// The service's base address (scheme, host and port, ending in '/') from the "cnfgClient" Url, which names
        /// the configuration service on the same host. Only a loopback host is accepted.
        /// </summary>
        public static Uri BaseAddress()
        {
            var settings = Galsatec.SettingsManager.GetSettings<ConfigClientSettings>("cnfgClient");
            if (settings == null || string.IsNullOrWhiteSpace(settings.Url))
            {
                throw new InvalidOperationException("the parking lot service address is not set (cnfgClient Url)");
            }
            Uri url;
            if (!Uri.TryCreate(settings.Url.Trim(), UriKind.Absolute, out url) || (url.Scheme != Uri.UriSchemeHttp && url.Scheme != Uri.UriSchemeHttps))
            {
                throw new InvalidOperationException(string.Format("invalid parking lot service address '{0}'", settings.Url));
            }
            IPAddress ip;
            if (!url.IsLoopback && !(IPAddress.TryParse(url.Host, out ip) && IPAddress.IsLoopback(ip)))
            {
                throw new InvalidOperationException(string.Format("the parking lot service must be on this machine (loopback), not '{0}'", url.Host));
            }
            return new Uri(url.GetLeftPart(UriPartial.Authority) + "/");
        }

        public static string ToJson<T>(T value)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T), jsonSettings).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T FromJson<T>(string json)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T), jsonSettings).ReadObject(stream);
            }
        }

        /// <summary>
        /// Sends one request and returns the body of a 2xx reply. A reply outside 2xx becomes a
        /// RenrodorParkApiResponseException carrying the service's text.
        /// </summary>
        public static string Send(Uri baseAddress, string method, string path, string jsonBody, int timeoutMs)
        {
            var request = (HttpWebRequest)WebRequest.Create(new Uri(baseAddress, path));
            request.Method = method;
            request.Proxy = null;
            request.Timeout = timeoutMs;
            request.ReadWriteTimeout = timeoutMs;
            request.KeepAlive = false;
            request.Accept = "application/json";
            if (jsonBody != null)
            {
                byte[] body = Encoding.UTF8.GetBytes(jsonBody);
                request.ContentType = "application/json; charset=utf-8";
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            else if (method == "POST")
            {
                request.ContentLength = 0;
            }
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return ReadBody(response);
                }
            }
            catch (WebException ex)
            {
                var response = ex.Response as HttpWebResponse;
                if (response == null)
                {
                    throw;
                }
                using (response)
                {
                    string text = ReadBody(response);
                    throw new RenrodorParkApiResponseException(string.IsNullOrWhiteSpace(text)
                        ? string.Format("{0} {1}", (int)response.StatusCode, response.StatusDescription)
                        : text.Trim());
                }
            }
        }

        private static string ReadBody(HttpWebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
