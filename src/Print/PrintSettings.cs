using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace PrireTia.Print
{
    /// <summary>
    /// Printer settings from print_settings.xml: the printer's encoding, the paper width for HTML,
    /// the characters on a line and the style nodes usable in templates.
    /// </summary>
    public class PrintSettings
    {
        public PrintSettings(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlElement root = doc.DocumentElement;
            Encoding = Encoding.GetEncoding(root.GetAttribute("Encoding"));
            Width = root.GetAttribute("Width");
            LineLength = int.Parse(root.GetAttribute("LineLength"));
            NodeDefs = new Dictionary<string, PrintNodeDef>();
            foreach (XmlElement node in root.SelectNodes("Node"))
            {
                NodeDefs.Add(node.GetAttribute("Name"), new PrintNodeDef(node.GetAttribute("Style"), node.GetAttribute("Start"), node.GetAttribute("End")));
            }
        }

        public Encoding Encoding { get; set; }
        public string Width { get; set; }
        public int LineLength { get; set; }
        public string NeplatnyDokladText { get; set; }
        public Dictionary<string, PrintNodeDef> NodeDefs { get; private set; }
    }

    /// <summary>
    /// A tag such as b or center: its HTML style and the printer bytes (hex) at its start and end.
    /// </summary>
    public class PrintNodeDef
    {
        private readonly byte[] start;
        private readonly byte[] end;

        public PrintNodeDef(string htmlStyle, string startHex, string endHex)
        {
            HtmlStyle = htmlStyle;
            start = Html2Printer.stringToByteArrayFastest(startHex);
            end = Html2Printer.stringToByteArrayFastest(endHex);
        }

        public string HtmlStyle { get; private set; }

        public void PrintStart(Stream stream)
        {
            stream.Write(start, 0, start.Length);
        }

        public void PrintEnd(Stream stream)
        {
            stream.Write(end, 0, end.Length);
        }
    }
}
