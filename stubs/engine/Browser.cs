// Stand-in for the RPA engine's browser: its windows, its selectors and the event items that use them.
// A window is a page fetched over HTTP (from BROWSER_ORIGIN when that is set) and parsed with
// HtmlAgilityPack; nothing is rendered. Only the members that src/ calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using AltaVel;
using AltaVel.Application;
using HtmlAgilityPack;

namespace AltaVel.Application
{
    public class Window
    {
        public static readonly List<Window> Opened = new List<Window>();
        public readonly string Browser;
        public string Url;
        public HtmlDocument Document;
        public string Title;
        public bool Maximized;

        public Window(string browser, string url)
        {
            Browser = browser;
            Load(url);
            Opened.Add(this);
        }

        public void Load(string url)
        {
            string origin = Environment.GetEnvironmentVariable("BROWSER_ORIGIN");
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                Document = new HtmlDocument();
                Document.LoadHtml(client.DownloadString(string.IsNullOrEmpty(origin) ? url : origin + new Uri(url).PathAndQuery));
            }
            Url = url;
            HtmlNode title = Document.DocumentNode.SelectSingleNode("//title");
            Title = title == null ? "" : Selector.Text(title);
        }

        public void Close()
        {
            Opened.Remove(this);
        }
    }
}

namespace AltaVel
{
    /// <summary>
    /// A selector: base64 of XML, or quoted base64 pieces with values between them ('...'$2$'...').
    /// Its app names the window by browser kind; its webctrl chain names an element in the page.
    /// </summary>
    public class Selector
    {
        private readonly XElement root;

        public Selector(string text)
        {
            root = XDocument.Parse(string.Concat(text.Split('$').Select((piece, i) => i % 2 == 1 ? piece : Encoding.UTF8.GetString(Convert.FromBase64String(piece.Trim('\'')))))).Root;
        }

        public Window FindWindow()
        {
            string mode = (string)root.Element("app").Attribute("selector_mode");
            Window window = Window.Opened.LastOrDefault(w => string.Equals(w.Browser, mode, StringComparison.OrdinalIgnoreCase));
            if (window == null)
                throw new InvalidOperationException("No open window of the kind " + mode);
            return window;
        }

        public HtmlNode FindElement(Window window)
        {
            HtmlNode node = Find(window.Document.DocumentNode.Descendants(), root.Elements("webctrl")).FirstOrDefault();
            if (node == null)
                throw new InvalidOperationException("No element matches the selector in " + window.Url);
            return node;
        }

        // The first webctrl is looked for among the given nodes, each next one among the children of the one before.
        public static List<HtmlNode> Find(IEnumerable<HtmlNode> nodes, IEnumerable<XElement> webctrls)
        {
            List<HtmlNode> found = null;
            foreach (XElement webctrl in webctrls)
                found = (found == null ? nodes : found.SelectMany(node => node.ChildNodes)).Where(node => Matches(node, webctrl)).ToList();
            return found;
        }

        private static bool Matches(HtmlNode node, XElement webctrl)
        {
            return node.NodeType == HtmlNodeType.Element && webctrl.Attributes().All(a => Matches(node, a.Name.LocalName, a.Value));
        }

        private static bool Matches(HtmlNode node, string name, string value)
        {
            switch (name)
            {
                case "tag":
                    return string.Equals(node.Name, value, StringComparison.OrdinalIgnoreCase);
                case "distance":
                    return true;
                case "parent_id":
                    return node.ParentNode.GetAttributeValue("id", null) == value;
                case "aa_name":
                    return Text(node) == value;
                default:
                    return node.GetAttributeValue(name, null) == value;
            }
        }

        public static string Text(HtmlNode node)
        {
            return HtmlEntity.DeEntitize(node.InnerText).Trim();
        }
    }
}

namespace EventItems
{
    public class OpenBrowser : EventItem
    {
        private string browser;
        private string url;

        public void SetProperties(int order, string objectId, bool disable, int option1, int option2, string title, string taskName, string processName, int timeout, string browser, string url)
        {
            Title = title;
            this.browser = browser;
            this.url = url;
        }

        protected override object Work()
        {
            return new Window(browser, url);
        }
    }

    public class AttachWindow : EventItem
    {
        private string selector;

        public void SetProperties(int order, string objectId, bool disable, int option1, int option2, string title, string taskName, string processName, Window parent, string selector, int timeout)
        {
            Title = title;
            this.selector = selector;
        }

        protected override object Work()
        {
            return new Selector(selector).FindWindow();
        }
    }

    public abstract class WindowItem : EventItem
    {
        protected Window Target;

        public void SetProperties(int order, string objectId, bool disable, int option1, int option2, string title, string taskName, string processName, Window window)
        {
            Title = title;
            Target = window;
        }
    }

    public class MaximizeWindow : WindowItem
    {
        protected override object Work()
        {
            Target.Maximized = true;
            return Target;
        }
    }

    public class CloseWindow : WindowItem
    {
        protected override object Work()
        {
            Target.Close();
            return null;
        }
    }

    public class GetText : EventItem
    {
        private string selector;

        public void SetProperties(int order, string objectId, bool disable, int option1, int option2, string title, string taskName, string processName, int timeout, string selector, Window parent, string option3)
        {
            Title = title;
            this.selector = selector;
        }

        protected override object Work()
        {
            Selector found = new Selector(selector);
            return Selector.Text(found.FindElement(found.FindWindow()));
        }
    }

    public class GrabTableData : EventItem
    {
        private string container;
        private string columns;

        public void SetProperties(int order, string objectId, bool disable, int option1, int option2, string title, string taskName, string processName, int option3, string option4, string container, string columns, string mode, int option5, bool flag, Selector nextPage)
        {
            Title = title;
            this.container = container;
            this.columns = columns;
        }

        // One string column per <column>, one row per element that its webctrl chain reaches below the container.
        protected override object Work()
        {
            Selector found = new Selector(container);
            HtmlNode parent = found.FindElement(found.FindWindow());
            DataTable table = new DataTable();
            List<List<HtmlNode>> cells = new List<List<HtmlNode>>();
            foreach (XElement column in XDocument.Parse(Uri.UnescapeDataString(columns)).Root.Elements("column"))
            {
                table.Columns.Add((string)column.Attribute("name"));
                cells.Add(Selector.Find(parent.ChildNodes, column.Elements("webctrl")));
            }
            for (int i = 0; i < cells.Max(c => c.Count); i++)
                table.Rows.Add(cells.Select(c => i < c.Count ? Selector.Text(c[i]) : null).ToArray());
            return table;
        }
    }

    public class InvisibleAreaClick : EventItem
    {
        private string selector;

        public void SetProperties(int order, string objectId, bool disable, string selector, int option1, int option2, string title, string taskName, string processName, int x, int y, int timeout, Window parent, string option3)
        {
            Title = title;
            this.selector = selector;
        }

        // A link loads its href, resolved against the window's URL, into that window.
        protected override object Work()
        {
            Selector found = new Selector(selector);
            Window window = found.FindWindow();
            string href = found.FindElement(window).GetAttributeValue("href", null);
            if (href != null)
                window.Load(new Uri(new Uri(window.Url), HtmlEntity.DeEntitize(href)).ToString());
            return null;
        }
    }
}
