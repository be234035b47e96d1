/*
 * Runs a cash-register fiscal workflow. Initialize starts a CHDU storage device from Settings,
 * reads identity and authentication data from it, validates them, loads print templates and
 * creates the web client, all held in static fields shared by every instance. Receipts and
 * location messages go through sendAndLogData, which checks voucher and VAT totals, numbers the
 * document from the CHDU status, and sends it through the web client. It then writes the request,
 * response and a message stamp back to the CHDU as a success or fail block, optionally printing.
 * Failed documents form a chain of stamps linked by BeforeFailBlock, which PrintUnsent walks and
 * SendUnsend replays with retry set. An instance must initialize successfully before sending,
 * because sendAndLogData refuses to send while that instance's initResult is not OK.
 */
namespace PrireTia
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Diagnostics;
    using System.Drawing.Printing;
    using global::PrireTia.CHDU;
    using global::PrireTia.WebClient;
    using System.Linq;
    using System.Management;
    using global::PrireTia.Common;
    using System.Drawing.Imaging;
    using global::PrireTia.Print;
    using System.IO.Ports;

    public class PrireTia
    {
        /// <summary>
        /// Loaded from the template path during Initialize; receipt printing, plain-text encoding
        /// and unsent reports all read its Definitions, so they need a prior successful Initialize.
        /// </summary>
        internal static PrireTiaPrint PrintGenerator;
        internal static global::PrireTia.WebClient.IdentityData identityData;
        internal static global::PrireTia.WebClient.IdentityData IdentityData
        {
            get => identityData;
            // The setter compares the incoming DIČ with two fixed values and switches all later
            // sends to Test mode. Nothing in this class sets SEND_MODE back to Prod, so the switch
            // lasts while the static field lives.
            set
            {
                if (value.getDic() == "1122334455" || value.getDic() == "1234567890")
                {
                    SEND_MODE = PrireTiaWebClientSendMode.Test;
                }
                identityData = value;
            }
        }
        internal static PrireTiaKeyStore KeyStore;
        internal static PrireTiaWebClient WebClient;
        /// <summary>
        /// Passed to every WebClient.SendMessage call; it starts at Prod, and only the IdentityData
        /// setter changes it.
        /// </summary>
        internal static PrireTiaWebClientSendMode SEND_MODE = PrireTiaWebClientSendMode.Prod;
        public static ChduDriver ChduDriver;
        internal static Settings Settings;

        /// <summary>
        /// Shared by parsing and formatting of amounts: a dot as decimal separator and no group
        /// separator. For example, 1234.5 formatted with "N2" gives "1234.50" with no thousands
        /// separator, and input prices must use a dot.
        /// </summary>
        public NumberFormatInfo formatProvider = new NumberFormatInfo();

        internal static bool Vynimka48 = false;

        /// <summary>
        /// Per-instance result. Until Initialize runs it reports NotInitialized, which makes
        /// sendAndLogData return that error without sending anything.
        /// </summary>
        private PrireTiaInitResult initResult = new PrireTiaInitResult
        {
            OK = false,
            ErrorCode = (int)PrireTiaErrorCode.Init.NotInitialized,
            Message = "Not initialized"
        };

        internal const string SWID = "SOFTWARE_ID_PLACEHOLDER";

        #region Constructor
        /// <summary>
        /// Fixes the number format at construction so every later double.Parse and ToString("N2")
        /// in this instance uses it.
        /// </summary>
        public PrireTia()
        {
            formatProvider.NumberDecimalSeparator = ".";
            formatProvider.NumberGroupSeparator = string.Empty;
        }
        #endregion
        #region Public functions
        /// <summary>
        /// Reports the file version of the executing assembly, not the assembly version attribute.
        /// </summary>
        public string GetPrireTiaVersion()
        {
            return GetAssemblyVersion();
        }
        /// <summary>
        /// Checks only the hardware, at the current local time, unlike sendAndLogData which checks
        /// everything.
        /// </summary>
        public CHDUState GetCHDUState()
        {
            return ChduDriver.GetStatus(CHDUCheckOptions.Hardware, DateTime.Now);
        }
        /// <summary>
        /// Parses the identity block stored on the CHDU. Initialize uses this, so whatever
        /// SetIdentityData last wrote to the device is what gets loaded.
        /// </summary>
        public global::PrireTia.WebClient.IdentityData GetIdentityData()
        {
            return new global::PrireTia.WebClient.IdentityData(ChduDriver.ReadMessage(EMessageType.IdentityData));
        }

        /// <summary>
        /// Builds the key store from the authentication block stored on the CHDU, opened with the
        /// given password.
        /// </summary>
        protected PrireTiaKeyStore GetKeyStore(string password)
        {
            return PrireTiaKeyStore.LoadFromXml(ChduDriver.ReadMessage(EMessageType.AuthData), password);
        }
        /// <summary>
        /// Builds the logo attached to IdentityData during Initialize. The picture returned here
        /// carries null Data with PNG format, and the empty catch keeps logo handling from ever
        /// failing initialization.
        /// </summary>
        protected PrireTiaPicture GetLogo()
        {
            PrireTiaPicture logo = new PrireTiaPicture();
            try
            {
                logo.Data = null;
                logo.Format = ImageFormat.Png;
            }
            catch (Exception) { } //neni logo, nic sa nestane
            return logo;
        }
        /// <summary>
        /// Checks identity data against the key store and then against format rules in a fixed
        /// order, returning the first failure. DIČ and cash register code must match between the
        /// two, and the certificate must not have expired. Field formats are checked after that.
        /// Any exception, such as a null field hit by Length, becomes CriticalError instead of
        /// propagating.
        /// </summary>
        private PrireTiaInitResult ValidateStoredData(global::PrireTia.WebClient.IdentityData identityData, global::PrireTia.WebClient.PrireTiaKeyStore keyStoreData)
        {
            try
            {
                if (identityData.getDic() != keyStoreData.DIC)
                {
                    return new PrireTiaInitResult
                        {
                            OK = false,
                            Message = "Nezhoduje sa DIČ v AU a IU",
                            ErrorCode = (int)PrireTiaErrorCode.Init.DicMismatch
                        };
                }
                if (identityData.getCashRegisterCode() != keyStoreData.CashRegisterCode)
                {
                    return new PrireTiaInitResult
                    {
                        OK = false,
                        Message = "Nezhoduje sa DKP v AU a IU",
                        ErrorCode = (int)PrireTiaErrorCode.Init.DkpMismatch
                    };
                }
                // Compared with the local time now, so a certificate that expires later today
                // still passes.
                if (keyStoreData.ExpirationDate < DateTime.Now)
                {
                    return new PrireTiaInitResult
                    {
                        OK = false,
                        Message = "Certifikát AU expiroval.",
                        ErrorCode = (int)PrireTiaErrorCode.Init.CertExpired
                    };
                }
                // The exact length of 10 together with a run of ten digits means the whole DIČ
                // must be digits. For example, "123456789X" fails the pattern and "12345678901"
                // fails the length.
                if (identityData.getDic().Length != 10 || !System.Text.RegularExpressions.Regex.IsMatch(identityData.getDic(), "[0-9]{10}"))
                {
                    return new PrireTiaInitResult
                    {
                        OK = false,
                        Message = "Chybný formát DIČ.",
                        ErrorCode = (int)PrireTiaErrorCode.Init.DicWrongFormat
                    };
                }
                // IČ DPH and IČO are optional: null skips their check, while an empty string is
                // checked and fails on length.
                if (identityData.getIcDph() != null)
                {
                    if (identityData.getIcDph().Length > 12 || identityData.getIcDph().Length < 10 || !System.Text.RegularExpressions.Regex.IsMatch(identityData.getIcDph(), "SK[0-9]{8,10}"))
                    {
                        return new PrireTiaInitResult
                        {
                            OK = false,
                            Message = "Chybný formát IČ DPH.",
                            ErrorCode = (int)PrireTiaErrorCode.Init.IcDphWrongFormat
                        };
                    }
                }
                if (identityData.getIco() != null)
                {
                    if (identityData.getIco().Length != 8 || !System.Text.RegularExpressions.Regex.IsMatch(identityData.getIco(), "[0-9]{8}"))
                    {
                        return new PrireTiaInitResult
                        {
                            OK = false,
                            Message = "Chybný formát IČO.",
                            ErrorCode = (int)PrireTiaErrorCode.Init.IcoWrongFormat
                        };
                    }
                }
                // The cash register code must be 16 or 17 characters containing a run of at least
                // 16 digits. It is checked unconditionally, so a null code ends in the
                // CriticalError catch.
                if (identityData.getCashRegisterCode().Length > 17 || identityData.getCashRegisterCode().Length < 16 || !System.Text.RegularExpressions.Regex.IsMatch(identityData.getCashRegisterCode(), "[0-9]{16,17}"))
                {
                    return new PrireTiaInitResult
                    {
                        OK = false,
                        Message = "Chybný formát KP.",
                        ErrorCode = (int)PrireTiaErrorCode.Init.DkpWrongFormat
                    };
                }
                return new PrireTiaInitResult
                {
                    OK = true
                };
            }
            catch (Exception ex)
            {
                return new PrireTiaInitResult
                {
                    OK = false,
                    ErrorCode = (int)PrireTiaErrorCode.Init.CriticalError,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// The public entry always starts the CHDU device. SetIdentityData and SetAuthData call the
        /// private overload with false to reuse the running driver.
        /// </summary>
        public PrireTiaInitResult Initialize(Settings settings)
        {
            return Initialize(settings, true);
        }
        private PrireTiaInitResult Initialize(Settings settings, bool startCHDU)
        {
            // Starts from a fresh result so an earlier failure does not carry into this run;
            // ValidateStoredData replaces the object further down.
            this.initResult = new PrireTiaInitResult();
            Settings = settings;
            try
            {
                if (startCHDU)
                {
                    // The driver must be created and started before the reads below, which all go
                    // through ChduDriver.
                    ChduDriver = new ChduDriver(settings.ChduConfigFile);
                    ChduDriver.StartDevice();
                }
                // Assigned through the property, so a test DIČ switches SEND_MODE at this point.
                IdentityData = GetIdentityData();
                KeyStore = GetKeyStore(settings.KeyStorePassword);
                Vynimka48 = settings.Vynimka48;
                initResult = ValidateStoredData(IdentityData, KeyStore);
                // TimeSpan.Days truncates, so 29 days and 23 hours warns as 29, and an expired
                // certificate gives a negative count that also warns. The warning is added before
                // the OK test, so a failed result can still carry it.
                if ((KeyStore.ExpirationDate - DateTime.Now).Days < 30)
                {
                    initResult.AddWarning(PrireTiaWarningCode.ExpireCertificate, $"Certifikát expiruje za {(KeyStore.ExpirationDate - DateTime.Now).Days} dní");
                }
                if (!initResult.OK)
                {
                    return initResult;
                }
                // Reached only with valid data. Failures in template loading or web client
                // creation are reported through the catches below.
                IdentityData.Logo = GetLogo();
                PrintGenerator = new PrireTiaPrint();
                PrintGenerator.LoadDefintions(settings.PrintTemplatesPath);
                WebClient = new PrireTiaWebClient(KeyStore);
                initResult.OK = true;
            }
            catch (PrireTiaException ex)
            {
                // A PrireTiaException keeps its own error code, while any other exception maps to
                // CriticalError.
                initResult.ErrorCode = ex.ErrorCode;
                initResult.Message = ex.Message;
                initResult.OK = false;
                return initResult;
            }
            catch (Exception ex)
            {
                initResult.ErrorCode = (int)PrireTiaErrorCode.Init.CriticalError;
                initResult.Message = ex.Message;
                initResult.OK = false;
                return initResult;
            }
            initResult.OK = true;
            return initResult;
        }
        /// <summary>
        /// Location reports never print, because Print is forced to No before sending. The timeout
        /// falls back to 0 when Settings is null, which is the case when Initialize never ran.
        /// </summary>
        public PrireTiaSendResult SendLocation(PrireTiaSendRequest receiptData)
        {
            receiptData.Print = PrireTiaPrintOptions.No;
            return sendAndLogData(receiptData, null, false, Settings?.FsServiceTimeout ?? 0);
        }
        /// <summary>
        /// Sent as a new document (no stored data, retry false), so it receives the next receipt
        /// number from the CHDU status.
        /// </summary>
        public PrireTiaSendResult SendReceipt(PrireTiaSendRequest receiptData)
        {
            return sendAndLogData(receiptData, null, false, Settings?.FsServiceTimeout ?? 0);
        }

        /// <summary>
        /// Encodes the text with the encoding from the print template settings and writes it as
        /// PrintText; the result is always null.
        /// </summary>
        public PrireTiaSendResult PrintPlainText(string textToPrinter)
        {
            ChduDriver.WriteBytes(EMessageType.PrintText, PrintGenerator.Definitions.Settings.Encoding.GetBytes(textToPrinter), true);
            return null;
        }

        /// <summary>
        /// Always renders HTML; with printer false the result carries that HTML and the device is
        /// not touched. With printer true the HTML becomes printer bytes, written under a message
        /// type picked from the document. Copies always use CopyDocument. For example, receiptType
        /// "PD" with paragon "true" in any case uses PrintParagon, while other "PD" documents use
        /// PrintTreasuryDocument. Receipt types not listed keep PrintText.
        /// </summary>
        private PrireTiaPrintResult printReceipt(DataMessage receiptData, MessageStamp messageStamp, bool kopia, bool printer)
        {
            PrireTiaPrintResult prireTiaPrintResult = new PrireTiaPrintResult();
            prireTiaPrintResult.HTML = PrintGenerator.GenerateHTML(receiptData, PrintGenerator.Definitions.Settings, IdentityData, kopia, true);
            if (!printer)
            {
                return prireTiaPrintResult;
            }
            byte[] bytes = Html2Printer.GeneratePrintOutput(prireTiaPrintResult.HTML, PrintGenerator.Definitions.Settings);
            EMessageType type = EMessageType.PrintText;
            if (kopia)
            {
                type = EMessageType.CopyDocument;
            }
            else
            {
                switch (receiptData.receiptType)
                {
                    case "PD":
                        if (receiptData.paragon.Equals("true", StringComparison.CurrentCultureIgnoreCase))
                        {
                            type = EMessageType.PrintParagon;
                        }
                        else
                        {
                            type = EMessageType.PrintTreasuryDocument;
                        }
                        break;
                    case "UF":
                        type = EMessageType.PrintPaymentOfInvoices;
                        break;
                    case "ND":
                        type = EMessageType.PrintTreasuryDocument;
                        break;
                    case "VY":
                        type = EMessageType.PrintWithdrawalCash;
                        break;
                    case "VK":
                        type = EMessageType.PrintDeposit;
                        break;
                }
            }
            // After writing to the device the method returns null, and sendAndLogData checks for
            // null before reading HTML.
            ChduDriver.WriteBytes(type, bytes, true);
            return null;
        }

        /// <summary>
        /// Starts at the newest failed message and follows each stamp's BeforeFailBlock back until
        /// it is -1. For example, failures in blocks 40, 55 and 71 are read as 71, 55, 40 and then
        /// reversed so they print oldest first. A read or parse error stops the walk but keeps the
        /// messages already collected, and nothing prints when no failure exists.
        /// </summary>
        public void PrintUnsent()
        {
            List<global::PrireTia.WebClient.DataMessage> list = new List<global::PrireTia.WebClient.DataMessage>();
            ChduMessage chduMessage = ChduDriver.ReadLastFailMessage();
            while (chduMessage != null)
            {
                try
                {
                    global::PrireTia.WebClient.DataMessage item = new global::PrireTia.WebClient.DataMessage(chduMessage.Request, chduMessage.Response, chduMessage.PrintMessage, chduMessage.Stamp);
                    list.Add(item);
                    if (chduMessage.Stamp.BeforeFailBlock != -1)
                    {
                        chduMessage = ChduDriver.ReadMessage(chduMessage.Stamp.BeforeFailBlock);
                    }
                    else
                    {
                        chduMessage = null;
                    }
                }
                catch (Exception)
                {
                    chduMessage = null;
                }
            }
            if (list.Count > 0)
            {
                list.Reverse();
                PrintUnsent(list.ToArray());
            }
        }
        /// <summary>
        /// Builds one HTML document: a header section from UNSENT_HDR rendered with an empty
        /// DataMessage, then one section per message using the unsent definition for its receipt
        /// type, in array order. The whole document is converted to printer bytes and written as
        /// PrintUnsendMessage, and the same HTML is returned.
        /// </summary>
        public string PrintUnsent(global::PrireTia.WebClient.DataMessage[] dataMessages)
        {
            PrintDefinition definition = PrintGenerator.Definitions["UNSENT_HDR"];
            StringBuilder stringBuilder = new StringBuilder();
            PrintGenerator.GenerateHTMLHeader(stringBuilder, definition, PrintGenerator.Definitions.Settings);
            stringBuilder.AppendLine(PrintGenerator.GenerateHTML(definition, PrintGenerator.Definitions.Settings, new global::PrireTia.WebClient.DataMessage(true), IdentityData, false, false));
            foreach (global::PrireTia.WebClient.DataMessage dataMessage in dataMessages)
            {
                stringBuilder.AppendLine(PrintGenerator.GenerateHTML(PrintGenerator.Definitions.GetUnsentDefinition(dataMessage.receiptType), PrintGenerator.Definitions.Settings, dataMessage, IdentityData, false, false));
            }
            PrintGenerator.GenerateHTMLFooter(stringBuilder);
            byte[] data = Html2Printer.GeneratePrintOutput(stringBuilder.ToString(), PrintGenerator.Definitions.Settings);
            ChduDriver.WriteBytes(EMessageType.PrintUnsendMessage, data, true);
            return stringBuilder.ToString();
        }


        #endregion

        #region Private functions
        private string GetAssemblyVersion()
        {
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        /// <summary>
        /// Pairs the stamp and print parameters written with a CHDU block. sendAndLogData creates
        /// one for a new document and receives one read back from the CHDU on a retry.
        /// </summary>
        public class ChduStoredData
        {
            public MessageStamp MessageStamp { get; set; }
            public PrintParamsStore PrintParams { get; set; }
        }

        /// <summary>
        /// Validates, numbers, sends and records one document. With retry set it resends a stored
        /// failure, keeping its receipt number and updating its stamp in the fail chain. Otherwise
        /// it takes the next receipt number and, when sending fails on the network, starts or
        /// extends the fail chain. Only PrireTiaException is caught here, so other exceptions, such
        /// as a bad number in the XML, reach the caller.
        /// </summary>
        private PrireTiaSendResult sendAndLogData(PrireTiaSendRequest receiptData, ChduStoredData storedData, bool retry, int timeout)
        {
            // Refused while this instance is not initialized; the error and warning codes are
            // combined with a bitwise OR.
            if (!initResult.OK)
            {
                return new PrireTiaSendResult
                {
                    ErrorCode = initResult.ErrorCode | initResult.WarningCode,
                    ErrorMessage = initResult.Message
                };
            }
            PrireTiaSendResult retVal = new PrireTiaSendResult();
            try
            {
                DataMessage dataMessage = new DataMessage(receiptData.DataXml);
                // Price totals per VAT rate, split between voucher items (type "VP") and all other
                // items. For example, goods of 12.00 and 3.00 at rate 20 plus a voucher of -20.00
                // at rate 20 give invoices {20: 15.00} and vouchers {20: -20.00}.
                Dictionary<double, double> vouchersVatRate = new Dictionary<double, double>();
                Dictionary<double, double> invoicesVatRate = new Dictionary<double, double>();
                foreach (ReceiptItem item in dataMessage.getItems())
                {
                    if (item.getItemType().Equals("VP"))
                    {
                        if (string.IsNullOrEmpty(item.getVoucherNumber()))
                        {
                            return new PrireTiaSendResult
                            {
                                ErrorCode = (int)PrireTiaErrorCode.SendReceipt.EmptyVoucherNumber,
                                ErrorMessage = "Číslo poukazu musí byť zadané !"
                            };
                        }
                        double vatRate = double.Parse(item.getVatRate(), formatProvider);
                        double price = double.Parse(item.getPrice(), formatProvider);
                        if (vouchersVatRate.ContainsKey(vatRate))
                        {
                            vouchersVatRate[vatRate] += price;
                        }
                        else
                        {
                            vouchersVatRate.Add(vatRate, price);
                        }
                    }
                    else
                    {
                        double vatRate = double.Parse(item.getVatRate(), formatProvider);
                        double price = double.Parse(item.getPrice(), formatProvider);
                        if (invoicesVatRate.ContainsKey(vatRate))
                        {
                            invoicesVatRate[vatRate] += price;
                        }
                        else
                        {
                            invoicesVatRate.Add(vatRate, price);
                        }
                    }
                }
                if (vouchersVatRate.Count > 0)
                {
                    // Every item, goods and vouchers alike, must have a rate that some voucher
                    // carries. With only a 20% voucher, any goods item at 10 fails here.
                    if (!dataMessage.getItems().All((ReceiptItem x) => vouchersVatRate.ContainsKey(double.Parse(x.getVatRate(), formatProvider))))
                    {
                        return new PrireTiaSendResult
                        {
                            ErrorCode = (int)PrireTiaErrorCode.SendReceipt.VoucherVatRateMismatch,
                            ErrorMessage = "Sadzba DPH výmenného poukazu sa nezhoduje so sadzbou DPH položiek dokladu !"
                        };
                    }
                    // The reverse check: each voucher rate must also appear among the goods rates.
                    List<double> vatRates = new List<double>(invoicesVatRate.Keys);
                    foreach (KeyValuePair<double, double> voucher in vouchersVatRate)
                    {
                        if (!vatRates.Exists(x => x.Equals(voucher.Key)))
                        {
                            return new PrireTiaSendResult
                            {
                                ErrorCode = (int)PrireTiaErrorCode.SendReceipt.VoucherUnused,
                                ErrorMessage = "Poukaz so sadzbou DPH nie je možné využiť pre žiadny tovar !"
                            };
                        }
                    }
                    // Collects how far vouchers overshoot goods across the rates; it stays 0 when
                    // the goods at every rate cover that rate's voucher.
                    double remainVoucherAmount = 0;
                    // The voucher branches index vouchersVatRate[20], [10] and [0] directly; the
                    // earlier checks guarantee every voucher rate has goods at that rate, but not
                    // the reverse, so goods at 20 with no 20% voucher throw KeyNotFoundException
                    // here, which the PrireTiaException catch does not handle.
                    if (invoicesVatRate.ContainsKey(20) && vouchersVatRate[20] + invoicesVatRate[20] < 0)
                    {
                        // When vouchers exceed goods at 20%, the basic tax base and VAT become
                        // 0.00 and the overshoot is taken out of the amount. With goods {20:
                        // 15.00} and voucher {20: -20.00} the sum is -5.00, so an amount of -5.00
                        // becomes 0.00 and -5.00 is added to remainVoucherAmount.
                        dataMessage.setTaxBaseBasic("0.00");
                        dataMessage.setBasicVatAmount("0.00");
                        dataMessage.setAmount((double.Parse(dataMessage.getAmount(), formatProvider) - (vouchersVatRate[20] + invoicesVatRate[20])).ToString("N2", formatProvider));
                        remainVoucherAmount += vouchersVatRate[20] + invoicesVatRate[20];
                    }
                    if (invoicesVatRate.ContainsKey(10) && vouchersVatRate[10] + invoicesVatRate[10] < 0)
                    {
                        // The same adjustment for the reduced 10% rate, zeroing the reduced tax
                        // base and VAT.
                        dataMessage.setTaxBaseReduced("0.00");
                        dataMessage.setReducedVatAmount("0.00");
                        dataMessage.setAmount((double.Parse(dataMessage.getAmount(), formatProvider) - (vouchersVatRate[10] + invoicesVatRate[10])).ToString("N2", formatProvider));
                        remainVoucherAmount += vouchersVatRate[10] + invoicesVatRate[10];
                    }
                    if (invoicesVatRate.ContainsKey(0) && vouchersVatRate[0] + invoicesVatRate[0] < 0)
                    {
                        // At rate 0 there is no VAT, so only the tax-free amount is zeroed.
                        dataMessage.setTaxFreeAmount("0.00");
                        dataMessage.setAmount((double.Parse(dataMessage.getAmount(), formatProvider) - (vouchersVatRate[0] + invoicesVatRate[0])).ToString("N2", formatProvider));
                        remainVoucherAmount += vouchersVatRate[0] + invoicesVatRate[0];
                    }
                    // The collected overshoot is negative, so flipping the sign gives the unused
                    // voucher value. For example, -5.00 becomes 5.00 and is stored as VoucherLeft
                    // "5.00"; nothing is set when the vouchers are fully used.
                    remainVoucherAmount *= -1;
                    if (remainVoucherAmount > 0)
                    {
                        dataMessage.setVoucherLeft(remainVoucherAmount.ToString("N2", formatProvider));
                    }
                }
                if (dataMessage.getReceiptType() == "UF" && string.IsNullOrEmpty(dataMessage.getInvoiceNumber()))
                {
                    return new PrireTiaSendResult
                    {
                        ErrorCode = (int)PrireTiaErrorCode.SendReceipt.EmptyInvoiceNumber,
                        ErrorMessage = "Číslo faktúry musí byť zadané !"
                    };
                }
                // Identity data is stamped into the message before Validate, which checks the
                // message against that same identity.
                dataMessage.SetIdentityData(IdentityData);
                dataMessage.Validate(IdentityData);
                // Status is checked at the current time for retries, paragon documents and
                // location messages, and otherwise at the document's issue date.
                DateTime referenceTime = (retry || !string.IsNullOrEmpty(dataMessage.paragon) || dataMessage.SpravaHlaseniaPolohy) ? DateTime.Now : dataMessage.issueDateDT;
                CHDUState status = ChduDriver.GetStatus(CHDUCheckOptions.All, referenceTime);
                retVal.WarningCode = status.WarningCode;
                retVal.WarningMessage = status.WarningMessage;
                // A retry keeps its stored receipt number and only counts the attempt. A new
                // document takes the next number from the status, while a location message takes
                // no number and is never printed.
                if (retry)
                {
                    dataMessage.sendingCount++;
                    if (string.IsNullOrEmpty(dataMessage.createDate))
                    {
                        dataMessage.setCreateDateDT(DateTime.Now);
                    }
                }
                else
                {
                    if (!dataMessage.SpravaHlaseniaPolohy)
                    {
                        dataMessage.receiptNumber = status.NextReceiptNumber.ToString();
                    } else
                    {
                        receiptData.Print = PrireTiaPrintOptions.No;
                    }
                    dataMessage.setCreateDateDT(DateTime.Now);
                }
                PrireTiaWebClientResponse response = WebClient.SendMessage(dataMessage, SEND_MODE, timeout);
                // Any error other than Network returns here without writing to the CHDU. A network
                // error falls through and is stored as a fail block for a later SendUnsend. An FS
                // error code that is empty or "-1" uses the plain response message instead.
                if (response.ErrorType != 0 && response.ErrorType != (int)PrireTiaErrorCode.WebClient.Network)
                {
                    if (response.ResponseMessage != null && !string.IsNullOrEmpty(response.ResponseMessage.getEkasaErrorCode()) && response.ResponseMessage.getEkasaErrorCode() != "-1")
                    {
                        PrireTiaSendResult prireTiaSendResult = new PrireTiaSendResult();
                        prireTiaSendResult.ErrorCode = (int)PrireTiaErrorCode.WebClient.FSReturnedError;
                        prireTiaSendResult.ErrorMessage = response.ResponseMessage.getEkasaErrorCode() + " " + response.ResponseMessage.getResponseErrorMessage() + " " + response.ResponseMessage.getText() + " " + string.Join(",", response.ResponseMessage.getValidationErrors().ToArray());
                        return prireTiaSendResult;
                    }
                    return new PrireTiaSendResult
                    {
                        ErrorCode = response.ErrorType,
                        ErrorMessage = response.Message
                    };
                }
                string requestMessage = response.RequestMessage;
                string responseMessage = string.Empty;
                string printParams = string.Empty;
                if (response.ResponseMessage != null)
                {
                    responseMessage = response.ResponseMessage.getBody();
                    dataMessage.setReceiptId(response.ResponseMessage.getReceiptId());
                }
                // A new document gets a fresh stamp from the driver. A retry keeps the stamp read
                // from the CHDU and only refreshes its print parameters.
                if (storedData == null)
                {
                    storedData = new ChduStoredData();
                    storedData.MessageStamp = ChduDriver.CreateMessageStamp();
                    storedData.PrintParams = new PrintParamsStore(dataMessage);
                }
                else
                {
                    storedData.PrintParams.SetParams(dataMessage);
                }
                printParams = storedData.PrintParams.ToXml();
                // Recomputed without the location check used for the status call; location
                // messages skip SetReceiptNumber below anyway.
                referenceTime = ((retry || !string.IsNullOrEmpty(dataMessage.paragon)) ? DateTime.Now : dataMessage.issueDateDT);
                if (!dataMessage.SpravaHlaseniaPolohy)
                {
                    // The last argument is true only for new documents.
                    storedData.MessageStamp.SetReceiptNumber(dataMessage.receiptNumber, referenceTime, !retry);
                }
                retVal.ReceiptId = dataMessage.receiptId;
                retVal.QRCode = dataMessage.createQrCode();
                if (response.ErrorType == 0)
                {
                    // A successful send resets the offline counter to 0.
                    storedData.MessageStamp.LastOfflineNumber = 0;
                    if (retry)
                    {
                        // A resent failure is unlinked from the chain: LastFailBlock moves back to
                        // the failure before it and FailCounts drops by one, for example from 3 to
                        // 2. The driver validates the stamp before writing, and retries never
                        // print, even when Print is set.
                        storedData.MessageStamp.LastFailBlock = storedData.MessageStamp.BeforeFailBlock;

                        storedData.MessageStamp.FailCounts--;
                        storedData.MessageStamp = ChduDriver.GetValidatedStamp(storedData.MessageStamp);
                        if (dataMessage.SpravaHlaseniaPolohy)
                        {
                            ChduDriver.WriteMessage(EMessageType.ReLoginLocationSuccess, requestMessage, responseMessage, printParams, storedData.MessageStamp, false);
                        }
                        else
                        {
                            ChduDriver.WriteMessage(EMessageType.ReLoginDocumentSuccess, requestMessage, responseMessage, printParams, storedData.MessageStamp, false);
                        }
                    }
                    else
                    {
                        if (dataMessage.SpravaHlaseniaPolohy)
                        {
                            ChduDriver.WriteMessage(EMessageType.LoginLocationSuccess, requestMessage, responseMessage, printParams, storedData.MessageStamp, false);
                        }
                        else
                        {
                            ChduDriver.WriteMessage(EMessageType.LoginDocumentSuccess, requestMessage, responseMessage, printParams, storedData.MessageStamp, false);
                        }
                        // Only a new document prints after a successful send; ToPrinter sends it
                        // to the device, and any other option returns HTML only.
                        if (receiptData.Print != PrireTiaPrintOptions.No)
                        {
                            PrireTiaPrintResult prireTiaPrintResult = printReceipt(dataMessage, storedData.MessageStamp, retry, receiptData.Print == PrireTiaPrintOptions.ToPrinter);
                            if (prireTiaPrintResult != null)
                            {
                                retVal.HTML = prireTiaPrintResult.HTML;
                            }
                        }
                    }
                }
                else
                {
                    if (retry)
                    {
                        // A failed retry keeps its stamp as read, only validated, so the document
                        // stays in the fail chain.
                        storedData.MessageStamp = ChduDriver.GetValidatedStamp(storedData.MessageStamp);
                        if (dataMessage.SpravaHlaseniaPolohy)
                        {
                            ChduDriver.WriteMessage(EMessageType.ReLoginLocationFail, requestMessage, responseMessage, printParams, storedData.MessageStamp, false);
                        }
                        else
                        {
                            ChduDriver.WriteMessage(EMessageType.ReLoginDocumentFail, requestMessage, responseMessage, printParams, storedData.MessageStamp, false);
                        }
                    }
                    else
                    {
                        // A new offline document joins the fail chain by pointing back to the last
                        // failure from the status. For example, status FailCounts 2 and
                        // LastFailBlock 55 give a stamp with BeforeFailBlock 55 and FailCounts 3.
                        // LastOfflineNumber rises by one from the stamp's own value.
                        storedData.MessageStamp.BeforeFailBlock = status.LastFailBlock;
                        storedData.MessageStamp.LastFailBlock = status.LastFailBlock;
                        storedData.MessageStamp.FailCounts = status.FailCounts + 1;
                        storedData.MessageStamp.LastOfflineNumber = storedData.MessageStamp.LastOfflineNumber + 1;

                        if (dataMessage.SpravaHlaseniaPolohy)
                        {
                            ChduDriver.WriteMessage(EMessageType.LoginLocationFail, requestMessage, responseMessage, printParams, storedData.MessageStamp, false);
                        }
                        else
                        {
                            ChduDriver.WriteMessage(EMessageType.LoginDocumentFail, requestMessage, responseMessage, printParams, storedData.MessageStamp, false);
                        }
                        // Offline documents still print when requested, the same as successful
                        // ones.
                        if (receiptData.Print != PrireTiaPrintOptions.No)
                        {
                            PrireTiaPrintResult prireTiaPrintResult = printReceipt(dataMessage, storedData.MessageStamp, retry, receiptData.Print == PrireTiaPrintOptions.ToPrinter);
                            if (prireTiaPrintResult != null)
                            {
                                retVal.HTML = prireTiaPrintResult.HTML;
                            }
                        }
                    }
                    // The document is already stored and the receipt id and QR code are already
                    // set, yet the network error code is still returned to the caller.
                    retVal.ErrorCode = response.ErrorType;
                    if (response.ErrorType == (int)PrireTiaErrorCode.WebClient.FSReturnedError && response.ResponseMessage != null)
                    {
                        retVal.ErrorMessage = response.ResponseMessage.getEkasaErrorCode() + " " + response.ResponseMessage.getResponseErrorMessage() + " " + response.ResponseMessage.getText() + " " + string.Join(",", response.ResponseMessage.getValidationErrors().ToArray());
                    }
                    else
                    {
                        retVal.ErrorMessage = response.Message;
                    }
                }
            }
            catch (PrireTiaException ex)
            {
                retVal.ErrorCode = ex.ErrorCode;
                retVal.ErrorMessage = ex.Message;
            }
            return retVal;
        }

        /// <summary>
        /// Resends stored failures newest first, rereading the last failed message after each
        /// success. The loop ends when no failure remains or a send returns an error. Each
        /// attempt's result is collected in order.
        /// </summary>
        public PrireTiaSendResult[] SendUnsend(PrireTiaSendUnsendRequest request)
        {
            List<PrireTiaSendResult> list = new List<PrireTiaSendResult>();
            ChduMessage chduMessage = ChduDriver.ReadLastFailMessage();
            while (chduMessage != null)
            {
                PrireTiaSendResult prireTiaSendResult = sendAndLogData(new PrireTiaSendRequest
                {
                    DataXml = chduMessage.Request,
                    Print = request.Print
                }, new ChduStoredData
                { 
                    MessageStamp = chduMessage.Stamp,
                    PrintParams = PrintParamsStore.FromXml(chduMessage.PrintMessage)
                }, true, request.FsServiceTimeout);
                list.Add(prireTiaSendResult);
                // An FS-returned error returns at once, before the LockCHDU reset below; any other
                // error leaves the loop and reaches the reset.
                if (prireTiaSendResult.ErrorCode == (int)PrireTiaErrorCode.WebClient.FSReturnedError)
                {
                    return list.ToArray();
                }
                if (prireTiaSendResult.ErrorCode != 0)
                {
                    break;
                }
                chduMessage = ChduDriver.ReadLastFailMessage();
            }
            // Releases the CHDU lock after the loop, whether it ran or not.
            ChduDriver.LockCHDU = false;
            return list.ToArray();
        }

        /// <summary>
        /// Resends the single stored message at blockID. When no message is read, the empty result
        /// from the first line is returned.
        /// </summary>
        public PrireTiaSendResult SendUnsend(PrireTiaSendUnsendRequest request, long blockID)
        {
            PrireTiaSendResult prireTiaSendResult = new PrireTiaSendResult();
            ChduMessage chduMessage = ChduDriver.ReadMessage(blockID);
            if (chduMessage != null)
            {
                prireTiaSendResult = sendAndLogData(new PrireTiaSendRequest
                {
                    DataXml = chduMessage.Request,
                    Print = request.Print
                }, new ChduStoredData
                {
                    MessageStamp = chduMessage.Stamp,
                    PrintParams = PrintParamsStore.FromXml(chduMessage.PrintMessage)
                }, true, request.FsServiceTimeout);
            }
            ChduDriver.LockCHDU = false;
            return prireTiaSendResult;
        }
        /// <summary>
        /// Returns a new default result, independent of this instance's initResult.
        /// </summary>
        public PrireTiaInitResult GetStaus()
        {
            return new PrireTiaInitResult();
        }

        public PrireTiaInitResult SetIdentityDataFromFile(string fileName)
        {
            string xml = File.ReadAllText(fileName);
            return SetIdentityData(xml);
        }
        /// <summary>
        /// Validates new identity XML against the loaded key store, writes it to the CHDU, then
        /// re-initializes without restarting the device. Initialize reads the identity back from
        /// the CHDU, so the write must come first, and the value returned at the end is that
        /// re-initialization's result. Without a key store nothing is written and AUNotInitialized
        /// is returned.
        /// </summary>
        public PrireTiaInitResult SetIdentityData(string xml)
        {
            try
            {
                global::PrireTia.WebClient.IdentityData identityData = new global::PrireTia.WebClient.IdentityData(xml);
                if (KeyStore != null)
                {
                    PrireTiaInitResult result = ValidateStoredData(identityData, KeyStore);
                    if (!result.OK)
                    {
                        return result;
                    }
                    ChduDriver.WriteMessage(EMessageType.IdentityData, xml, string.Empty, string.Empty, null, false);
                    IdentityData = identityData;
                    Initialize(Settings, false);
                }
                else
                {
                    return new PrireTiaInitResult
                    {
                        OK = false,
                        ErrorCode = (int)PrireTiaErrorCode.Init.AUNotInitialized,
                        Message = "Neboli inicializované autentifikačne údaje"
                    };
                }
            }
            catch (PrireTiaWebClientException ex)
            {
                return new PrireTiaInitResult
                {
                    OK = false,
                    ErrorCode = ex.ErrorType,
                    Message = ex.Message
                };
            }
            catch (PrireTiaException ex)
            {
                return new PrireTiaInitResult
                {
                    OK = false,
                    ErrorCode = ex.ErrorCode,
                    Message = ex.Message
                };
            }
            catch (Exception ex)
            {
                return new PrireTiaInitResult
                {
                    OK = false,
                    ErrorCode = (int)PrireTiaErrorCode.Init.CriticalError,
                    Message = ex.Message
                };
            }
            return this.initResult;
        }

        public PrireTiaInitResult SetAuthDataFromFile(string fileName, string passwd)
        {
            string xml = File.ReadAllText(fileName);
            return SetAuthData(xml, passwd);
        }
        /// <summary>
        /// Opens the key store XML with passwd and checks it against identity data only when
        /// identity is already loaded. It then writes the XML to the CHDU and re-initializes.
        /// Initialize reads the key store back from the CHDU with Settings.KeyStorePassword, not
        /// passwd, and its result is returned.
        /// </summary>
        public PrireTiaInitResult SetAuthData(string xml, string passwd)
        {
            try
            {
                PrireTiaKeyStore keyStoreData = PrireTiaKeyStore.LoadFromXml(xml, passwd);
                if (IdentityData != null)
                {
                    PrireTiaInitResult result = ValidateStoredData(IdentityData, keyStoreData);
                    if (!result.OK)
                    {
                        return result;
                    }
                }
                ChduDriver.WriteMessage(EMessageType.AuthData, xml, string.Empty, string.Empty, null, false);
                KeyStore = keyStoreData;
                Initialize(Settings, false);
            }
            catch (PrireTiaException ex)
            {
                return new PrireTiaInitResult
                {
                    OK = false,
                    ErrorCode = ex.ErrorCode,
                    Message = ex.Message
                };
            }
            catch (Exception ex)
            {
                return new PrireTiaInitResult
                {
                    OK = false,
                    ErrorCode = (int)PrireTiaErrorCode.Init.CriticalError,
                    Message = ex.Message
                };
            }
            return this.initResult;
        }

        /// <summary>
        /// Reprints a stored message as a copy; a null message returns an empty result without
        /// printing.
        /// </summary>
        private PrireTiaPrintResult PrintCopy(ChduMessage message)
        {
            if (message != null)
            {
                // Plain-text blocks are resent as raw bytes under CopyDocument, with no
                // re-rendering.
                if (message.StartBlockIndex.MessageType == EMessageType.PrintText)
                {
                    ChduDriver.WriteBytes(EMessageType.CopyDocument, message.RequestData.ToArray(), true);
                }
                else
                {
                    // Login document blocks, success or fail, are rebuilt into a DataMessage and
                    // rendered again as a copy sent to the printer.
                    if (message.StartBlockIndex.MessageType == EMessageType.LoginDocumentSuccess || message.StartBlockIndex.MessageType == EMessageType.LoginDocumentFail)
                    {
                        global::PrireTia.WebClient.DataMessage receiptData = new global::PrireTia.WebClient.DataMessage(message.Request, message.Response, message.PrintMessage, message.Stamp);
                        return printReceipt(receiptData, message.Stamp, true, true);
                    }
                    // A stored copy is written again as it is.
                    if (message.StartBlockIndex.MessageType == EMessageType.CopyDocument)
                    {
                        ChduDriver.WriteMessage(message, true);
                    }
                    else
                    {
                        // Any other message type throws a plain Exception, which this class does
                        // not catch.
                        throw new Exception(string.Format("Nie je možné tlačiť kópiu zo správy ({0}) - {1}", (int)message.StartBlockIndex.MessageType, message.StartBlockIndex.MessageType));
                    }
                }
            }
            return new PrireTiaPrintResult();
        }
        public PrireTiaPrintResult PrintCopy(long blockID)
        {
            ChduMessage chduMessage = ChduDriver.ReadMessage(blockID);
            return PrintCopy(chduMessage);
        }
        /// <summary>
        /// Looks the message up by receipt number within a year and month.
        /// </summary>
        public PrireTiaPrintResult PrintCopy(int receiptNumber, int year, int month)
        {
            ChduMessage chduMessage = ChduDriver.ReadMessage(receiptNumber, year, month);
            return PrintCopy(chduMessage);
        }
        public void ExportChduMessages(string fileName, IChduFilter filter, bool formated = true)
        {
            ChduDriver.ExportMessages(fileName, filter, formated);
        }
        public void ExportChduBlocks(string fileName, EChduSaveOptionsMode mode, string separator, bool startChdu)
        {
            ChduDriver.ExportBlocks(fileName, mode, separator, startChdu);
        }

        public List<ChduMessage> GetChduMessages(IChduFilter filter)
        {
            return ChduDriver.GetMessages(filter);
        }

        /// <summary>
        /// Resets the CHDU device through the driver; ChduDriver must already exist, so Initialize
        /// must have run.
        /// </summary>
        public void ResetPort()
        {
            ChduDriver.ResetDevice();
        }

        #endregion
    }
    #region Others classes
    /// <summary>
    /// Carries a numeric error code that the catch blocks above copy into their result objects.
    /// </summary>
    public class PrireTiaException : Exception
    {
        public int ErrorCode { get; set; }

        public PrireTiaException(int errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }
    }
    #endregion
}
