/*
 * Minimal streaming XML writer. isClosed records whether the last start tag still lacks its '>',
 * and attribute relies on that. Attributes must therefore come right after startTag, before any
 * text, child or end tag. endTag always writes a separate closing tag, never a self-closing one,
 * and nothing adds whitespace or checks nesting.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace PrireTia.WebClient
{
	public class XmlSerializer
	{
		private bool isClosed = true;
		private TextWriter writer;

		public void startTag(String s1)
		{
			if (!isClosed)
			{
				writer.Write(">");
			}
			writer.Write('<');
			writer.Write(s1);
			isClosed = false;
		}

		public void attribute(String s1, String s2)
		{
			// Null values are skipped. Values escape &, " and <, whereas text() escapes &, < and
			// >, and xml() writes its input unescaped.
			if (s2 != null)
			{
				writer.Write(' ');
				writer.Write(s1);
				writer.Write("=\"");
				writer.Write(s2
						.Replace("&", "&amp;")
						.Replace("\"", "&quot;")
						.Replace("<", "&lt;")
				);
				writer.Write('"');
			}
		}

		public void text(String s)
		{
			if (!isClosed)
			{
				writer.Write(">");
				isClosed = true;
			}
			writer.Write(s
					.Replace("&", "&amp;")
					.Replace("<", "&lt;")
					.Replace(">", "&gt;")
			);
		}

		public void xml(String s)
		{
			if (!isClosed)
			{
				writer.Write(">");
				isClosed = true;
			}
			writer.Write(s);
		}


		public void endTag(String s1)
		{
			if (!isClosed)
			{
				writer.Write(">");
				isClosed = true;
			}
			writer.Write("</");
			writer.Write(s1);
			writer.Write('>');
		}

		public void setOutput(StringWriter writer)
		{
			this.writer = writer;
		}

		public void flush()
		{
			writer.Flush();
		}

        public static bool IsValidXml(string xml)
        {
            try
            {
            XDocument.Parse(xml);
            return true;
        }
            catch(Exception) //any error indicates unbalanced tags or XML syntax errors
            {
            return false;
            }
        }
}
}
