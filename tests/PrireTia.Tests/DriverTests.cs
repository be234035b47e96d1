/*
 * Drives the ChduDriver facade end to end through StandIns, which each test creates in a using
 * block so it is disposed when the test ends. Most tests call Setup first to store the auth and
 * identity data, because Initialize is refused until that data is present. Receipts come from
 * example files or are built with Receipt. Results are checked through the send results, the text
 * gathered in s.Printed, and the messages read back with GetChduMessages. The assembly attribute
 * runs these tests one at a time, since they reach static members of PrireTia.ChduDriver.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PrireTia.CHDU;
using PrireTia.Common;
using PrireTia.WebClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrireTia.Tests
{
    /// <summary>
    /// The driver's jobs through the facade, against the CHDU device and eKasa service stand-ins.
    /// </summary>
    public class DriverTests
    {
        /// <summary>
        /// Header and Footer wrap the items into a PD receipt with a fixed Amount of 1.00. Tests
        /// that need another amount replace that attribute text.
        /// </summary>
        private const string Header = "<Receipt><ReceiptData ReceiptType=\"PD\" Amount=\"1.00\">";
        private const string Footer = "</ReceiptData></Receipt>";

        /// <summary>
        /// Turns each raw attribute string into a self-closing Item element. For example,
        /// Receipt("A=\"1\"") gives Header + "&lt;Items&gt;&lt;Item A=\"1\"/&gt;&lt;/Items&gt;" +
        /// Footer.
        /// </summary>
        private static string Receipt(params string[] items)
        {
            return Header + "<Items>" + string.Join("", items.Select(i => "<Item " + i + "/>")) + "</Items>" + Footer;
        }

        [Fact]
        public void InitializeReadsTheStoredDataOfTheDevice()
        {
            using (StandIns s = new StandIns())
            {
                // Before Setup stores any data, Initialize returns 4002. After Setup it succeeds
                // with no warning, and the DIC, device version and receipt counter can then be
                // read.
                Assert.Equal(4002, s.Initialize().ErrorCode);
                Assert.True(s.Setup().OK);

                PrireTiaInitResult init = s.Initialize();
                Assert.True(init.OK, init.Message);
                Assert.Equal(0, init.WarningCode);
                Assert.Equal("1234567890", s.Driver.GetIdentityData().getDic());
                CHDUState state = s.Driver.GetCHDUState();
                Assert.Equal("1.01", state.Version);
                Assert.Equal(1, state.NextReceiptNumber);
                Assert.Equal("2.0.0.0", s.Driver.GetPrireTiaVersion());
            }
        }

        [Fact]
        public void InitializeWarnsWhenTheCertificateExpiresWithin30Days()
        {
            using (StandIns s = new StandIns())
            {
                // The certificate is valid for 10 days, inside the 30-day window. Initialize still
                // succeeds but sets the ExpireCertificate warning, and receipts can still be sent.
                s.Setup(AuthFile("/O=Test/CN=VATSK-1234567890 POKLADNICA 88812345678900001", 10));
                PrireTiaInitResult init = s.Initialize();
                Assert.True(init.OK);
                Assert.Equal((int)PrireTiaWarningCode.ExpireCertificate, init.WarningCode);
                Assert.Equal(0, s.SendFile("receipt_PD.xml").ErrorCode);
            }
        }

        [Fact]
        public void AuthAndIdentityDataAreCheckedBeforeTheyAreStored()
        {
            using (StandIns s = new StandIns())
            {
                s.Initialize();
                s.WriteStartBlock();
                // Once only a start block has been written, GetCHDUState throws with 4017.
                // Identity data is refused with 108 until auth data exists, and a wrong password
                // gives 1000.
                Assert.Equal(4017, Assert.Throws<PrireTiaException>(() => s.Driver.GetCHDUState()).ErrorCode);
                Assert.Equal(108, s.Driver.SetIdentityDataFromFile(TestData.Example("identity.xml")).ErrorCode);
                Assert.Equal(1000, s.Driver.SetAuthDataFromFile(TestData.Example("auth.xml"), "wrong").ErrorCode);
                // Stores the auth data with the right password, so the identity checks below run
                // against its certificate.
                s.Driver.SetAuthDataFromFile(TestData.Example("auth.xml"), StandIns.Password);

                string identity = File.ReadAllText(TestData.Example("identity.xml"));
                // Each Replace changes one field: the DIC, the cash register code, the country
                // prefix of the VAT id, and an ICO one digit short. Each change gets its own code,
                // and Initialize still returns 4002, so none of them was accepted.
                Assert.Equal(101, s.Driver.SetIdentityData(identity.Replace("<Dic>1234567890", "<Dic>1234567891")).ErrorCode);
                Assert.Equal(102, s.Driver.SetIdentityData(identity.Replace("88812345678900001", "88812345678900002")).ErrorCode);
                Assert.Equal(105, s.Driver.SetIdentityData(identity.Replace("SK1234567890", "CZ1234567890")).ErrorCode);
                Assert.Equal(106, s.Driver.SetIdentityData(identity.Replace("<Ico>12345678", "<Ico>1234567")).ErrorCode);
                Assert.Equal(4002, s.Initialize().ErrorCode);

                Assert.True(s.Driver.SetIdentityData(identity).OK);
                Assert.True(s.Initialize().OK);

                // An empty element does not swallow the cash register code after it.
                Assert.True(s.Driver.SetIdentityData(identity.Replace("<OrganizationUnitName>Predajňa Centrum</OrganizationUnitName>", "<OrganizationUnitName/>")).OK);
                // Without the cash register marker in the subject, the certificate's friendly name is the code.
                PrireTiaKeyStore unmarked = PrireTiaKeyStore.LoadFromXmlFile(AuthFile("/O=Test/CN=VATSK-1234567890 KASA", 100), StandIns.Password);
                Assert.Equal(unmarked.Certificate.FriendlyName, unmarked.CashRegisterCode);
            }
        }

        [Fact]
        public void ReceiptsOfEachTypeAreRegisteredStoredAndPrinted()
        {
            using (StandIns s = new StandIns())
            {
                s.Setup();
                // The first online PD receipt gets an id starting with O-. The QR code is that id,
                // and the HTML carries receipt number 1 with the id as the QR image alt text.
                PrireTiaSendResult pd = s.SendFile("receipt_PD.xml");
                Assert.Equal(0, pd.ErrorCode);
                Assert.StartsWith("O-", pd.ReceiptId);
                Assert.Equal(pd.ReceiptId, pd.QRCode);
                Assert.Contains("Číslo dokladu: 1", pd.HTML);
                Assert.Contains("alt=\"" + pd.ReceiptId + "\"", pd.HTML);

                // Each other receipt type is sent to the printer. The asserts after the loop find
                // text from each of them in the accumulated s.Printed.
                foreach (string name in new[] { "receipt_UF.xml", "receipt_ND.xml", "receipt_VK.xml", "receipt_VY.xml", "receipt_PD_voucher.xml", "receipt_PD_paragon.xml" })
                {
                    PrireTiaSendResult result = s.SendFile(name, PrireTiaPrintOptions.ToPrinter);
                    Assert.True(result.ErrorCode == 0, name + ": " + result.ErrorMessage);
                    Assert.StartsWith("O-", result.ReceiptId);
                }
                Assert.Contains("FA2026-0042", s.Printed);
                Assert.Contains("NEPLATNÝ DOKLAD", s.Printed);
                Assert.Contains("VÝBER", s.Printed);
                Assert.Contains("Poukaz: P-2026-001", s.Printed);
                Assert.Contains("Paragón číslo: 17", s.Printed);

                // Counts seven successful registrations, numbered 1 to 7 in order, so the counter
                // reads 8 afterwards. The paragon receipt adds exactly one PrintParagon message.
                List<ChduMessage> stored = s.Driver.GetChduMessages(new ChduFilterMessages { MessageType = EMessageType.LoginDocumentSuccess });
                Assert.Equal(7, stored.Count);
                Assert.Equal(Enumerable.Range(1, 7), stored.Select(m => m.Stamp.ReceiptNumber));
                Assert.Single(s.Driver.GetChduMessages(new ChduFilterMessages { MessageType = EMessageType.PrintParagon }));
                Assert.Equal(8, s.Driver.GetCHDUState().NextReceiptNumber);
            }
        }

        [Fact]
        public void ReceiptChecksRefuseBadDocuments()
        {
            using (StandIns s = new StandIns())
            {
                s.Setup();
                // Goods at 6.00 with 20% VAT and 1.00 with 10% VAT are combined with VP items
                // (vouchers with a negative price) to reach each rejection code.
                string goods20 = "ItemType=\"K\" Name=\"Torta\" Price=\"6.00\" Quantity=\"1\" VatRate=\"20\"";
                string goods10 = "ItemType=\"K\" Name=\"Rožok\" Price=\"1.00\" Quantity=\"1\" VatRate=\"10\"";
                // The inputs and codes are: one voucher against goods at two VAT rates gives 3001;
                // two vouchers at different rates give 3002; a voucher without VoucherNumber gives
                // 3004; a UF receipt with no items gives 3003; goods with a negative price give
                // 1001.
                Assert.Equal(3001, s.Send(Receipt(goods20, goods10, "ItemType=\"VP\" Name=\"Poukaz\" Price=\"-5.00\" Quantity=\"1\" VatRate=\"20\" VoucherNumber=\"1\"")).ErrorCode);
                Assert.Equal(3002, s.Send(Receipt(goods20, "ItemType=\"VP\" Name=\"Poukaz\" Price=\"-5.00\" Quantity=\"1\" VatRate=\"10\" VoucherNumber=\"1\"",
                    "ItemType=\"VP\" Name=\"Poukaz\" Price=\"-1.00\" Quantity=\"1\" VatRate=\"20\" VoucherNumber=\"2\"")).ErrorCode);
                Assert.Equal(3004, s.Send(Receipt(goods20, "ItemType=\"VP\" Name=\"Poukaz\" Price=\"-5.00\" Quantity=\"1\" VatRate=\"20\"")).ErrorCode);
                Assert.Equal(3003, s.Send("<Receipt><ReceiptData ReceiptType=\"UF\" Amount=\"10.00\"/></Receipt>").ErrorCode);
                Assert.Equal(1001, s.Send(Receipt("ItemType=\"K\" Name=\"Torta\" Price=\"-6.00\" Quantity=\"1\" VatRate=\"20\"")).ErrorCode);

                // A DIC that differs from the certificate is refused with 1006 before anything is
                // stored. Neither a success nor a fail message appears in the CHDU.
                PrireTiaSendResult rejected = s.Send(Receipt(goods20).Replace("Amount=", "Dic=\"1234567891\" Amount="));
                Assert.Equal(1006, rejected.ErrorCode);
                Assert.Contains("DIČ sa nezhoduje s certifikátom", rejected.ErrorMessage);
                Assert.Empty(s.Driver.GetChduMessages(new ChduFilterMessages { MessageType = EMessageType.LoginDocumentSuccess }));
                Assert.Empty(s.Driver.GetChduMessages(new ChduFilterMessages { MessageType = EMessageType.LoginDocumentFail }));

                // A voucher worth more than the goods raises the amount by the overflow, written as the service reads numbers.
                Assert.Equal(0, s.Send(Receipt("ItemType=\"K\" Name=\"Torta\" Price=\"1200.00\" Quantity=\"1\" VatRate=\"20\"",
                    "ItemType=\"VP\" Name=\"Poukaz\" Price=\"-1500.00\" Quantity=\"1\" VatRate=\"20\" VoucherNumber=\"1\"").Replace("Amount=\"1.00\"", "Amount=\"1000.00\"")).ErrorCode);
                // Worked case: goods of 1200.00 and a voucher of -1500.00 leave an overflow of
                // 300.00. The stated Amount of 1000.00 is therefore stored in the request as
                // 1300.00.
                Assert.Contains("Amount=\"1300.00\"", s.Driver.GetChduMessages(new ChduFilterMessages { MessageType = EMessageType.LoginDocumentSuccess }).Single().Request);
            }
        }

        [Fact]
        public void OfflineReceiptIsStoredAndResentWhenTheServiceIsBack()
        {
            // With StandIns(false) the service is not running. Sends return 1002 with no receipt
            // id, the QR code still contains the cash register code between colons, and the HTML
            // carries the off-line heading.
            using (StandIns s = new StandIns(false))
            {
                s.Setup();
                PrireTiaSendResult first = s.SendFile("receipt_PD.xml");
                Assert.Equal(1002, first.ErrorCode);
                Assert.Null(first.ReceiptId);
                Assert.Contains(":88812345678900001:", first.QRCode);
                Assert.Contains("OFF-LINE DOKLAD", first.HTML);
                Assert.Equal(1002, s.SendFile("receipt_VK.xml").ErrorCode);
                // Both unsent documents are counted in FailCounts.
                Assert.Equal(2, s.Driver.GetCHDUState().FailCounts);
                // PrintCopy by receipt number, year and month reprints receipt 1 as an off-line
                // copy carrying the same QR code.
                s.Driver.PrintCopy(1, DateTime.Now.Year, DateTime.Now.Month);
                Assert.Contains("OFF-LINE DOKLAD - KÓPIA", s.Printed);
                Assert.Contains(first.QRCode, s.Printed);

                s.StartService();
                // Passing a block id makes SendUnsend resend only that stored fail message, the
                // newest one. The overload without an id resends what remains, here one document.
                // After that, FailCounts is 0, no fail message is left, and the counter stands at
                // 3.
                long newest = s.Driver.GetChduMessages(new ChduFilterMessages { MessageType = EMessageType.LoginDocumentFail }).Last().StartBlockID;
                PrireTiaSendResult one = s.Driver.SendUnsend(new PrireTiaSendUnsendRequest(), newest);
                Assert.Equal(0, one.ErrorCode);
                Assert.StartsWith("O-", one.ReceiptId);

                PrireTiaSendResult[] rest = s.Driver.SendUnsend(new PrireTiaSendUnsendRequest());
                Assert.Single(rest);
                Assert.Equal(0, rest[0].ErrorCode);
                Assert.StartsWith("O-", rest[0].ReceiptId);
                Assert.Equal(0, s.Driver.GetCHDUState().FailCounts);
                Assert.Null(PrireTia.ChduDriver.ReadLastFailMessage());
                Assert.Equal(3, s.Driver.GetCHDUState().NextReceiptNumber);
            }
        }

        [Fact]
        public void UnsentDocumentsArePrintedAsAList()
        {
            using (StandIns s = new StandIns(false))
            {
                // Two documents are sent off-line without printing, plus one location. PrintUnsent
                // lists them in one printout.
                s.Setup();
                s.SendFile("receipt_PD.xml", PrireTiaPrintOptions.No);
                s.SendFile("receipt_VY.xml", PrireTiaPrintOptions.No);
                s.Driver.SendLocation(new PrireTiaSendRequest { DataXml = "<Location><Other>Stánok pri vchode</Other></Location>" });
                s.Driver.PrintUnsent();
                string printed = s.Printed;
                Assert.Contains("NEODOSLANÉ DOKLADY", printed);
                // The patterns accept any date and time but fix the number, type and amount of
                // each line: 1 PD 3.66 and 2 VY 20.00. The location prints as an HP line with its
                // text, and no line shows the DateTime.MinValue date 01.01.0001.
                Assert.Matches(@"\s1 \d\d\.\d\d\.\d{4} [\d:]{8}\s+PD\s+3\.66", printed);
                Assert.Matches(@"\s2 \d\d\.\d\d\.\d{4} [\d:]{8}\s+VY\s+20\.00", printed);
                Assert.Contains("\n                          HP  Stánok pri vchode", printed);
                Assert.DoesNotContain("01.01.0001", printed);
                // Printing the list is logged once as a PrintUnsendMessage.
                Assert.Single(s.Driver.GetChduMessages(new ChduFilterMessages { MessageType = EMessageType.PrintUnsendMessage }));
            }
        }

        [Fact]
        public void LocationIsReportedAsAddressGpsOrText()
        {
            using (StandIns s = new StandIns())
            {
                s.Setup();
                // Covers an address from the example file, GPS coordinates, and free text with an
                // escaped ampersand. Each must register with code 0.
                string[] locations =
                {
                    File.ReadAllText(TestData.Example("location.xml")),
                    "<Location><Gps AxisX=\"17.1077\" AxisY=\"48.1486\"/></Location>",
                    "<Location><Other>Trh na námestí, stánok 4 &amp; 5</Other></Location>"
                };
                foreach (string location in locations)
                {
                    PrireTiaSendResult result = s.Driver.SendLocation(new PrireTiaSendRequest { DataXml = location, Print = PrireTiaPrintOptions.ToPrinter });
                    Assert.True(result.ErrorCode == 0, result.ErrorMessage);
                }
                List<ChduMessage> stored = s.Driver.GetChduMessages(new ChduFilterMessages { MessageType = EMessageType.LoginLocationSuccess });
                Assert.Equal(3, stored.Count);
                // The escaped &amp; is kept as is in the stored request. Locations print nothing
                // even when ToPrinter is requested.
                Assert.Contains("Trh na námestí, stánok 4 &amp; 5", stored[2].Request);
                Assert.Equal(string.Empty, s.Printed);
                // A Gps element with AxisX but no AxisY is refused with 1001.
                Assert.Equal(1001, s.Driver.SendLocation(new PrireTiaSendRequest { DataXml = "<Location><Gps AxisX=\"17.1\"/></Location>" }).ErrorCode);
            }
        }

        [Fact]
        public void CopiesAndPlainTextArePrinted()
        {
            using (StandIns s = new StandIns())
            {
                s.Setup();
                // Gives the 10% item an ItemPrintParams child with ItemType VP, which adds an
                // empty "Poukaz:" line under that item in the copy.
                string receipt = File.ReadAllText(TestData.Example("receipt_PD.xml")).Replace("VatRate=\"10\"/>", "VatRate=\"10\"><ItemPrintParams ItemType=\"VP\"/></Item>");
                string receiptId = s.Send(receipt, PrireTiaPrintOptions.No).ReceiptId;
                s.SendFile("receipt_VK.xml", PrireTiaPrintOptions.No);
                // The StartBlockID of the first successful registration identifies that receipt
                // for PrintCopy(long).
                long block = s.Driver.GetChduMessages(new ChduFilterMessages { MessageType = EMessageType.LoginDocumentSuccess })[0].StartBlockID;

                s.Driver.PrintCopy(block);
                Assert.Contains("POKLADNIČNÝ DOKLAD - KÓPIA", s.Printed);
                Assert.Contains(receiptId, s.Printed);
                Assert.Contains("Rožok                      6      0.66 10%\n  Poukaz: \n", s.Printed);

                // Selects receipt number 2 of the current month, the VK receipt. Each copy logs
                // one CopyDocument message, which gives the count of 2.
                s.Driver.PrintCopy(2, DateTime.Now.Year, DateTime.Now.Month);
                Assert.Contains("VKLAD - KÓPIA", s.Printed);
                Assert.Equal(2, s.Driver.GetChduMessages(new ChduFilterMessages { MessageType = EMessageType.CopyDocument }).Count);

                s.Driver.PrintPlainText("Ďakujeme za nákup");
                Assert.EndsWith("Ďakujeme za nákup", s.Printed);
                // PrintCopy also accepts a PrintText block and prints the same text again. Block
                // id 0 throws an exception of exactly type Exception.
                long text = s.Driver.GetChduMessages(new ChduFilterMessages { MessageType = EMessageType.PrintText })[0].StartBlockID;
                s.Driver.PrintCopy(text);
                Assert.EndsWith("Ďakujeme za nákupĎakujeme za nákup", s.Printed);
                Assert.Throws<Exception>(() => s.Driver.PrintCopy(0));
            }
        }

        [Fact]
        public void ChduIsReadAndExported()
        {
            using (StandIns s = new StandIns())
            {
                s.Setup();
                s.SendFile("receipt_PD.xml", PrireTiaPrintOptions.No);

                // With a null filter, every message comes back in write order: start block, auth
                // data, identity data, then the receipt. An EndDate of yesterday matches none of
                // them.
                List<ChduMessage> all = s.Driver.GetChduMessages(null);
                Assert.Equal(new[] { EMessageType.StartCHDU, EMessageType.AuthData, EMessageType.IdentityData, EMessageType.LoginDocumentSuccess },
                    all.Select(m => m.StartBlockIndex.MessageType).ToArray());
                Assert.Empty(s.Driver.GetChduMessages(new ChduFilterMessages { EndDate = DateTime.Now.AddDays(-1) }));

                string messages = Path.Combine(s.Folder, "messages.txt");
                // The export filtered to successful registrations carries the document id and the
                // Request and Print sections, but no AuthData.
                s.Driver.ExportChduMessages(messages, new ChduFilterMessages { MessageType = EMessageType.LoginDocumentSuccess });
                string exported = File.ReadAllText(messages);
                Assert.Contains("***(10)***DOC_ID=1***", exported);
                Assert.Contains("Request:", exported);
                Assert.Contains("Print:", exported);
                Assert.DoesNotContain("AuthData", exported);

                // Each EChduSaveOptionsMode writes its own file. After the leading 0 field, the
                // files show the same first block bytes 0, 0, 2, 3 in hex, decimal, binary and as
                // text.
                foreach (EChduSaveOptionsMode mode in Enum.GetValues(typeof(EChduSaveOptionsMode)))
                    s.Driver.ExportChduBlocks(Path.Combine(s.Folder, "blocks-" + mode), mode, ";", false);
                long blocks = PrireTia.ChduDriver.GetUsedBlockCount();
                // SepareText holds one "P.č.:" marker per used block, so splitting on it gives the
                // used block count plus one.
                Assert.Equal(blocks, File.ReadAllText(Path.Combine(s.Folder, "blocks-SepareText")).Split(new[] { "P.č.:" }, StringSplitOptions.None).Length - 1);
                Assert.StartsWith("0;00;00;02;03;", File.ReadAllText(Path.Combine(s.Folder, "blocks-Hex")));
                Assert.StartsWith("0;0;0;2;3;", File.ReadAllText(Path.Combine(s.Folder, "blocks-Decimal")));
                Assert.StartsWith("0;00000000;00000000;00000010;00000011;", File.ReadAllText(Path.Combine(s.Folder, "blocks-Binary")));
                Assert.StartsWith("0;00;00;02;03;<CHDU>", File.ReadAllText(Path.Combine(s.Folder, "blocks-Text")));
                Assert.Contains("Typ správy:(1)-StartCHDU", File.ReadAllText(Path.Combine(s.Folder, "blocks-SepareText")));
                Assert.Contains("<CHDU>", File.ReadAllText(Path.Combine(s.Folder, "blocks-Bytes")));

                // A message written without a stamp gets one.
                PrireTia.ChduDriver.WriteMessage(EMessageType.LoginLocationSuccess, "<Location/>", string.Empty, string.Empty, null, false);
                Assert.Equal(EMessageType.LoginLocationSuccess, s.Driver.GetChduMessages(null).Last().StartBlockIndex.MessageType);
            }
        }

        [Fact]
        public void PortIsResetAndTheDeviceAnswersAgain()
        {
            using (StandIns s = new StandIns())
            {
                s.Setup();
                s.StopDevice();
                // The device is stopped and restarted on the same serial, then ResetPort is
                // called. After that the driver reads state and sends receipts again.
                s.StartDevice(StandIns.Serial);
                s.Driver.ResetPort();
                Assert.Equal("1.01", s.Driver.GetCHDUState().Version);
                Assert.Equal(0, s.SendFile("receipt_PD.xml").ErrorCode);
            }
        }

        [Fact]
        public void LockedOrExchangedChduRefusesDocuments()
        {
            using (StandIns s = new StandIns())
            {
                s.Setup();
                Assert.Equal(0, s.SendFile("receipt_PD.xml").ErrorCode);
                // After a LockChdu service message, both sending and Initialize return 4013.
                PrireTia.ChduDriver.WriteServiceMessage(EServiceMessage.LockChdu, "zablokované");
                Assert.Equal(4013, s.SendFile("receipt_PD.xml").ErrorCode);
                Assert.Equal(4013, s.Initialize().ErrorCode);

                s.StopDevice();
                // Deleting memory.bin and starting the device with serial 87654321 leaves no
                // stored data, so Initialize returns 4002. After a new start block, the same auth
                // file is refused with 4012.
                File.Delete(Path.Combine(s.Folder, "memory.bin"));
                s.StartDevice("87654321");
                Assert.Equal(4002, s.Initialize().ErrorCode);
                s.WriteStartBlock();
                Assert.Equal(4012, s.Driver.SetAuthDataFromFile(TestData.Example("auth.xml"), StandIns.Password).ErrorCode);
            }
        }

        /// <summary>
        /// An AuthData file with a new self-signed openssl certificate of the given subject.
        /// </summary>
        private static string AuthFile(string subject, int days)
        {
            string folder = TestData.NewFolder();
            // openssl writes an unencrypted key and a self-signed certificate valid for the given
            // number of days. It then packs both into a PKCS12 file under StandIns.Password using
            // SHA1 and 3DES. That file is base64-encoded into the Data element of the AuthData
            // XML.
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days " + days + " -subj \"" + subject + "\"", folder);
            Run("openssl", "pkcs12 -export -in cert.pem -inkey key.pem -out auth.p12 -passout pass:" + StandIns.Password + " -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1", folder);
            string auth = Path.Combine(folder, "auth.xml");
            File.WriteAllText(auth, "<AuthData xmlns=\"http://financnasprava.sk/ekasa/udaje/schema/v2\"><KeyStoreType>PKCS12</KeyStoreType><Data>"
                + Convert.ToBase64String(File.ReadAllBytes(Path.Combine(folder, "auth.p12"))) + "</Data></AuthData>");
            return auth;
        }

        private static void Run(string fileName, string arguments, string folder)
        {
            // Standard error is read to the end before WaitForExit, so a full pipe cannot stall
            // the child. The error text and the exit code are not checked.
            using (Process process = Process.Start(new ProcessStartInfo(fileName, arguments) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardError = true }))
            {
                process.StandardError.ReadToEnd();
                process.WaitForExit();
            }
        }
    }
}
