/*
 * Parses one template string with a forward-only reader. The root's Type and Width are read first.
 * The reader then walks the root's children, and each known element becomes a PrintSection (Header
 * becomes a PrintHeader). Every name in an Item's Type list is mapped to that one Item section.
 * Malformed XML is turned into a PrireTiaException with DefinitionFileParseError. After parsing, a
 * missing Footer, a missing Header or header parameters it lacks give DefinitionParamsRequired, so
 * a constructed object always has both Header and Footer.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace PrireTia.Print
{
    /// <summary>
    /// One print template: the root element's Type and Width, a Header and a Footer, the optional
    /// BeforeHeader, AfterHeader, BeforeFooter and AfterFooter, and an Item section for each item
    /// type (Type may list several types separated by commas).
    /// </summary>
    public class PrintDefinition
    {
        public PrintDefinition(string fileName, string xml)
        {
            FileName = fileName;
            Items = new Dictionary<string, PrintSection>();
            try
            {
                using (XmlTextReader xr = new XmlTextReader(new StringReader(xml)))
                {
                    // With no resolver, the reader fetches no external DTDs or entities named in
                    // the template.
                    xr.XmlResolver = null;
                    // MoveToContent skips the declaration and comments, so GetAttribute reads the
                    // root element; a missing attribute gives null.
                    xr.MoveToContent();
                    Type = xr.GetAttribute("Type");
                    Width = xr.GetAttribute("Width");
                    // Steps from the root onto its first child node.
                    xr.Read();
                    while (!xr.EOF)
                    {
                        // Text, whitespace, comments and end tags, including the root's own end
                        // tag, only advance the reader until EOF.
                        if (xr.NodeType != XmlNodeType.Element)
                        {
                            xr.Read();
                            continue;
                        }
                        // Each case must leave the reader past its element: PrintSection reads
                        // with ReadInnerXml and unknown elements are skipped, or the loop would
                        // see the same element again. A repeated section name replaces the earlier
                        // one.
                        switch (xr.Name)
                        {
                            case "BeforeHeader": BeforeHeader = new PrintSection(xr); break;
                            case "Header": Header = new PrintHeader(xr); break;
                            case "AfterHeader": AfterHeader = new PrintSection(xr); break;
                            case "BeforeFooter": BeforeFooter = new PrintSection(xr); break;
                            case "Footer": Footer = new PrintSection(xr); break;
                            case "AfterFooter": AfterFooter = new PrintSection(xr); break;
                            case "Item":
                                // Type is read before the section is built, because ReadInnerXml
                                // moves the reader off this element. An Item without Type gives
                                // null here, and Split then throws a NullReferenceException that
                                // the XmlException catch does not wrap.
                                string types = xr.GetAttribute("Type");
                                PrintSection item = new PrintSection(xr);
                                // For example, Type="A, B" maps both "A" and "B" to one section
                                // object; a later Item naming "A" replaces it.
                                foreach (string type in types.Split(','))
                                    Items[type.Trim()] = item;
                                break;
                            default: xr.Skip(); break;
                        }
                    }
                }
            }
            catch (XmlException e)
            {
                // Only XmlException is wrapped here; other exceptions thrown while reading, such
                // as one from parsing a Hide value, pass through unchanged.
                throw new PrireTiaException((int)PrireTiaErrorCode.PrintEngine.DefinitionFileParseError, "Chybný definičný súbor " + fileName + ": " + e.Message);
            }
            // Without a Header every required header parameter is listed; otherwise
            // Header.Validate() supplies the list, and an empty or null string means none is
            // missing.
            string missing = Header == null ? string.Join(", ", PrintHeader.PovinneHeaderParametre) : Header.Validate();
            // A missing Footer throws even when the header is complete, with an empty list at the
            // end of the message.
            if (Footer == null || !string.IsNullOrEmpty(missing))
            {
                throw new PrireTiaException((int)PrireTiaErrorCode.PrintEngine.DefinitionParamsRequired, "Definičný súbor " + fileName + " nemá povinné parametre hlavičky alebo pätu: " + missing);
            }
        }

        public string FileName { get; private set; }
        public string Type { get; private set; }
        public string Width { get; private set; }
        public PrintSection BeforeHeader { get; private set; }
        public PrintHeader Header { get; private set; }
        public PrintSection AfterHeader { get; private set; }
        public PrintSection BeforeFooter { get; private set; }
        public PrintSection Footer { get; private set; }
        public PrintSection AfterFooter { get; private set; }
        public Dictionary<string, PrintSection> Items { get; private set; }
    }
}
