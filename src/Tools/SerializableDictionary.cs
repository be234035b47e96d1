/*
 * Serializes a string-to-string dictionary as the attributes of a single XML element: WriteXml
 * writes each entry as one attribute, and ReadXml adds each attribute of the current element as an
 * entry.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Xml.Schema;

namespace PrireTia.Tools
{
	[XmlRoot("dictionary")]
	public class SerializableDictionary : 
		Dictionary<string, string>,
		IXmlSerializable
	{
		#region IXmlSerializable Members

		public System.Xml.Schema.XmlSchema GetSchema()
		{
            return null;
		}

		/// <summary>
		/// A name already in the dictionary makes Add throw, and the final Read moves the reader
		/// past the element.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader reader)
		{
            for (int i = 0; i != reader.AttributeCount; ++i)
            {
                reader.MoveToNextAttribute();
                Add(reader.Name, reader.Value);
            }
            reader.Read();
		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
            foreach (string item in this.Keys)  
            {  
                writer.WriteAttributeString(item, this[item]);  
            } 
		}

		#endregion
    }
}

namespace PrireTia
{
    public class PrintParams : global::PrireTia.Tools.SerializableDictionary
    {
    }
}
