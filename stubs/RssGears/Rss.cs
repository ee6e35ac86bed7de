// Stand-in for the RssGears feed library (RssGears.Feeds.Rss), which no registry serves: only
// the members that RSSNotifier calls. It reads an RSS 2.0 document with the framework's XML
// classes.
using System;
using System.Collections.Generic;
using System.Xml;

namespace RssGears.Feeds.Rss
{
    public class RssItem
    {
        public string Title;
        public string Description;
        public string Link;
        public string Guid;
    }

    public class RssFeed
    {
        public string ErrorMessage;
        public string Language;
        public List<RssItem> Items = new List<RssItem>();
    }

    public static class RssReader
    {
        /// <summary>
        /// Loads the feed at url (http or a local file). Any failure fills ErrorMessage and
        /// gives no items.
        /// </summary>
        public static RssFeed GetFeed(string url)
        {
            RssFeed feed = new RssFeed();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(url);
                XmlNode channel = doc.SelectSingleNode("/rss/channel");
                if (channel == null)
                    throw new XmlException("No RSS channel in " + url);
                feed.Language = Text(channel, "language");
                foreach (XmlNode node in channel.SelectNodes("item"))
                {
                    RssItem item = new RssItem();
                    item.Title = Text(node, "title");
                    item.Description = Text(node, "description");
                    item.Link = Text(node, "link");
                    // An item without a guid is known by its link.
                    item.Guid = Text(node, "guid") ?? item.Link;
                    feed.Items.Add(item);
                }
            }
            catch (Exception e)
            {
                feed.ErrorMessage = e.Message;
                feed.Items.Clear();
            }
            return feed;
        }

        private static string Text(XmlNode parent, string name)
        {
            XmlNode node = parent.SelectSingleNode(name);
            return node == null ? null : node.InnerText;
        }
    }
}
