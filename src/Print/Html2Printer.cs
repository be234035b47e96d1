/*
 * Converts receipt markup into a raw byte stream for the printer. GeneratePrintOutput reads the
 * markup as XML and skips everything before the body element. After that, br becomes CR LF, esc
 * and prn become hex-decoded control bytes, qr images become a QR command sequence through
 * printQRcode, and text becomes bytes in the settings' encoding. Elements named in
 * printSettings.NodeDefs write their start bytes when they open and their end bytes when they
 * close, so nesting in the markup decides where styles switch on and off. All output goes into one
 * MemoryStream, which is returned as an array.
 */
using System.IO;
using System.Text;
using System.Xml;

namespace PrireTia.Print
{
    public class Html2Printer
    {
        /// <summary>
        /// br writes CR then LF; esc puts ESC in front of its decoded payload.
        /// </summary>
        public const byte CR = 13;
        public const byte LF = 10;
        public const byte ESC = 27;

        /// <summary>
        /// The markup must be well-formed XML. XmlTextReader throws an XmlException on a syntax
        /// error such as an unclosed br, and the partly filled stream is discarded.
        /// </summary>
        public static byte[] GeneratePrintOutput(string html, PrintSettings printSettings)
        {
            byte[] rawData = null;
            // Prejde %html% simulujuce xml, prevedie ho do rawdata
            // podla printSettings. Tie obsahuju aj kodovanie
            // ktore by malo prv dekodovat zo zdrojoveho dokumentu.

            // Vyparsuj <body width=
            bool ignoring = true;
            using (MemoryStream ms = new MemoryStream())
            {
                using (StringReader sr = new StringReader(html))
                {
                    using (XmlTextReader xr = new XmlTextReader(sr))
                    {
                        // With XmlResolver set to null, the reader does not resolve external
                        // entities or DTDs that the markup references.
                        xr.XmlResolver = null;
                        while (xr.Read())
                        {
                            if (xr.NodeType == XmlNodeType.Element)
                            {
                                if (ignoring) // Ignoruj veci pred <body
                                {
                                    // Only the first body element ends the skipping. Start tags
                                    // before it, such as html, head and style, produce no bytes
                                    // and their text is dropped, but their end tags are still
                                    // looked up in NodeDefs.
                                    if (xr.Name == "body")
                                    {
                                        ignoring = false;
                                        var width = xr.GetAttribute("width");
                                        // Ak by som chcel vyuzit width zo zdroja.
                                        // Kedze to ale je pre DIGI DL-TP33EIII zle
                                        // (spravy maju 42 znakov, tak by tip mal byt o 1 viac.)
                                        // Tak berme poziadavku z print_settings.xml.
                                    }
                                }
                                else
                                {
                                    switch (xr.Name)
                                    {
                                        // br writes CR LF whatever printSettings.Encoding is. A
                                        // self-closing br produces no EndElement node, so it never
                                        // reaches the NodeDefs end lookup.
                                        case "br":
                                            ms.WriteByte(CR);
                                            ms.WriteByte(LF);
                                            break;
                                        case "img":
                                            var width = xr.GetAttribute("width");
                                            var height = xr.GetAttribute("height");
                                            var dataType = xr.GetAttribute("data-type");
                                            var src = xr.GetAttribute("src");
                                            var alt = xr.GetAttribute("alt");
                                            // A qr image needs data-type qr and a non-empty alt.
                                            // The alt text is what gets encoded; src is not used
                                            // for it.
                                            if ((dataType == "qr") && (!string.IsNullOrEmpty(alt)))
                                            {
                                                var dotSizeStr = xr.GetAttribute("data-dot-size");
                                                // The dot size defaults to 3. data-dot-size must
                                                // parse as an integer, or Convert.ToInt32 throws
                                                // FormatException. printQRcode casts the value to a
                                                // byte, so 260 would become 4.
                                                var dotSize = 3;
                                                if (!string.IsNullOrEmpty(dotSizeStr))
                                                {
                                                    dotSize = System.Convert.ToInt32(dotSizeStr);
                                                }

                                                printQRcode(ms, alt, printSettings.Encoding, dotSize);
                                            }
                                            else
                                            {
                                                if (!string.IsNullOrEmpty(src))
                                                {
                                                    var rawBitmap = System.Convert.FromBase64String(src.Substring(src.IndexOf(',') + 1));
                                                }
                                            }
                                            break;
                                        // esc writes ESC followed by the hex-decoded val, e.g. val
                                        // 4501 yields 1B 45 01. A missing or empty val writes
                                        // nothing, not even ESC.
                                        case "esc":
                                            var hexval = xr.GetAttribute("val");
                                            if (string.IsNullOrEmpty(hexval)) break;
                                            ms.WriteByte(ESC);
                                            var rData = stringToByteArrayFastest(hexval);
                                            ms.Write(rData, 0, rData.Length);
                                            break;
                                        // prn works like esc but adds no ESC prefix, so val must
                                        // hold every byte to be sent.
                                        case "prn":
                                            var hexval2 = xr.GetAttribute("val");
                                            if (string.IsNullOrEmpty(hexval2)) break;
                                            var rData2 = stringToByteArrayFastest(hexval2);
                                            ms.Write(rData2, 0, rData2.Length);
                                            break;
                                        default: // Mame definovany style-node, aplikujeme ho.
                                            // Any other element that is not in NodeDefs, e.g. div
                                            // or span, adds no bytes itself, but its text still
                                            // prints. A self-closing element gets PrintStart only,
                                            // because the reader reports no end element for it.
                                            if (printSettings.NodeDefs.ContainsKey(xr.Name))
                                            {
                                                printSettings.NodeDefs[xr.Name].PrintStart(ms);
                                            }
                                            break;
                                    }
                                }
                            }
                            else if (xr.NodeType == XmlNodeType.EndElement)
                            {
                                // Mame definovany style-node, aplikujeme ho.
                                if (printSettings.NodeDefs.ContainsKey(xr.Name))
                                {
                                    printSettings.NodeDefs[xr.Name].PrintEnd(ms);
                                }
                            }
                            else if (xr.NodeType == XmlNodeType.Whitespace && (!ignoring))
                            {
                                // Whitespace nodes are written as well, so line breaks and
                                // indentation between elements reach the printer as bytes, just as
                                // white-space: pre shows them in the HTML preview.
                                byte[] data = printSettings.Encoding.GetBytes(xr.Value);
                                ms.Write(data, 0, data.Length);
                            }
                            else if (xr.NodeType == XmlNodeType.Text && (!ignoring))
                            {
                                // xr.Value already has entities such as &amp; expanded, so the
                                // printer gets the literal character.
                                byte[] data = printSettings.Encoding.GetBytes(xr.Value);
                                ms.Write(data, 0, data.Length);
                            }
                        }
                    }
                }
                // ToArray copies the bytes out before the using block disposes the stream.
                rawData = ms.ToArray();
            }
            return rawData;
        }

        /// <summary>
        /// Appends one QR command sequence to ms in this order: init, size, correction, the data
        /// header, the encoded qrdata, and print. Both the byte count and the data bytes use the
        /// same encoding, so the length in the header matches what is written.
        /// </summary>
        public static void printQRcode(MemoryStream ms, string qrdata, System.Text.Encoding encoding, int dotsize)
        {
            // Len prejaky hard kod.QR kód je na tlačiarni, jej veľkosť je darmo
            int len = encoding.GetByteCount(qrdata) + 3;
            // The length is split low byte first across pL and pH. 40 data bytes give len 43, so
            // pL 43 and pH 0; 300 bytes give 303, so pL 47 and pH 1. Data longer than 65532 bytes
            // makes the cast to byte wrap pH.
            byte pL = (byte)(len % 256);
            byte pH = (byte)(len / 256);

            // init
            byte[] initdata = new byte[9] { 0x1d, 0x28, 0x6b, 0x04, 0x00, 0x31, 0x41, 0x32, 0x00 };
            // Set size-of QRCode
            byte[] sizedata = new byte[8] { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x31, 0x43, (byte)dotsize };
            // Set correction -> M
            byte[] correctiondata = new byte[8] { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x31, 0x45, 0x31 };
            // Set data
            byte[] setdata = new byte[8] { 0x1d, 0x28, 0x6b, pL, pH, 0x31, 0x50, 0x30 };
            // Print
            byte[] printdata = new byte[8] { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x31, 0x51, 0x30 };
            ms.Flush();

            ms.Write(initdata, 0, initdata.Length);
            ms.Write(sizedata, 0, sizedata.Length);
            ms.Write(correctiondata, 0, correctiondata.Length);
            ms.Write(setdata, 0, setdata.Length);
            byte[] qrdata_b = encoding.GetBytes(qrdata);
            ms.Write(qrdata_b, 0, qrdata_b.Length);
            ms.Write(printdata, 0, printdata.Length);
            ms.Flush();
        }

        /// <summary>
        /// Turns a hex string into bytes two digits at a time, high nibble first, so 1B0A gives
        /// 0x1B, 0x0A. An odd length throws, and an empty string gives an empty array.
        /// </summary>
        internal static byte[] stringToByteArrayFastest(string hex)
        {
            if (hex.Length % 2 == 1)
                throw new System.Exception("The binary key cannot have an odd number of digits");

            byte[] arr = new byte[hex.Length >> 1];

            for (int i = 0; i < hex.Length >> 1; ++i)
            {
                arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }

            return arr;
        }

        private static int GetHexVal(char hex)
        {
            // ':' is the character after '9', so digits have 48 subtracted and every other
            // character has 55 subtracted, which maps 'A' to 10 and 'F' to 15. No character is
            // rejected.
            return hex - (hex < ':' ? 48 : 55);
        }
    }
}
