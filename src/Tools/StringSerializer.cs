using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;


namespace PrireTia.Tools
{
	public class StringSerializer
	{
		/// <summary>
		/// Serializes an object in to an xml string
		/// </summary>
		/// <param name="o">Object to serialize</param>
		/// <returns>An xml string</returns>
		public static string Serialize(object o)
		{
            return Serialize(o, false);
		}

        /// <summary>
        /// When blankXML is true, the XML declaration and the default xsi/xsd namespace
        /// declarations are left out.
        /// </summary>
        public static string Serialize(object o, bool blankXML)
        {
            StringBuilder builder = new StringBuilder();
            XmlSerializer serializer = new XmlSerializer(o.GetType());
            XmlWriterSettings xmlSettings = new XmlWriterSettings();

            xmlSettings.OmitXmlDeclaration = blankXML;
            XmlWriter xml = XmlWriter.Create(builder, xmlSettings);
            try
            {
                if (blankXML)
                {
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    ns.Add(String.Empty, String.Empty);

                    serializer.Serialize(xml, o, ns);
                }
                else
                {
                    serializer.Serialize(xml, o);
                }
            }
            finally
            {
                // Close flushes the writer into the builder; reading the builder before this would
                // give partial output.
                xml.Close();
            }

            return builder.ToString();
        }

		/// <summary>
		/// Deserializes an xml string in to an object of the given type
		/// </summary>
        /// <param name="xml">Xml as string to deserialize from</param>
        /// <param name="type">Type of the object</param>
		/// <returns>An object of the given type</returns>
        public static object Deserialize(string xml, System.Type type)
        {
            // Null or empty input yields a new default instance; the type needs a public
            // parameterless constructor.
            if (String.IsNullOrEmpty(xml))
            {
                return System.Activator.CreateInstance(type);
            }

            StringReader stringReader = new StringReader(xml);
            XmlSerializer serializer = new XmlSerializer(type);
            return serializer.Deserialize(stringReader);
        }
		
	}
}
