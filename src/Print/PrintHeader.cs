/*
 * A PrintSection for template headers. When the receipt is flagged as neplatnyDoklad, GetContent
 * appends printSettings.NeplatnyDokladText and CRLF after the base content. Validate passes the
 * four names in PovinneHeaderParametre to the base validate.
 */
using System.Xml;
using PrireTia.WebClient;

namespace PrireTia.Print
{
    public class PrintHeader : PrintSection
    {
        public PrintHeader(XmlTextReader xr)
        : base(xr)
        {
        }

        // Povinny parametre.
        public static readonly string[] PovinneHeaderParametre = { "DIC", "ICO", "HEADERTEXT", "DKP" };

        public override string GetContent(PrintDefinition pd, DataMessage dataMessage, ReceiptItem receiptItem, IdentityData identityData, PrintSettings printSettings, bool kopia, bool neplatnyDoklad)
        {
            // PrireTiaPrint.GenerateHTML sets NeplatnyDokladText before it builds any section
            // content, so the text matches the current LineLength.
            if (neplatnyDoklad)
            {
                // Samotny blok doplnime o riadok na konci.
                return base.GetContent(pd, dataMessage, receiptItem, identityData, printSettings, kopia, neplatnyDoklad) + printSettings.NeplatnyDokladText + "\r\n";
            }
            return base.GetContent(pd, dataMessage, receiptItem, identityData, printSettings, kopia, neplatnyDoklad);
        }

        public string Validate()
        {
            return validate(PovinneHeaderParametre);
        }
    }
}
