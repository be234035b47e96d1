/*
 * Serializable pair of a numeric ID and a text message. The EServiceMessage constructor stores the
 * enum's integer value, and the parameterless constructor leaves ID at 0 and Message null.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace PrireTia.CHDU
{
    [System.Serializable]
    public class ServiceMessage
    {
        public ServiceMessage() { }

        public ServiceMessage(EServiceMessage id, string message)
        {
            ID = (int)id;
            Message = message;
        }

        [XmlElement("ID")]
        public int ID { get; set; }

        [XmlElement("MSG")]
        [DefaultValue("")]
        public string Message { get; set; }

        public byte[] GetBytes()
        {
            return BConvert.GetObjectBytes(this);
        }
    }
}
