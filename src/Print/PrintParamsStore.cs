using System.Collections.Generic;
using System.Xml.Serialization;
using PrireTia.Tools;
using PrireTia.WebClient;

namespace PrireTia.Print
{
    /// <summary>
    /// The print parameters of a receipt and of its items, which the request body stored on the
    /// CHDU does not carry. Kept as the print part of the stored message.
    /// </summary>
    [XmlRoot("PrintParamsStore")]
    public class PrintParamsStore
    {
        public PrintParamsStore()
        {
            Params = new PrintParams();
            Items = new List<ItemParams>();
        }

        public PrintParamsStore(DataMessage dataMessage) : this()
        {
            Params = dataMessage.PrintParams;
            foreach (ReceiptItem item in dataMessage.items)
                Items.Add(new ItemParams { PrintItemType = item.printItemType, Params = item.PrintParams });
        }

        public PrintParams Params { get; set; }

        [XmlArrayItem("Item")]
        public List<ItemParams> Items { get; set; }

        /// <summary>
        /// Puts the parameters back on a receipt parsed from the stored body, item by item.
        /// </summary>
        public void SetParams(DataMessage dataMessage)
        {
            foreach (KeyValuePair<string, string> param in Params)
                dataMessage.PrintParams[param.Key] = param.Value;
            for (int i = 0; i < Items.Count && i < dataMessage.items.Count; i++)
            {
                dataMessage.items[i].printItemType = Items[i].PrintItemType;
                foreach (KeyValuePair<string, string> param in Items[i].Params)
                    dataMessage.items[i].PrintParams[param.Key] = param.Value;
            }
        }

        public string ToXml()
        {
            return StringSerializer.Serialize(this, true);
        }

        /// <summary>
        /// Empty text gives an empty store.
        /// </summary>
        public static PrintParamsStore FromXml(string xml)
        {
            return (PrintParamsStore)StringSerializer.Deserialize(xml, typeof(PrintParamsStore));
        }

        public class ItemParams
        {
            [XmlAttribute]
            public string PrintItemType { get; set; }

            public PrintParams Params { get; set; }
        }
    }
}
