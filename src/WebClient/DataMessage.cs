/*
 * Models one receipt message. The XML constructor reads the request into string fields, receipt
 * items and print parameters, and the four-argument constructor then adds a receipt id from the
 * response, stored print parameters and an offline paragon number. Values are exposed through
 * get/set methods and through GetParam, which maps template keys to fields. Amounts are strings
 * with a dot decimal separator that GetParam parses and formatDouble writes with two decimals.
 * CreateSecurityCodes must run once the identifiers, type, number, create date and amount are set,
 * because PKP hashes those and OKP is derived from PKP.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PrireTia.CHDU;
using PrireTia.Print;

namespace PrireTia.WebClient
{
    /// <summary>
    /// Fields are public, and the getters and setters only read or write them, except the date
    /// setters, which also convert between the string and DateTime forms.
    /// </summary>
    public class DataMessage
    {
        /// <summary>
        /// Receipt type codes for receiptType; the parser stores the ReceiptType attribute text as
        /// given and does not check it against these.
        /// </summary>
        public const String RECEIPT_TYPE_POKLADNICNY_DOKLAD = "PD";
        public const String RECEIPT_TYPE_UHRADA_FAKTURY = "UF";
        public const String RECEIPT_TYPE_UZ = "UZ";
        public const String RECEIPT_TYPE_NEPLATNY_DOKLAD = "ND";
        public const String RECEIPT_TYPE_VYBER = "VY";
        public const String RECEIPT_TYPE_VKLAD = "VK";

        /// <summary>
        /// Fields filled from ReceiptData, Header and location elements hold the attribute text as
        /// given, or null when that attribute is missing.
        /// </summary>
        public String receiptNumber;
        public String invoiceNumber;
        public String paragonNumber;
        /// <summary>
        /// createDate and createDateDT are the same moment in two forms; setCreateDate and
        /// setCreateDateDT update both, while assigning either field directly leaves the other
        /// unchanged.
        /// </summary>
        public String createDate;
        public DateTime createDateDT;
        public String receiptType;
        public String referenceReceiptId;
        public String amount;
        public String cashRegisterCode;
        public String customerId;
        public String customerIdType;
        public String dic;
        public String ico;
        public String icDph;
        public String issueDate;
        public DateTime issueDateDT;
        /// <summary>
        /// Holds the text "true" or "false"; the parser stores "false" when the Paragon attribute
        /// is absent.
        /// </summary>
        public String paragon;
        public String voucherLeft;
        public String pkp;
        public String okp;
        public String swId;
        public String requestDate;
        public String uuid;
        /// <summary>
        /// A non-null municipality, axisX or locationOther makes the message a location report (see
        /// SpravaHlaseniaPolohy).
        /// </summary>
        public String municipality;
        public String buildingNumber;
        public String postalCode;
        public String propertyRegistrationNumber;
        public String streetName;
        public String axisX;
        public String axisY;
        public String locationOther;
        /// <summary>
        /// Not read from the request XML; it comes from the response or setReceiptId, and when set
        /// it is the whole QR text.
        /// </summary>
        public String receiptId;
        //specialne
        public bool blank;
        /// <summary>
        /// True only for the exact text "true"; a value such as "TRUE" makes both this and
        /// NieJeParagon false.
        /// </summary>
        public bool JeParagon
        {
            get { return !string.IsNullOrEmpty(paragon) && paragon == "true"; }
        }
        /// <summary>
        /// Null or empty counts as not a paragon, like the exact text "false".
        /// </summary>
        public bool NieJeParagon
        {
            get { return string.IsNullOrEmpty(paragon) || paragon == "false"; }
        }

        /// <summary>
        /// VAT rates in percent, used only by createAmountsAndVats to sort items by their vatRate
        /// value.
        /// </summary>
        public double vatRateBasic = 20.0;
        public double vatRateReduced = 10.0;
        //calculated items
        public String basicVatAmount = string.Empty;
        /// <summary>
        /// TOTAL1 and TOTAL2 in GetParam parse these values, so they must hold dot-separated
        /// numbers before those keys are requested.
        /// </summary>
        public String reducedVatAmount = string.Empty;
        public String taxBaseBasic = string.Empty;
        public String taxBaseReduced = string.Empty;
        public String taxFreeAmount = string.Empty;
        /// <summary>
        /// Starts as "true" or "false" from the Vynimka48 flag; a Header Exception attribute
        /// replaces it.
        /// </summary>
        public String exception = PrireTia.Vynimka48 ? "true" : "false";
        /// <summary>
        /// A new NumberFormatInfo already uses a dot decimal separator; the parameterless
        /// constructor also clears the group separator, so "1234.50" parses as 1234.5.
        /// </summary>
        public NumberFormatInfo formatProvider = new NumberFormatInfo();
        /// <summary>
        /// Message-level print parameters; GetParam falls back to this dictionary for any key it
        /// does not handle itself.
        /// </summary>
        public PrintParams PrintParams = new PrintParams();
        //list of items
        public List<ReceiptItem> items = new List<ReceiptItem>();
        /// <summary>
        /// Starts at 1 and is replaced by the Header SendingCount attribute when one is present.
        /// </summary>
        public int sendingCount = 1;

        public DataMessage()
        {
            // Makes amount strings read as plain dot decimals with no thousands grouping.
            formatProvider.NumberDecimalSeparator = ".";
            formatProvider.NumberGroupSeparator = string.Empty;
        }

        /// <summary>
        /// Builds a placeholder message marked blank, with fixed type, id and software id values
        /// and both DateTime fields set to now; the string date fields stay null.
        /// </summary>
        public DataMessage(bool blankMessage)
        {
            blank = true;
            receiptType = "UNSENT_HDR";
            receiptId = "BLANK";
            swId = "YOUR_SW_ID";
            createDateDT = DateTime.Now;
            issueDateDT = DateTime.Now;
        }

        /// <summary>
        /// Static factory that behaves exactly like the four-argument constructor.
        /// </summary>
        public static DataMessage GetDataMessage(
            string requestXml, string responseXml, string printXml, MessageStamp messageStamp
            )
        {
            return new DataMessage(requestXml, responseXml, printXml, messageStamp);
        }

        /// <summary>
        /// The request is parsed first through the XML constructor, so request parse errors
        /// propagate; response, print and stamp data only add to the parsed message.
        /// </summary>
        public DataMessage(string requestXml, string responseXml, string printXml,
            MessageStamp messageStamp)
            : this(requestXml)
        {
            // A response that fails to parse is ignored, leaving receiptId null because the
            // request parser never sets it.
            if (!string.IsNullOrEmpty(responseXml))
            {
                try
                {
                    // Declares the env prefix directly on the Body start tag so that the SOAP 1.2
                    // envelope namespace is bound there.
                    responseXml = responseXml.Replace("<env:Body",
                                                      "<env:Body xmlns:env=\"http://www.w3.org/2003/05/soap-envelope\"");
                    ResponseMessage responseMessage = new ResponseMessage(responseXml);
                    receiptId = responseMessage.getReceiptId();
                }
                catch (Exception)
                {
                }
            }

            if (!string.IsNullOrEmpty(printXml))
            {
                try
                {
                    // Stored print parameters are applied on top of the parsed message; any
                    // failure while reading or applying them leaves the message as parsed.
                    PrintParamsStore.FromXml(printXml).SetParams(this);
                }
                catch (Exception)
                {
                }
            }

            // A positive offline number from the stamp replaces the ParagonNumber read from the
            // request; a missing stamp or zero keeps it.
            if (messageStamp != null && messageStamp.OfflineNumber > 0)
            {
                SetParagonNumber(messageStamp.OfflineNumber);
            }
        }

        /// <summary>
        /// OKP is computed from the PKP just produced, so PKP must be computed first and both are
        /// overwritten on each call.
        /// </summary>
        public void CreateSecurityCodes(PrireTiaKeyStore eKasaKeyStore)
        {
            pkp = createPkp(eKasaKeyStore);
            okp = createOkp(eKasaKeyStore, pkp);
        }

        private string createPkp(PrireTiaKeyStore eKasaKeyStore)
        {
            // Joins six fields with pipes in this fixed order, a null field contributing an empty
            // string; for example values A, B, PD, 5, D and 12.00 give "A|B|PD|5|D|12.00".
            String str = this.dic + "|" + this.cashRegisterCode + "|" + this.receiptType + "|" + this.receiptNumber + "|" + this.createDate + "|" + this.amount;

            return eKasaKeyStore.ComputePKP(str);
        }

        private string createOkp(PrireTiaKeyStore eKasaKeyStore, String base64)
        {
            return eKasaKeyStore.ComputeOKP(base64);
        }

        /// <summary>
        /// Zero and negative numbers are ignored and leave the current paragonNumber unchanged; 7
        /// becomes "7".
        /// </summary>
        public void SetParagonNumber(int paragonNumber)
        {
            if (paragonNumber > 0)
            {
                this.paragonNumber = paragonNumber.ToString();
            }
        }

        /// <summary>
        /// True when municipality, axisX or locationOther is non-null, even if empty; axisY, street
        /// and postal code alone do not count.
        /// </summary>
        public bool SpravaHlaseniaPolohy
        {
            get { return municipality != null || axisX != null || locationOther != null; }
        }

        public bool PlatcaDPH 
        {
            // True when icDph is set, the same sense as IdentityData.JePlatca.
            get { return !string.IsNullOrEmpty(icDph); }
        }

        /// <summary>
        /// Fills only fields the request left null or empty, so values given in the request win
        /// over identity data.
        /// </summary>
        public void SetIdentityData(IdentityData identityData)
        {
            if (string.IsNullOrEmpty(this.dic))
            {
                dic = identityData.getDic();
            }
            if (string.IsNullOrEmpty(this.icDph))
            {
                icDph = identityData.getIcDph();
            }
            if (string.IsNullOrEmpty(this.ico))
            {
                ico = identityData.getIco();
            }
            if (string.IsNullOrEmpty(this.cashRegisterCode))
            {
                cashRegisterCode = identityData.getCashRegisterCode();
            }
        }

        /// <summary>
        /// Reads the XML once, taking values from attributes of known elements; any failure is
        /// rethrown as an InputParseError that carries the original XML.
        /// </summary>
        public DataMessage(string xml)
        {
            try
            {
                using (var sr = new StringReader(xml))
                {
                    using (var r = new XmlTextReader(sr))
                    {
                        ReceiptItem item = null;
                        r.WhitespaceHandling = WhitespaceHandling.None;
                        // A null resolver keeps the reader from fetching external entities or
                        // DTDs.
                        r.XmlResolver = null;
                        while (r.Read())
                        {
                            if (r.NodeType == XmlNodeType.Element)
                            {
                                // Only unprefixed, ekasa and bobi elements are read; an element
                                // with any other prefix is skipped with its attributes, though its
                                // children are still visited.
                                if (r.Prefix == String.Empty || r.Prefix == "ekasa"
                                    || r.Prefix == "bobi")
                                {
                                    switch (r.LocalName)
                                    {
                                        case "Header":
                                            swId = r.GetAttribute("SwId");
                                            // A missing Exception attribute keeps the value
                                            // derived from Vynimka48.
                                            exception = r.GetAttribute("Exception") ?? exception;
                                            requestDate = r.GetAttribute("RequestDate");
                                            var sendingCount = r.GetAttribute("SendingCount");
                                            if (sendingCount != null)
                                            {
                                                // A non-numeric SendingCount throws here and
                                                // surfaces as an InputParseError.
                                                this.sendingCount = Convert.ToInt32(sendingCount);
                                            }
                                            uuid = r.GetAttribute("Uuid");
                                            break;
                                        case "PrintParams":
                                            // Each attribute becomes a message print parameter; a
                                            // name repeated across several PrintParams elements
                                            // throws, since Add rejects duplicate keys.
                                            if (r.HasAttributes)
                                            {
                                                while (r.MoveToNextAttribute())
                                                {
                                                    PrintParams.Add(r.Name, r.Value);
                                                }
                                                // Returns the reader from its last attribute to the
                                                // element node before the next Read.
                                                r.MoveToElement();
                                            }
                                            break;
                                        case "ReceiptData":
                                            receiptNumber = r.GetAttribute("ReceiptNumber");
                                            invoiceNumber = r.GetAttribute("InvoiceNumber");
                                            paragonNumber = r.GetAttribute("ParagonNumber");
                                            createDate = r.GetAttribute("CreateDate");
                                            // An empty or missing CreateDate becomes the current
                                            // time in normalized form, so createDateDT is always
                                            // derived from a string.
                                            if (String.IsNullOrEmpty(createDate))
                                            {
                                                createDate = MessageUtils.getDatetimeAsNormalizedString(DateTime.Now);
                                            }
                                            createDateDT = MessageUtils.getDatetimeFromNormalizedString(createDate);

                                            receiptType = r.GetAttribute("ReceiptType");
                                            reducedVatAmount = r.GetAttribute("ReducedVatAmount");
                                            taxBaseBasic = r.GetAttribute("TaxBaseBasic");
                                            taxBaseReduced = r.GetAttribute("TaxBaseReduced");
                                            taxFreeAmount = r.GetAttribute("TaxFreeAmount");
                                            amount = r.GetAttribute("Amount");
                                            cashRegisterCode = r.GetAttribute("CashRegisterCode");
                                            basicVatAmount = r.GetAttribute("BasicVatAmount");
                                            customerId = r.GetAttribute("CustomerId");
                                            customerIdType = r.GetAttribute("CustomerIdType");
                                            dic = r.GetAttribute("Dic");
                                            icDph = r.GetAttribute("IcDph");
                                            ico = r.GetAttribute("Ico");
                                            issueDate = r.GetAttribute("IssueDate");
                                            // Without IssueDate, the issue date and its DateTime
                                            // copy equal the create date.
                                            if (string.IsNullOrEmpty(issueDate))
                                            {
                                                issueDate = createDate;
                                            }
                                            issueDateDT = MessageUtils.getDatetimeFromNormalizedString(issueDate);

                                            paragon = r.GetAttribute("Paragon") ?? "false";
                                            break;
                                        case "Item":
                                            var serviceItem = new ReceiptItem();
                                            serviceItem.itemType = r.GetAttribute("ItemType");
                                            serviceItem.name = r.GetAttribute("Name");
                                            serviceItem.price = r.GetAttribute("Price");
                                            serviceItem.quantity = r.GetAttribute("Quantity");
                                            serviceItem.vatRate = r.GetAttribute("VatRate");
                                            serviceItem.referenceReceiptId = r.GetAttribute("ReferenceReceiptId");
                                            serviceItem.voucherNumber = r.GetAttribute("VoucherNumber");
                                            items.Add(serviceItem);
                                            // Remembers the latest Item so that a following
                                            // ItemPrintParams element is attached to it.
                                            item = serviceItem;
                                            break;
                                        case "ItemPrintParams":
                                            if (r.HasAttributes)
                                            {
                                                while (r.MoveToNextAttribute())
                                                {
                                                    // The ItemType attribute sets printItemType; every
                                                    // other attribute becomes an item print parameter,
                                                    // with repeated names throwing as for PrintParams.
                                                    if (r.Name == "ItemType")
                                                    {
                                                        item.printItemType = r.Value;
                                                    }
                                                    else
                                                    {
                                                        item.PrintParams.Add(r.Name, r.Value);
                                                    }
                                                }
                                                r.MoveToElement();
                                            }
                                            break;
                                        case "Gps":
                                            axisX = r.GetAttribute("AxisX");
                                            axisY = r.GetAttribute("AxisY");
                                            break;
                                        case "PhysicalAddress":
                                            buildingNumber = r.GetAttribute("BuildingNumber");
                                            municipality = r.GetAttribute("Municipality");
                                            postalCode = r.GetAttribute("PostalCode");
                                            propertyRegistrationNumber = r.GetAttribute(
                                                "PropertyRegistrationNumber");
                                            streetName = r.GetAttribute("StreetName");
                                            break;
                                        case "Other":
                                            r.Read(); // skakajem o jeden dalej, pretoze na aktualnej pozici je start tag a nie "CharacterData"
                                            locationOther = r.Value;
                                            break;
                                        case "PKP":
                                            r.Read(); // the code is the element's text
                                            pkp = r.Value;
                                            break;
                                        case "OKP":
                                            // As for PKP, the code is the text node following the
                                            // start tag.
                                            r.Read();
                                            okp = r.Value;
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new PrireTiaWebClientException(
                    PrireTiaErrorCode.WebClient.InputParseError,
                    e.Message, e, xml);
            }

            // Runs only after a successful parse and overrides whatever ReceiptType the request
            // gave.
            if (SpravaHlaseniaPolohy)
            {
                receiptType = "HP";
            }
        }

        public bool Validate(IdentityData id)
        {
            return true;
        }

        /// <summary>
        /// Maps a template key to a field value; keys not listed fall back to PrintParams and give
        /// null when absent there too.
        /// </summary>
        public string GetParam(string param, string format)
        {
            switch (param)
            {
                case "RN":
                    return receiptNumber;
                case "PN":
                    return paragonNumber;
                // DATUM and DATUMI both use the issue date and DATUMC the create date; a non-empty
                // format formats the DateTime copy with the current culture, otherwise the stored
                // string is returned.
                case "DATUM":
                    if (!String.IsNullOrEmpty(format))
                    {
                        return this.issueDateDT.ToString(format);
                    }
                    return issueDate;
                case "DATUMI":
                    if (!String.IsNullOrEmpty(format))
                    {
                        return issueDateDT.ToString(format);
                    }
                    return issueDate;
                case "DATUMC":
                    if (!String.IsNullOrEmpty(format))
                    {
                        return createDateDT.ToString(format);
                    }
                    return createDate;
                case "TOTAL":
                    return amount;
                case "Amount":
                    return amount;
                case "ZAKLAD0":
                    return taxFreeAmount;
                case "ZAKLAD1":
                    return taxBaseReduced;
                case "ZAKLAD2":
                    return taxBaseBasic;
                case "DPH1":
                    return reducedVatAmount;
                case "DPH2":
                    return basicVatAmount;
                case "TOTAL1":
                    // Sums the reduced tax base and its VAT: "10.00" and "1.00" give "11.00"; a
                    // null or non-numeric value throws.
                    double sum1 = double.Parse(this.taxBaseReduced, this.formatProvider);
                    double sum2 = double.Parse(this.reducedVatAmount, this.formatProvider);
                    return formatDouble(sum1 + sum2);
                case "TOTAL2":
                    // Same as TOTAL1 for the basic rate: "100.00" and "20.00" give "120.00".
                    double total1 = double.Parse(taxBaseBasic, this.formatProvider);
                    double total2 = double.Parse(basicVatAmount, this.formatProvider);
                    return formatDouble(total1 + total2);
                case "QR":
                    // The QR text is rebuilt on each call from the current fields.
                    return createQrCode();
                case "PKP":
                    return pkp;
                case "OKP":
                    return okp;
                case "SWID":
                    return swId;
                case "InvoiceNumber":
                    return invoiceNumber;
                case "CustomerId":
                    return customerId;
                case "CustomerIdType":
                    return customerIdType;
                case "ReceiptType":
                    return receiptType;
                case "AxisX":
                    return axisX;
                case "AxisY":
                    return axisY;
                case "LocationOther":
                    return locationOther;
                case "StreetName":
                    return streetName;
                case "Municipality":
                    return municipality;
                case "BuildingNumber":
                    return buildingNumber;
                case "PropertyRegistrationNumber":
                    return propertyRegistrationNumber;
                case "VoucherLeft":
                    return voucherLeft;
                case "VoucherPayment":
                    // Any item of type VP yields the voucher payment label; otherwise the result
                    // is an empty string.
                    return items.Where(item => item.itemType == "VP").Any() ? "Úhrada poukazom" : String.Empty;
                default:
                    return (PrintParams.ContainsKey(param)) ? PrintParams[param] : null;
            }
        }

        /// <summary>
        /// Vytvara string ktory sa z Data kody zobrazuje ako QR kod
        /// </summary>
        /// <returns>receiptId, ak je k dispozicii, inak okp, cashRegisterCode, datum vytvorenia (yyMMddHHmmss), receiptNumber a amount</returns>
        public string createQrCode()
        {
            String qrString = "";
            // A receipt id from the response takes priority over the composed form.
            if (!String.IsNullOrEmpty(receiptId))
            {
                qrString = receiptId;
            }
            else
            {
                // Takes two characters at offsets 2, 5, 8, 11, 14 and 17; for a createDate shaped
                // yyyy-MM-ddTHH:mm:ss this gives yyMMddHHmmss, and a string shorter than 19
                // characters throws.
                String createDateDigits = createDate.Substring(2, 2) + createDate.Substring(5, 2) + createDate.Substring(8, 2) + createDate.Substring(11, 2) + createDate.Substring(14, 2) + createDate.Substring(17, 2);
                // Fields are joined with colons, so OKP O, code K, digits D, number 5 and amount
                // 12.00 give "O:K:D:5:12.00".
                qrString = okp + ":" + cashRegisterCode + ":" + createDateDigits + ":" + receiptNumber + ":" + amount;
            }

            return qrString;
        }

        private string formatDouble(double d)
        {
            // Always two decimals with a dot regardless of current culture: 11 gives "11.00" and
            // 1.5 gives "1.50".
            return string.Format(NumberFormatInfo.InvariantInfo, "{0:F2}", d);
        }

        /// <summary>
        /// Aktualizuje celkovu sumu + datovu sumu pre dan a zaklad dane
        /// </summary>
        [Obsolete]
        public void createAmountsAndVats()
        {
            // Totals every item price, then splits the gross prices for each rate into VAT and
            // base; an item whose rate matches neither rate counts only towards amount.
            double sumPrice = 0;
            double priceA = 0;
            double priceB = 0;
            foreach (ReceiptItem receiptItem in items)
            {
                double price = System.Convert.ToDouble(receiptItem.price);
                sumPrice += price;
                // Rates are compared as doubles, so "20" and "20.0" both match a basic rate of
                // 20.0.
                if (System.Convert.ToDouble(receiptItem.vatRate) == vatRateBasic)
                {
                    priceA += price;
                }
                if (System.Convert.ToDouble(receiptItem.vatRate) == vatRateReduced)
                {
                    priceB += price;
                }
            }
            // VAT is taken out of the gross price: 12.00 at 20 percent gives 12 * 20 / 120 = 2.00
            // VAT and a 10.00 tax base.
            double dphA = priceA * vatRateBasic / (100 + vatRateBasic);
            double dphB = priceB * vatRateReduced / (100 + vatRateReduced);
            double zakladDaneA = priceA - dphA;
            double zakladDaneB = priceB - dphB;
            // Overwrites amount and the four VAT fields; taxFreeAmount is left unchanged.
            amount = formatDouble(sumPrice);
            basicVatAmount = formatDouble(dphA);
            reducedVatAmount = formatDouble(dphB);
            taxBaseBasic = formatDouble(zakladDaneA);
            taxBaseReduced = formatDouble(zakladDaneB);
        }

        /// <summary>
        /// Appends to the same list the parser fills; no totals are recalculated.
        /// </summary>
        public void addItem(ReceiptItem item)
        {
            items.Add(item);
        }

        public void setIcDph(String icDph)
        {
            this.icDph = icDph;
        }

        public void setCashRegisterCode(String cashRegisterCode)
        {
            this.cashRegisterCode = cashRegisterCode;
        }

        public String getReceiptNumber()
        {
            return receiptNumber;
        }

        public void setReceiptNumber(String receiptNumber)
        {
            this.receiptNumber = receiptNumber;
        }

        public String getIssueDate()
        {
            return issueDate;
        }

        /// <summary>
        /// Keeps issueDate and issueDateDT in step; the string must be in the normalized form
        /// MessageUtils reads.
        /// </summary>
        public void setIssueDate(String issueDate)
        {
            this.issueDate = issueDate;
            this.issueDateDT = MessageUtils.getDatetimeFromNormalizedString(issueDate);
        }

        /// <summary>
        /// Derives the normalized string from the DateTime, the converse of setIssueDate.
        /// </summary>
        public void setIssueDateDT(DateTime issueDateDT)
        {
            this.issueDateDT = issueDateDT;
            this.issueDate = MessageUtils.getDatetimeAsNormalizedString(issueDateDT);
        }

        /// <summary>
        /// Keeps both create date forms in step, deriving the string from the DateTime.
        /// </summary>
        public void setCreateDateDT(DateTime createDateDT)
        {
            this.createDateDT = createDateDT;
            this.createDate = MessageUtils.getDatetimeAsNormalizedString(createDateDT);
        }

        public void setDic(String dic)
        {
            this.dic = dic;
        }

        public void setIco(String ico)
        {
            this.ico = ico;
        }

        public void setSendingCount(int sendingCount)
        {
            this.sendingCount = sendingCount;
        }

        /// <summary>
        /// Parses the normalized string into createDateDT, so createQrCode and DATUMC stay
        /// consistent.
        /// </summary>
        public void setCreateDate(String createDate)
        {
            this.createDate = createDate;
            this.createDateDT = MessageUtils.getDatetimeFromNormalizedString(createDate);
        }

        public String getCreateDate()
        {
            return createDate;
        }

        public String getCashRegisterCode()
        {
            return cashRegisterCode;
        }

        public String getReceiptId()
        {
            return receiptId;
        }

        public void setReceiptId(String receiptId)
        {
            this.receiptId = receiptId;
        }

        public String getException()
        {
            return exception;
        }

        public void setException(String exception)
        {
            this.exception = exception;
        }

        public void setReceiptType(String receiptType)
        {
            this.receiptType = receiptType;
        }

        public void setParagon(String paragon)
        {
            this.paragon = paragon;
        }

        public int getSendingCount()
        {
            return sendingCount;
        }

        public String getUuid()
        {
            return uuid;
        }

        /// <summary>
        /// Returns the live list, so a caller's changes alter this message.
        /// </summary>
        public List<ReceiptItem> getItems()
        {
            return items;
        }

        public String getAmount()
        {
            return amount;
        }

        public void setAmount(String amount)
        {
            this.amount = amount;
        }

        public String getDic()
        {
            return dic;
        }

        public String getIco()
        {
            return ico;
        }

        public String getIcDph()
        {
            return icDph;
        }

        public String getBasicVatAmount()
        {
            return basicVatAmount;
        }

        public String getReducedVatAmount()
        {
            return reducedVatAmount;
        }

        public void setBasicVatAmount(String basicVatAmount)
        {
            this.basicVatAmount = basicVatAmount;
        }

        public void setReducedVatAmount(String reducedVatAmount)
        {
            this.reducedVatAmount = reducedVatAmount;
        }

        public String getTaxBaseBasic()
        {
            return taxBaseBasic;
        }

        public String getTaxBaseReduced()
        {
            return taxBaseReduced;
        }

        public void setTaxBaseReduced(String taxBaseReduced)
        {
            this.taxBaseReduced = taxBaseReduced;
        }

        public void setTaxBaseBasic(String taxBaseBasic)
        {
            this.taxBaseBasic = taxBaseBasic;
        }

        public String getPkp()
        {
            return pkp;
        }

        public String getOkp()
        {
            return okp;
        }

        public String getInvoiceNumber()
        {
            return invoiceNumber;
        }

        public void setInvoiceNumber(String invoiceNumber)
        {
            this.invoiceNumber = invoiceNumber;
        }

        public String getParagonNumber()
        {
            return paragonNumber;
        }

        public void setParagonNumber(String paragonNumber)
        {
            this.paragonNumber = paragonNumber;
        }

        public String getReceiptType()
        {
            return receiptType;
        }

        public String getReferenceReceiptId()
        {
            return referenceReceiptId;
        }

        public void setReferenceReceiptId(String referenceReceiptId)
        {
            this.referenceReceiptId = referenceReceiptId;
        }

        public double getVatRateBasic()
        {
            return vatRateBasic;
        }

        /// <summary>
        /// A new rate affects only later createAmountsAndVats calls; stored totals are not
        /// recomputed.
        /// </summary>
        public void setVatRateBasic(double vatRateBasic)
        {
            this.vatRateBasic = vatRateBasic;
        }

        public double getVatRateReduced()
        {
            return vatRateReduced;
        }

        public void setVatRateReduced(double vatRateReduced)
        {
            this.vatRateReduced = vatRateReduced;
        }

        public string getCustomerId()
        {
            return customerId;
        }

        public string getVoucherLeft()
        {
            return voucherLeft;
        }

        public void setCustomerId(String customerId)
        {
            this.customerId = customerId;
        }

        public string getCustomerIdType()
        {
            return customerIdType;
        }

        public void setCustomerIdType(String customerIdType)
        {
            this.customerIdType = customerIdType;
        }

        public void setPkp(string pkp)
        {
            this.pkp = pkp;
        }

        public void setOkp(string okp)
        {
            this.okp = okp;
        }

        public String getMunicipality()
        {
            return municipality;
        }

        public void setMunicipality(String municipality)
        {
            this.municipality = municipality;
        }

        public String getBuildingNumber()
        {
            return buildingNumber;
        }

        public void setBuildingNumber(String buildingNumber)
        {
            this.buildingNumber = buildingNumber;
        }

        public String getPostalCode()
        {
            return postalCode;
        }

        public void setPostalCode(String postalCode)
        {
            this.postalCode = postalCode;
        }

        public String getPropertyRegistrationNumber()
        {
            return propertyRegistrationNumber;
        }

        public void setPropertyRegistrationNumber(String propertyRegistrationNumber)
        {
            this.propertyRegistrationNumber = propertyRegistrationNumber;
        }

        public String getStreetName()
        {
            return streetName;
        }

        public void setStreetName(String streetName)
        {
            this.streetName = streetName;
        }

        public String getAxisX()
        {
            return axisX;
        }

        public void setAxisX(String axisX)
        {
            this.axisX = axisX;
        }

        public String getAxisY()
        {
            return axisY;
        }

        public void setAxisY(String axisY)
        {
            this.axisY = axisY;
        }

        public String getLocationOther()
        {
            return locationOther;
        }

        public void setLocationOther(String locationOther)
        {
            this.locationOther = locationOther;
        }

        public String getTaxFreeAmount()
        {
            return taxFreeAmount;
        }

        public void setTaxFreeAmount(String taxFreeAmount)
        {
            this.taxFreeAmount = taxFreeAmount;
        }

        /// <summary>
        /// voucherLeft is not read from the request XML; it is set here or directly and returned by
        /// GetParam for the VoucherLeft key.
        /// </summary>
        public void setVoucherLeft(String value)
        {
            voucherLeft = value;
        }
    }
}
