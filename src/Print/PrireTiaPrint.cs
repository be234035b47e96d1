/*
 * Builds the HTML preview of a receipt from a print template. LoadDefintions fills Definitions
 * from a directory. The DataMessage overload of GenerateHTML picks a template from Definitions by
 * receipt type and id.JeNeplatca, while the path overload reads one template file and needs
 * nothing loaded. The core overload sets HEADERTEXT in dataMessage.PrintParams, then joins the
 * template's sections and one rendered block per item inside a div. With fullHTML,
 * GenerateHTMLHeader and GenerateHTMLFooter wrap that div into a full page.
 */
using System;
using System.IO;
using System.Text;
using PrireTia.WebClient;

namespace PrireTia.Print
{
    public class PrireTiaPrint
    {
        /// <summary>
        /// Stays null until LoadDefintions runs. The DataMessage overload of GenerateHTML
        /// dereferences it, so LoadDefintions must be called first.
        /// </summary>
        public PrintDefinitions Definitions = null; // Definicie tlacovych sablon

        public PrireTiaPrint()
        {
            // Prazdny konstruktor
        }

        // Nacita definičné súbory tlačových šablón
        public void LoadDefintions(string path)
        {
            // Each call creates a fresh PrintDefinitions, so reloading replaces all templates and
            // Settings. Nothing is merged, so the duplicate-type check never sees the old entries.
            Definitions = new PrintDefinitions();
            Definitions.LoadFromDirectory(path);
        }

        // Vygeneruje zdrojové html pre tlačenú kópiu
        public string GenerateHTML(string definitonPath, PrintSettings printSettings, DataMessage dataMessage, IdentityData id, bool kopia, bool fullHTML)
        {
            // Nacitaj definiciu
            PrintDefinition pd = new PrintDefinition(definitonPath, File.ReadAllText(definitonPath));
            // The file is read and parsed on every call; Definitions is neither consulted nor
            // updated.
            return GenerateHTML(pd, printSettings, dataMessage, id, kopia, fullHTML);
        }
        public string GenerateHTML(DataMessage dataMessage, PrintSettings printSettings, IdentityData id, bool kopia, bool fullHTML)
        {
            // Najdi definiciu podla receiptType v definitions.

            // Potrebujeme vediet ci pouzivatel je platca DPH.
            // Nacitane je v id
            string type = String.Empty;
            // Example: receiptType PD with JeNeplatca true tries PD_NEPLATCA, otherwise PD_PLATCA.
            // If that key is absent, the bare PD is used, and only when PD is also absent does the
            // method throw 2001.
            if (id.JeNeplatca)
            {
                type = dataMessage.receiptType + "_NEPLATCA";
            }
            else
            {
                type = dataMessage.receiptType + "_PLATCA";
            }
            if (!Definitions.ContainsKey(type))
            {
                // Chceme nahradit NEPlatne doklady neplatca - PLATCA.
                if (Definitions.ContainsKey(dataMessage.receiptType))
                {
                    type = dataMessage.receiptType;
                }
                else
                {
                    throw new PrireTiaException(2001, "Neexistuje tlačová definícia " + type + " ani alternatívna " + dataMessage.receiptType);
                }
            }
            PrintDefinition pd = Definitions[type];
            return GenerateHTML(pd, printSettings, dataMessage, id, kopia, fullHTML);
        }

        internal void GenerateHTMLFooter(StringBuilder sb)
        {
            // Closes the body and html elements that GenerateHTMLHeader opened; it is called only
            // when fullHTML is set.
            sb.Append("</body></html>");
        }

        internal void GenerateHTMLHeader(StringBuilder sb, PrintDefinition pd, PrintSettings printSettings)
        {
            // Vygeneruj HTML hlavicku z PrintSettings.
            string width = pd.Width;
            // The template width takes priority. An empty or missing Width falls back to the
            // settings width, the same rule GenerateHTML applies to its div.
            if (String.IsNullOrEmpty(width))
            {
                width = printSettings.Width;
            }
            sb.AppendLine("<html>");
            sb.AppendLine("<head>");
            sb.AppendLine("<meta http-equiv=\"Content-Type\" content=\"text/html;charset=utf-8\"/>");
            sb.AppendLine("<meta charset=\"utf-8\"/>");
            sb.AppendLine("<style>");
            // white-space: pre keeps the spaces and line breaks of the receipt text in the
            // browser, much as Html2Printer passes whitespace through byte for byte.
            sb.AppendLine(" body { width:" + width + ";font-family:Courier;white-space: pre;}");
            foreach (var nodedef in printSettings.NodeDefs)
            {
                // Each node definition with an HtmlStyle becomes a CSS rule whose selector is the
                // node name, e.g. key b with style font-weight:bold gives b{font-weight:bold}.
                // Definitions without an HtmlStyle add no rule.
                if (!String.IsNullOrEmpty(nodedef.Value.HtmlStyle))
                {
                    sb.Append(" ");
                    sb.AppendLine(nodedef.Key + "{" + nodedef.Value.HtmlStyle + "}");
                }
            }
            sb.AppendLine("</style>");
            sb.AppendLine("</head>");
            sb.AppendLine("<body>");
        }

        // Vygeneruje zdrojové html pre tlačenú kópiu.
        public string GenerateHTML(PrintDefinition pd, PrintSettings printSettings, DataMessage dataMessage, IdentityData id, bool kopia, bool fullHTML)
        {
            StringBuilder sb = new StringBuilder();
            // Kópia doplní príponu k textu hlavičky
            string KOPIA = kopia ? " - KÓPIA" : "";

            // Výpočet šírky
            string width = pd.Width;

            if (String.IsNullOrEmpty(width))
            {
                width = printSettings.Width;
            }

            // V pripade fullHTML bude vygenerovana hlavicka s <HTML> a <BODY> 
            if (fullHTML)
            {
                GenerateHTMLHeader(sb, pd, printSettings);
            }

            // The div carries the width even without fullHTML, so the fragment keeps its width
            // wherever it is embedded.
            sb.AppendLine("<div style=\"width:" + width + "\">");

            // -- Vyrob dopočítané polia ktoré nie sú v DataMessage ---------------------------
            bool jeNeplatnyDoklad = false;
            string header = String.Empty; // HEADERTEXT
            // An empty receiptId gives the off-line title unless the type is ND. Otherwise PD gets
            // a title only for a copy or a blank receipt, ND, VK, VY and UF get fixed titles, and
            // any other type leaves the header empty. When kopia is set, the suffix is added to
            // every title.
            if (String.IsNullOrEmpty(dataMessage.receiptId) && dataMessage.receiptType != "ND")
            {
                header = "OFF-LINE DOKLAD" + KOPIA;
            }
            else
            {
                if ("PD".Equals(dataMessage.receiptType))
                {
                    if (kopia || dataMessage.blank)
                    {
                        header = "POKLADNIČNÝ DOKLAD" + KOPIA;
                    }
                }
                // ND also sets jeNeplatnyDoklad. Every section receives this flag, and the item
                // loop uses it to add marker lines.
                if ("ND".Equals(dataMessage.receiptType))
                {
                    header = "NEPLATNÝ DOKLAD" + KOPIA;
                    jeNeplatnyDoklad = true;
                }
                else if ("VK".Equals(dataMessage.receiptType))
                {
                    header = "VKLAD" + KOPIA;
                }
                else if ("VY".Equals(dataMessage.receiptType))
                {
                    header = "VÝBER" + KOPIA;
                }
                else if ("UF".Equals(dataMessage.receiptType))
                {
                    header = "ÚHRADA FAKTURY" + KOPIA;
                }
            }

            // This writes into the caller's DataMessage, so the message keeps the value after the
            // call. HEADERTEXT is also one of the required names in PrintHeader.
            dataMessage.PrintParams["HEADERTEXT"] = header;

            // Ak je to neplatný doklad, upravíme definíciu
            if (jeNeplatnyDoklad)
            {
                // Centres the 17-character " NEPLATNÝ DOKLAD " in dashes. With LineLength 42,
                // halfWidth is 12, PadLeft to 29 adds 12 dashes, and PadRight fills to 42.
                int halfWidth = (printSettings.LineLength - 17) / 2;
                // This mutates the given printSettings, so the text persists for later receipts.
                printSettings.NeplatnyDokladText = " NEPLATNÝ DOKLAD ".PadLeft(halfWidth + 17, '-').PadRight(printSettings.LineLength, '-');
            }
            // -- Zlož všetko dokopy ---------------------------
            if (pd.BeforeHeader != null)
            {
                // Sections are appended in a fixed order: BeforeHeader, Header, AfterHeader, the
                // items, BeforeFooter, Footer, AfterFooter. The Before and After sections are
                // optional and skipped when null. Header and footer sections get a null
                // ReceiptItem.
                sb.Append(pd.BeforeHeader.GetContent(pd, dataMessage, null, id, printSettings, kopia, jeNeplatnyDoklad));
            }
            sb.Append(pd.Header.GetContent(pd, dataMessage, null, id, printSettings, kopia, jeNeplatnyDoklad));
            if (pd.AfterHeader != null)
            {
                sb.Append(pd.AfterHeader.GetContent(pd, dataMessage, null, id, printSettings, kopia, jeNeplatnyDoklad));
            }
            String printItemType = null;
            // Items keep their DataMessage order. Each one uses its printItemType, or its itemType
            // when printItemType is empty, as the key into pd.Items. An unknown key aborts the
            // whole receipt with ItemDefinitionNotExists.
            for (var i = 0; i != dataMessage.items.Count; i++)
            {
                printItemType = dataMessage.items[i].printItemType;
                if (String.IsNullOrEmpty(printItemType))
                {
                    printItemType = dataMessage.items[i].itemType;
                }

                if (!pd.Items.ContainsKey(printItemType))
                {
                    throw new PrireTiaException((int)PrireTiaErrorCode.PrintEngine.ItemDefinitionNotExists, "Neexistuje tlačová definícia riadku typu " + printItemType);
                }
                sb.Append(pd.Items[printItemType].GetContent(pd, dataMessage, dataMessage.items[i], id, printSettings, kopia, jeNeplatnyDoklad));
                // Na konci kazdej tretej polozky vloz "---NEPLATNÝ DOKLAD---"
                if (jeNeplatnyDoklad && i % 3 == 2)
                {
                    sb.Append(printSettings.NeplatnyDokladText + "\r\n");
                }
            }
            if (pd.BeforeFooter != null)
            {
                sb.Append(pd.BeforeFooter.GetContent(pd, dataMessage, null, id, printSettings, kopia, jeNeplatnyDoklad));
            }
            sb.Append(pd.Footer.GetContent(pd, dataMessage, null, id, printSettings, kopia, jeNeplatnyDoklad));
            if (pd.AfterFooter != null)
            {
                sb.Append(pd.AfterFooter.GetContent(pd, dataMessage, null, id, printSettings, kopia, jeNeplatnyDoklad));
            }

            sb.Append("</div>");  // Koniec div

            // Ak sa ma vrátiť celé html (tzv. fullhtml) tak pridaj pätičku
            if (fullHTML)
            {
                // Without fullHTML, the result is only the div fragment.
                GenerateHTMLFooter(sb);
            }
            return sb.ToString();
        }
    }
}
