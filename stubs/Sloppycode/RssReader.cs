// Stand-in for the outside library Sloppycode.net (RssReader, RssFeed, RssItem), which no
// registry serves. Only the members the marquee and the player's ticker call: GetFeed reads a
// real RSS document (RSS 0.9x/1.0/2.0) from a URL or a file path with System.Xml and lists its
// items' titles and descriptions.
using System.Collections.Generic;
using System.Xml;

namespace Sloppycode.net
{
    public class RssItem
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }

    public class RssFeed
    {
        public List<RssItem> Items { get; } = new List<RssItem>();
    }

    public static class RssReader
    {
        public static RssFeed GetFeed(string url)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(url);
            RssFeed feed = new RssFeed();
            foreach (XmlNode node in doc.SelectNodes("//*[local-name()='item']"))
            {
                feed.Items.Add(new RssItem
                {
                    Title = Child(node, "title"),
                    Description = Child(node, "description")
                });
            }
            return feed;
        }

        private static string Child(XmlNode item, string name)
        {
            foreach (XmlNode child in item.ChildNodes)
            {
                if (child.LocalName == name) return child.InnerText;
            }
            return "";
        }
    }
}
