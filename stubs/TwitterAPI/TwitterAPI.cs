// Stand-in for the microblog service's client library (TwitterAPI), which no registry serves:
// only the members that TwitterManager calls. Real HTTP with Basic authentication against the
// base URL in the environment variable TWITTER_API_URL (default http://localhost:8080/); failures
// throw.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;

namespace Up2Date
{
    public class TwitterAPI
    {
        public enum OutputFormatType
        {
            XML
        }

        public string Source;
        public string TwitterClient;
        public string TwitterClientVersion;

        public string Update(string user, string password, string status, OutputFormatType format)
        {
            string body = "status=" + HttpUtility.UrlEncode(status) + "&source=" + HttpUtility.UrlEncode(Source);
            return Send("statuses/update." + Extension(format), "POST", user, password, body);
        }

        public XmlDocument GetFriendsTimelineAsRSS(string user, string password)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Send("statuses/friends_timeline.rss", "GET", user, password, null));
            return doc;
        }

        public string GetFriends(string user, string password, OutputFormatType format)
        {
            return Send("statuses/friends." + Extension(format), "GET", user, password, null);
        }

        private static string Extension(OutputFormatType format)
        {
            return format.ToString().ToLowerInvariant();
        }

        private string Send(string path, string method, string user, string password, string body)
        {
            string baseUrl = Environment.GetEnvironmentVariable("TWITTER_API_URL");
            if (string.IsNullOrEmpty(baseUrl))
                baseUrl = "http://localhost:8080/";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(baseUrl), path));
            request.Method = method;
            request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            if (!string.IsNullOrEmpty(TwitterClient))
                request.Headers["X-Twitter-Client"] = TwitterClient;
            if (!string.IsNullOrEmpty(TwitterClientVersion))
                request.Headers["X-Twitter-Client-Version"] = TwitterClientVersion;
            if (body != null)
            {
                byte[] data = Encoding.UTF8.GetBytes(body);
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = data.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
