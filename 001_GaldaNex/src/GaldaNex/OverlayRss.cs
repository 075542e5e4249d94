/*
 * Keeps the feed settings of an RSS overlay and owns an RSSReader built from the URL, rebuilding
 * it only when SetUrl receives a different URL. Text asks the reader for the number of items
 * chosen by ItemsToShow, in the given date format and padding width. GetElement, CopyFrom and
 * Equals write, copy and compare the four settings without touching the reader.
 */
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.UIElements;

namespace GaldaNex
{
    public class OverlayRss
    {
        public OverlayRss(string url = "", string format = "HH:mm", bool showAll = false, int showNumbers = 1)
        {
            Url = url;
            DateFormat = format;
            ShowAll = showAll;
            ShowNumbers = showNumbers;
            InitReader();
        }

        public void InitReader()
        {
            Reader = new RSSReader(Url);
        }

        public void SetUrl(string url)
        {
            if (url != Url)
            {
                Url = url;
                InitReader();
            }
        }

        /// <summary>
        /// Caps the requested count at the number of items the reader holds, or returns all of them
        /// when showAll is set. Example: showNumbers 5 with 3 items gives 3.
        /// </summary>
        public int ItemsToShow(bool showAll, int showNumbers)
        {
            showNumbers = Mathf.Min(showNumbers, Reader.NumItems());

            if (!showAll)
            {
                return showNumbers;
            }

            return Reader.NumItems();
        }

        public string Text(int spaces = 40)
        {
            return Reader.Text(ItemsToShow(ShowAll, ShowNumbers), DateFormat, spaces);
        }

        public XElement GetElement()
        {
            var rssElem = new XElement("OverlayRss");
            rssElem.Add(new XAttribute("url", Url));
            rssElem.Add(new XAttribute("dateFormat", DateFormat));
            rssElem.Add(new XAttribute("showAll", ShowAll));
            rssElem.Add(new XAttribute("showNumbers", ShowNumbers));
            return rssElem;
        }

        /// <summary>
        /// Goes through SetUrl so the reader is rebuilt only if the URL differs.
        /// </summary>
        public void CopyFrom(OverlayRss other)
        {
            SetUrl(other.Url);
            DateFormat = other.DateFormat;
            ShowAll = other.ShowAll;
            ShowNumbers = other.ShowNumbers;
        }

        public override bool Equals(object obj)
        {
            var rss = obj as OverlayRss;

            if (rss == null)
            {
                return false;
            }

            if (Url != rss.Url ||
                DateFormat != rss.DateFormat ||
                ShowAll != rss.ShowAll ||
                ShowNumbers != rss.ShowNumbers)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public string Url;
        public string DateFormat;
        public bool ShowAll;
        public int ShowNumbers;

        public RSSReader Reader;
    }
}
