using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace GaldaNex
{
    /// <summary>
    /// Reads the items of an RSS feed (a URL or a file) once, for the text of an overlay: each
    /// item is its publication time, in the given format, and its title.
    /// </summary>
    public class RSSReader
    {
        private readonly List<(DateTime? date, string title)> items = new List<(DateTime?, string)>();

        public RSSReader(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            try
            {
                var feed = XElement.Load(url);
                foreach (var item in feed.Descendants().Where(x => x.Name.LocalName == "item"))
                {
                    var title = item.Elements().FirstOrDefault(x => x.Name.LocalName == "title")?.Value.Trim() ?? "";
                    var pubDate = item.Elements().FirstOrDefault(x => x.Name.LocalName == "pubDate")?.Value;
                    DateTime? date = null;
                    if (DateTime.TryParse(pubDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
                    {
                        date = d;
                    }
                    items.Add((date, title));
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning($"RSS {url}: {e.Message}");
            }
        }

        public int NumItems()
        {
            return items.Count;
        }

        /// <summary>
        /// The first count items, separated by the given number of spaces.
        /// </summary>
        public string Text(int count, string dateFormat, int spaces = 40)
        {
            var texts = items.Take(count).Select(x => x.date.HasValue ? $"{x.date.Value.ToString(dateFormat)} {x.title}" : x.title);
            return string.Join(new string(' ', spaces), texts);
        }
    }
}
