/*
 * Renders example receipts through PrireTiaPrint, using templates from TestData.Templates and
 * identity data from identity.xml. The tests check the HTML and the printer bytes that
 * Html2Printer.GeneratePrintOutput builds from it, decoded here as windows-1250. Loading templates
 * from resources or from a folder is checked separately, as are the error codes for unknown types
 * and bad templates.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using PrireTia.Print;
using PrireTia.WebClient;
using Xunit;

namespace PrireTia.Tests
{
    public class PrintTests
    {
        private static PrireTiaPrint LoadPrint()
        {
            PrireTiaPrint print = new PrireTiaPrint();
            print.LoadDefintions(TestData.Templates);
            return print;
        }

        private static IdentityData Identity()
        {
            return new IdentityData(File.ReadAllText(TestData.Example("identity.xml")));
        }

        private static DataMessage Receipt(string name)
        {
            return new DataMessage(File.ReadAllText(TestData.Example(name)));
        }

        [Fact]
        public void ReceiptPrintsToHtmlAndPrinterBytes()
        {
            PrireTiaPrint print = LoadPrint();
            IdentityData identity = Identity();
            DataMessage receipt = Receipt("receipt_PD.xml");
            // The receipt number and id are set by hand. The id becomes the QR alt text in the
            // HTML and the QR payload in the printer bytes.
            receipt.receiptNumber = "7";
            receipt.receiptId = "O-TEST";

            string html = print.GenerateHTML(receipt, print.Definitions.Settings, identity, false, true);

            Assert.Contains("DIČ: 1234567890", html);
            Assert.Contains("Predajňa Centrum", html);
            Assert.Contains("Hlavná 1024/12", html);
            Assert.Contains("Rožok                      6      0.66 10%", html);
            Assert.Contains("data-type=\"qr\" alt=\"O-TEST\"", html);
            Assert.DoesNotContain("Paragón", html);

            byte[] bytes = Html2Printer.GeneratePrintOutput(html, print.Definitions.Settings);
            string text = Encoding.GetEncoding("windows-1250").GetString(bytes);
            // The bytes open with two line feeds, then the ESC/POS sequences ESC a 1 and ESC E 1
            // before the shop name. In GS ( k, the length byte 9 is the 3 bytes "1P0" plus the 6
            // bytes of "O-TEST". No HTML tag survives the conversion.
            Assert.StartsWith("\n\n\u001ba\u0001\u001bE\u0001Pekáreň", text);
            Assert.Contains("Rožok", text);
            Assert.Contains("\u001bE\u0001SPOLU EUR", text);
            Assert.Contains("\u001d(k\u0009\u00001P0O-TEST", text);
            Assert.DoesNotContain("<", text);
        }

        [Fact]
        public void InvalidDocumentIsMarkedAndOfflineHeaderShown()
        {
            PrireTiaPrint print = LoadPrint();
            IdentityData identity = Identity();
            DataMessage nd = Receipt("receipt_ND.xml");
            string html = print.GenerateHTML(nd, print.Definitions.Settings, identity, false, false);
            Assert.Contains("NEPLATNÝ DOKLAD", html);
            Assert.Contains("------------ NEPLATNÝ DOKLAD -------------", html);
            // Rendering one template file by path gives exactly the same HTML as the definitions
            // loaded from the folder.
            Assert.Equal(html, new PrireTiaPrint().GenerateHTML(Path.Combine(TestData.Templates, "ND.xml"), print.Definitions.Settings, nd, identity, false, false));

            DataMessage paragon = Receipt("receipt_PD_paragon.xml");
            // With the fourth argument true, the paragon prints under the off-line copy header.
            html = print.GenerateHTML(paragon, print.Definitions.Settings, identity, true, false);
            Assert.Contains("OFF-LINE DOKLAD - KÓPIA", html);
            Assert.Contains("Paragón číslo: 17", html);
        }

        [Fact]
        public void TemplatesComeFromTheAssemblyResources()
        {
            // The PD template embedded in the assembly equals the file in the templates folder,
            // and its Type is read from the XML.
            string pd = new PrintDefinitions().GetTemplateFromResources("PD.xml");
            Assert.Equal(File.ReadAllText(Path.Combine(TestData.Templates, "PD.xml")), pd);
            Assert.Equal("PD", new PrintDefinition("PD.xml", pd).Type);
        }

        [Fact]
        public void TemplateErrorsCarryTheirCodes()
        {
            PrireTiaPrint print = LoadPrint();
            IdentityData identity = Identity();
            DataMessage receipt = Receipt("receipt_PD.xml");
            receipt.receiptType = "XX";
            // Receipt type XX has no template, which gives 2001, and no unsent-list definition,
            // which gives 2002.
            Assert.Equal(2001, Assert.Throws<PrireTiaException>(() => print.GenerateHTML(receipt, print.Definitions.Settings, identity, false, false)).ErrorCode);
            Assert.Equal(2002, Assert.Throws<PrireTiaException>(() => print.Definitions.GetUnsentDefinition("XX")).ErrorCode);

            string dir = TestData.NewFolder();
            File.Copy(Path.Combine(TestData.Templates, "PD.xml"), Path.Combine(dir, "PD.xml"));
            // A folder holding only PD.xml throws 2007. Adding a second file of the same PD type
            // throws 2006.
            Assert.Equal(2007, Assert.Throws<PrireTiaException>(() => new PrintDefinitions().LoadFromDirectory(dir)).ErrorCode);
            File.Copy(Path.Combine(TestData.Templates, "PD.xml"), Path.Combine(dir, "PD_copy.xml"));
            Assert.Equal(2006, Assert.Throws<PrireTiaException>(() => new PrintDefinitions().LoadFromDirectory(dir)).ErrorCode);

            // A {DIC} placeholder inside a template gives 2004, and XML that cannot be parsed
            // gives 2005.
            Assert.Equal(2004, Assert.Throws<PrireTiaException>(() => new PrintDefinition("x", "<PrintDefinition Type=\"PD\"><Header>{DIC}</Header><Footer/></PrintDefinition>")).ErrorCode);
            Assert.Equal(2005, Assert.Throws<PrireTiaException>(() => new PrintDefinition("x", "<PrintDefinition><Header>")).ErrorCode);
        }
    }
}
