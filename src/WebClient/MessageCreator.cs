/*
 * Builds the signed SOAP 1.2 request that registers either a receipt or a cash-register location,
 * and returns the whole envelope as a string. createXml validates the message with checkValues and
 * stamps it with a new uuid, a request date and five new element ids. It then builds the body, and
 * only after that the WS-Security header, because the header's signature is computed over that
 * exact body text. The ids and the last body live in fields that the builder methods share, so the
 * builders produce matching output only when called through createXml. setKeyStore must run first,
 * since the header reads the key store.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Security.Cryptography;
using System.Globalization;

namespace PrireTia.WebClient
{
	public class MessageCreator
	{
		/// <summary>
		/// Supplies the security token, the signature value and the security codes. It is null
		/// until setKeyStore is called, and createHeader dereferences it directly, so createXml
		/// needs it set beforehand.
		/// </summary>
		private PrireTiaKeyStore eKasaKeyStore;

		/// <summary>
		/// Regenerated on every createXml call. idBody links the body's wsu:Id to the signature
		/// Reference URI, and idToken links the KeyInfo Reference to the BinarySecurityToken.
		/// idSign, idSec and idKey only label the Signature, SecurityTokenReference and KeyInfo
		/// elements.
		/// </summary>
		private String idBody;
		private String idToken;
		private String idSign;
		private String idSec;
		private String idKey;

		/// <summary>
		/// Body from the most recent createXml call, readable through getBody. It is null before
		/// the first call, and it still holds the previous body if checkValues throws.
		/// </summary>
		public String body = null;

		/// <summary>
		/// Replaces the key store used by later createXml calls; nothing else is reset.
		/// </summary>
		public void setKeyStore(PrireTiaKeyStore eKasaKeyStore)
		{
			this.eKasaKeyStore = eKasaKeyStore;
		}
		/// <summary>
		/// Each call gives the message a new uuid and new ids, so building the same DataMessage
		/// twice yields two different envelopes. The caller's sendingCount is written as is.
		/// </summary>
		public String createXml(DataMessage msg)
		{
            // Validation runs before anything on msg or on this object changes, so a rejected
            // message leaves both untouched.
            this.checkValues(msg);
			// swId is overwritten on every call, so any value the caller set is replaced.
			msg.swId = "YOUR_SOFTWARE_ID";
			msg.uuid = Guid.NewGuid().ToString();
			idBody = "id-" + Guid.NewGuid().ToString();
			idToken = "X509-" + Guid.NewGuid().ToString();
			idSign = "SIG-" + Guid.NewGuid().ToString();
			idSec = "STR-" + Guid.NewGuid().ToString();
			idKey = "KI-" + Guid.NewGuid().ToString();

			// The request date is taken at build time from local time, and
			// getDatetimeAsNormalizedString forces the offset minutes to :00.
			msg.requestDate = MessageUtils.getDatetimeAsNormalizedString(DateTime.Now);
			// Location messages skip CreateSecurityCodes and carry no validation codes. Receipts
			// call CreateSecurityCodes first because createBodyReceipt writes msg.pkp and msg.okp
			// into the ValidationCode element.
			if (msg.SpravaHlaseniaPolohy)
			{
				body = createBodyLocation(msg);

			}
			else
			{
				msg.CreateSecurityCodes(eKasaKeyStore);
				body = createBodyReceipt(msg);
			}

			// The header is built from the finished body because the SignedInfo digest covers this
			// body string. Any change to body after this line would no longer match the signature.
			String header = createHeader(body);

			// Header and body are joined with newlines inside the envelope, and the body text goes
			// in unchanged, so it is the same text that was digested.
			return "<soapenv:Envelope xmlns:soapenv=\"http://www.w3.org/2003/05/soap-envelope\">\n" + header + "\n" + body + "\n</soapenv:Envelope>";
		}

		public String getBody()
		{
			return body;
		}
		/// <summary>
		/// Writes the RegisterReceiptRequest body. XmlSerializer.attribute drops attributes whose
		/// value is null, so unset optional fields such as CustomerId simply disappear. The VAT
		/// fields are also tested with IsNullOrEmpty, so an empty string is dropped too rather than
		/// written as an empty attribute. No whitespace is written between elements.
		/// </summary>
		String createBodyReceipt(DataMessage msg)
		{
			StringBuilder b = new StringBuilder();
			XmlSerializer xmlSerializer = new XmlSerializer();
			using (StringWriter stringWriter = new StringWriter(b))
			{
			xmlSerializer.setOutput(stringWriter);
			xmlSerializer.startTag("soapenv:Body");
			// The body declares soapenv and wsu itself, so the string is well-formed XML on its
			// own; that standalone string is what makeSignedInfo passes to CreateDigestValue.
			xmlSerializer.attribute("xmlns:soapenv", "http://www.w3.org/2003/05/soap-envelope");
			xmlSerializer.attribute("xmlns:wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
			// Must equal the Reference URI in SignedInfo without its leading '#'.
			xmlSerializer.attribute("wsu:Id", idBody);
				xmlSerializer.startTag("ekasa:RegisterReceiptRequest");
				xmlSerializer.attribute("xmlns:ekasa", "http://financnasprava.sk/ekasa/schema/v2");
					xmlSerializer.startTag("ekasa:Header");
					xmlSerializer.attribute("Exception", msg.exception);
					xmlSerializer.attribute("RequestDate", msg.requestDate);
					xmlSerializer.attribute("SendingCount", msg.sendingCount.ToString());
					xmlSerializer.attribute("SwId", msg.swId);
					xmlSerializer.attribute("Uuid", msg.uuid);
					xmlSerializer.endTag("ekasa:Header");
					xmlSerializer.startTag("ekasa:ReceiptData");
					// ReceiptData attributes are written in alphabetical order of name, from
					// Amount through TaxFreeAmount.
					xmlSerializer.attribute("Amount", msg.amount);
					if (!String.IsNullOrEmpty(msg.basicVatAmount))
						xmlSerializer.attribute("BasicVatAmount", msg.basicVatAmount);
					xmlSerializer.attribute("CashRegisterCode", msg.cashRegisterCode);
					xmlSerializer.attribute("CreateDate", msg.createDate);
					xmlSerializer.attribute("CustomerId", msg.customerId);
					xmlSerializer.attribute("CustomerIdType", msg.customerIdType);
					xmlSerializer.attribute("Dic", msg.dic);
					xmlSerializer.attribute("IcDph", msg.icDph);
					xmlSerializer.attribute("Ico", msg.ico);
					xmlSerializer.attribute("InvoiceNumber", msg.invoiceNumber);
					xmlSerializer.attribute("IssueDate", msg.issueDate);
					xmlSerializer.attribute("Paragon", msg.paragon);
					xmlSerializer.attribute("ParagonNumber", msg.paragonNumber);
					xmlSerializer.attribute("ReceiptNumber", msg.receiptNumber);
					xmlSerializer.attribute("ReceiptType", msg.receiptType);
					if (!String.IsNullOrEmpty(msg.reducedVatAmount))
						xmlSerializer.attribute("ReducedVatAmount", msg.reducedVatAmount);
					xmlSerializer.attribute("ReferenceReceiptId", msg.referenceReceiptId);
					if (!String.IsNullOrEmpty(msg.taxBaseBasic))
						xmlSerializer.attribute("TaxBaseBasic", msg.taxBaseBasic);
					if (!String.IsNullOrEmpty(msg.taxBaseReduced))
						xmlSerializer.attribute("TaxBaseReduced", msg.taxBaseReduced);
					if (!String.IsNullOrEmpty(msg.taxFreeAmount))
						xmlSerializer.attribute("TaxFreeAmount", msg.taxFreeAmount);

					// Items are written only for PD and ND, the types for which checkValues
					// requires items. For UF, VK and VY checkValues has already rejected any
					// items. For other receipt types, items present in msg are not written.
					if ("PD".Equals(msg.receiptType) || "ND".Equals(msg.receiptType))
					{
					xmlSerializer.startTag("ekasa:Items");
					// Items are written in list order. A null or empty voucherNumber is omitted,
					// and other null item fields are dropped by attribute.
					foreach (var it in msg.items)
					{
						xmlSerializer.startTag("ekasa:Item");
						xmlSerializer.attribute("ItemType", it.itemType);
						xmlSerializer.attribute("Name", it.name);
						xmlSerializer.attribute("Price", it.price);
						xmlSerializer.attribute("Quantity", it.quantity);
						xmlSerializer.attribute("ReferenceReceiptId", it.referenceReceiptId);
						xmlSerializer.attribute("VatRate", it.vatRate);
						if (!String.IsNullOrEmpty(it.voucherNumber))
							xmlSerializer.attribute("VoucherNumber", it.voucherNumber);

						xmlSerializer.endTag("ekasa:Item");
					}
					xmlSerializer.endTag("ekasa:Items");
					}
				xmlSerializer.endTag("ekasa:ReceiptData");
				// The pkp and okp values go through text(), which calls Replace on them, so a null
				// code throws NullReferenceException here.
				xmlSerializer.startTag("ekasa:ValidationCode");
					xmlSerializer.startTag("ekasa:PKP");
					xmlSerializer.attribute("cipher", "RSA2048");
					xmlSerializer.attribute("digest", "SHA256");
					xmlSerializer.attribute("encoding", "base64");
					xmlSerializer.text(msg.pkp);
					xmlSerializer.endTag("ekasa:PKP");
					xmlSerializer.startTag("ekasa:OKP");
					xmlSerializer.attribute("digest", "SHA1");
					xmlSerializer.attribute("encoding", "base16");
					xmlSerializer.text(msg.okp);
					xmlSerializer.endTag("ekasa:OKP");
				xmlSerializer.endTag("ekasa:ValidationCode");
			xmlSerializer.endTag("ekasa:RegisterReceiptRequest");
			xmlSerializer.endTag("soapenv:Body");

			// Flushes before the writer is disposed; the result is read from the StringBuilder
			// after the using block.
			xmlSerializer.flush();
			}
			return b.ToString();
		}

		/// <summary>
		/// Writes the RegisterLocationRequest body. Its Header has no Exception attribute, and
		/// LocationData carries at most one of three location forms.
		/// </summary>
		String createBodyLocation(DataMessage msg)
		{
			StringBuilder b = new StringBuilder();
			XmlSerializer xmlSerializer = new XmlSerializer();
			using (StringWriter stringWriter = new StringWriter(b))
			{
				xmlSerializer.setOutput(stringWriter);
				xmlSerializer.startTag("soapenv:Body");
				xmlSerializer.attribute("xmlns:soapenv", "http://www.w3.org/2003/05/soap-envelope");
				xmlSerializer.attribute("xmlns:wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
				xmlSerializer.attribute("wsu:Id", idBody);
					xmlSerializer.startTag("ekasa:RegisterLocationRequest");
					xmlSerializer.attribute("xmlns:ekasa", "http://financnasprava.sk/ekasa/schema/v2");
					xmlSerializer.startTag("ekasa:Header");
					xmlSerializer.attribute("RequestDate", msg.requestDate);
					xmlSerializer.attribute("SendingCount", msg.sendingCount.ToString());
					xmlSerializer.attribute("SwId", msg.swId);
					xmlSerializer.attribute("Uuid", msg.uuid);
					xmlSerializer.endTag("ekasa:Header");
					xmlSerializer.startTag("ekasa:LocationData");
					xmlSerializer.attribute("CashRegisterCode", msg.cashRegisterCode);
					xmlSerializer.attribute("CreateDate", msg.createDate);
					xmlSerializer.attribute("Dic", msg.dic);
					xmlSerializer.startTag("ekasa:Location");

						// Precedence is address, then GPS, then free text: if both municipality
						// and axisX are set, only PhysicalAddress is written. If all three are
						// null, the Location element is written with nothing inside.
						if (msg.municipality != null)
						{
							xmlSerializer.startTag("ekasa:PhysicalAddress");
							xmlSerializer.attribute("BuildingNumber", msg.buildingNumber);
							xmlSerializer.attribute("Municipality", msg.municipality);
							xmlSerializer.attribute("PostalCode", msg.postalCode);
							xmlSerializer.attribute("PropertyRegistrationNumber", msg.propertyRegistrationNumber);
							xmlSerializer.attribute("StreetName", msg.streetName);
							xmlSerializer.endTag("ekasa:PhysicalAddress");
						}
						else if (msg.axisX != null)
						{
							xmlSerializer.startTag("ekasa:Gps");
							xmlSerializer.attribute("AxisX", msg.axisX);
							xmlSerializer.attribute("AxisY", msg.axisY);
							xmlSerializer.endTag("ekasa:Gps");
						}
						else if (msg.locationOther != null)
						{
							xmlSerializer.startTag("ekasa:Other");
							xmlSerializer.text(msg.locationOther);
							xmlSerializer.endTag("ekasa:Other");
						}
					xmlSerializer.endTag("ekasa:Location");
				xmlSerializer.endTag("ekasa:LocationData");
			xmlSerializer.endTag("ekasa:RegisterLocationRequest");
			xmlSerializer.endTag("soapenv:Body");
			xmlSerializer.flush();
			}
			return b.ToString();

		}

		/// <summary>
		/// Builds the WS-Security header in three steps: the token text from the key store, then
		/// SignedInfo over the body, then the signature value over that SignedInfo string. The same
		/// SignedInfo string is later embedded unchanged, so the text that was signed is the text
		/// that is sent.
		/// </summary>
		String createHeader(String body)
		{
			String sec = eKasaKeyStore.CreateSecToken();
			String signature = makeSignedInfo(body, idBody);
			String signatureValue = eKasaKeyStore.CreateSignatureValue(signature);
			
			XmlSerializer xmlSerializer = new XmlSerializer();
			StringBuilder b = new StringBuilder();
			using (StringWriter stringWriter = new StringWriter(b))
			{
				xmlSerializer.setOutput(stringWriter);
				xmlSerializer.startTag("soapenv:Header");
				xmlSerializer.startTag("wsse:Security");
				xmlSerializer.attribute("xmlns:wsse", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
				xmlSerializer.attribute("xmlns:wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
					xmlSerializer.startTag("wsse:BinarySecurityToken");
					xmlSerializer.attribute("EncodingType", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary");
					xmlSerializer.attribute("ValueType", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3");
					xmlSerializer.attribute("wsu:Id", idToken);
					xmlSerializer.text(sec);
					xmlSerializer.endTag("wsse:BinarySecurityToken");
					xmlSerializer.startTag("ds:Signature");
					xmlSerializer.attribute("Id", idSign);
					xmlSerializer.attribute("xmlns:ds", "http://www.w3.org/2000/09/xmldsig#");
					// Inserts SignedInfo without escaping and closes the Signature start tag, so
					// every Signature attribute must be added before this call. SignedInfo keeps
					// its own xmlns:ds declaration.
					xmlSerializer.xml(signature);
						xmlSerializer.startTag("ds:SignatureValue");
						xmlSerializer.text(signatureValue);
						xmlSerializer.endTag("ds:SignatureValue");
						xmlSerializer.startTag("ds:KeyInfo");
						xmlSerializer.attribute("Id", idKey);
							xmlSerializer.startTag("wsse:SecurityTokenReference");
							xmlSerializer.attribute("wsu:Id", idSec);
							xmlSerializer.startTag("wsse:Reference");
							// Points at the BinarySecurityToken above through its wsu:Id, which
							// identifies the certificate that verifies the signature.
							xmlSerializer.attribute("URI", "#" + idToken);
							xmlSerializer.attribute("ValueType", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3");
							xmlSerializer.endTag("wsse:Reference");
							xmlSerializer.endTag("wsse:SecurityTokenReference");
						xmlSerializer.endTag("ds:KeyInfo");
					xmlSerializer.endTag("ds:Signature");
				xmlSerializer.endTag("wsse:Security");
				xmlSerializer.endTag("soapenv:Header");
				xmlSerializer.flush();
				stringWriter.Close();
			}
			return b.ToString();
		}
		/// <summary>
		/// Returns a ds:SignedInfo element as text. It holds one Reference to the element whose
		/// wsu:Id equals id, and declares exclusive canonicalization, RSA-SHA256 signing and
		/// SHA-256 as the digest method for the value from CreateDigestValue.
		/// </summary>
		String makeSignedInfo(String body, String id)
		{
			StringBuilder b = new StringBuilder();
			XmlSerializer xmlSerializer = new XmlSerializer();
			using (StringWriter stringWriter = new StringWriter(b))
			{
			//Generate the digest value.
			String dv = PrireTiaKeyStore.CreateDigestValue(body);
			xmlSerializer.setOutput(stringWriter);
			xmlSerializer.startTag("ds:SignedInfo");

			xmlSerializer.attribute("xmlns:ds", "http://www.w3.org/2000/09/xmldsig#");
			xmlSerializer.attribute("xmlns:soapenv", "http://www.w3.org/2003/05/soap-envelope");
				xmlSerializer.startTag("ds:CanonicalizationMethod");
				xmlSerializer.attribute("Algorithm", "http://www.w3.org/2001/10/xml-exc-c14n#");
					xmlSerializer.startTag("ec:InclusiveNamespaces");
					xmlSerializer.attribute("xmlns:ec", "http://www.w3.org/2001/10/xml-exc-c14n#");
					// Under exclusive canonicalization, PrefixList soapenv keeps the soapenv
					// declaration written on SignedInfo even though no SignedInfo element uses
					// that prefix.
					xmlSerializer.attribute("PrefixList", "soapenv");
					xmlSerializer.endTag("ec:InclusiveNamespaces");
				xmlSerializer.endTag("ds:CanonicalizationMethod");
				xmlSerializer.startTag("ds:SignatureMethod");
				xmlSerializer.attribute("Algorithm", "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
				xmlSerializer.endTag("ds:SignatureMethod");
				xmlSerializer.startTag("ds:Reference");
				xmlSerializer.attribute("URI", "#" + id);
					xmlSerializer.startTag("ds:Transforms");
						xmlSerializer.startTag("ds:Transform");
						xmlSerializer.attribute("Algorithm", "http://www.w3.org/2001/10/xml-exc-c14n#");
						xmlSerializer.endTag("ds:Transform");
					xmlSerializer.endTag("ds:Transforms");
					xmlSerializer.startTag("ds:DigestMethod");
					xmlSerializer.attribute("Algorithm", "http://www.w3.org/2001/04/xmlenc#sha256");
					xmlSerializer.endTag("ds:DigestMethod");
					xmlSerializer.startTag("ds:DigestValue");
					xmlSerializer.text(dv);
					xmlSerializer.endTag("ds:DigestValue");
				xmlSerializer.endTag("ds:Reference");
			xmlSerializer.endTag("ds:SignedInfo");
			xmlSerializer.flush();
			}
			return b.ToString();
		}

        /// <summary>
        /// Parses with '.' as the decimal separator whatever the current culture, so "12.50" gives
        /// 12.5. A null value makes Double.Parse throw ArgumentNullException, and unparseable text
        /// throws FormatException. Neither is turned into the validation exception.
        /// </summary>
        private double ConvertToDouble(String val)
        {
            System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo{};
            nfi.NumberDecimalSeparator = ".";
            nfi.NumberGroupSeparator = String.Empty;
            return Double.Parse(val, nfi);
            }

        /// <summary>
        /// Throws PrireTiaWebClientValidateInputException on the first rule a message breaks and
        /// returns normally otherwise, changing nothing. The rules cover paired location fields and
        /// length limits. They also cover which receipt types allow paragon, customer id, invoice
        /// number, VAT breakdown and items. For each item they check price sign, reference id,
        /// name, price range and quantity.
        /// </summary>
        public void checkValues(DataMessage msg)
        {
            // Address fields are checked in both directions: a municipality requires a street, and
            // a street requires a municipality. Each is limited to 100 characters.
            if (msg.municipality != null)
            {
                if (msg.streetName == null || msg.streetName == String.Empty)
                {
                    throw new PrireTiaWebClientValidateInputException("Chýba povinný údaj: Názov ulice.");
                }
                if(msg.municipality.Length > 100)
                {
                    throw new PrireTiaWebClientValidateInputException("Názov obce môže obsahovat max 100 znakov.");
                }
            }
            if (msg.streetName != null)
            {
                if (msg.municipality == null || msg.municipality == String.Empty)
                {
                    throw new PrireTiaWebClientValidateInputException("Chýba povinný údaj: Názov obce.");
                }
                if (msg.streetName.Length > 100)
                {
                    throw new PrireTiaWebClientValidateInputException("Názov ulice môže obsahovat max 100 znakov.");
                }
            }
            // GPS coordinates follow the same pairing with a 20-character limit each. Only their
            // length is checked, not whether they are numbers.
            if (msg.axisX != null)
            {
                if (msg.axisY == null || msg.axisY == String.Empty)
                {
                    throw new PrireTiaWebClientValidateInputException("Chýba povinný údaj: GPS Y.");
                }
                if (msg.axisX.Length > 20)
                {
                    throw new PrireTiaWebClientValidateInputException("GPS X môže obsahovat nejvíce 20 znaků.");
                }
            }
            if (msg.axisY != null)
            {
                if (msg.axisX == null || msg.axisX == String.Empty)
                {
                    throw new PrireTiaWebClientValidateInputException("Chýba povinný údaj: GPS X.");
                }
                if (msg.axisY.Length > 20)
                {
                    throw new PrireTiaWebClientValidateInputException("GPS Y môže obsahovat nejvíce 20 znaků.");
                }
            }
            // paragonNumber and invoiceNumber are limited by Length only; their content is not
            // checked here.
            if (msg.paragonNumber != null)
            {
                if (msg.paragonNumber.Length > 10)
                {
                    throw new PrireTiaWebClientValidateInputException("Číslo paragonu môže obsahovat max 10 číslic.");
                }
            }
            if (msg.invoiceNumber != null)
            {
                if (msg.invoiceNumber.Length > 50)
                {
                    throw new PrireTiaWebClientValidateInputException("Číslo faktury môže obsahovať najviac 50 znakov.");
                }
            }


            // paragon is compared with the exact string "true", so "True" does not trigger this
            // rule.
            if("true".Equals(msg.paragon))
            {
                if("ND".Equals(msg.receiptType)
                    || "VK".Equals(msg.receiptType)
                    || "VY".Equals(msg.receiptType))
                {
                    throw new PrireTiaWebClientValidateInputException("Paragón nie je možné zaevidovať pre typ dokladu: Neplatný doklad, Vklad, Výber.");
                }
            }

            // Only customerId is tested here; a customerIdType set on its own passes.
            if(msg.customerId != null)
            {
                if ("ND".Equals(msg.receiptType)
                    || "VK".Equals(msg.receiptType)
                    || "VY".Equals(msg.receiptType))
                {
                    throw new PrireTiaWebClientValidateInputException("ID kupujúceho a Typ ID kupujúceho nesmú byť vyplnené pre typ dokladu: Neplatný doklad, Vklad, Výber.");
                }
            }
            // The range is inclusive: -10000000 and 10000000 pass, while 10000000.01 throws.
            if (msg.amount != null)
            {                
                double amount = ConvertToDouble(msg.amount);
                if (amount < -10000000 || amount > 10000000)
                {
                    throw new PrireTiaWebClientValidateInputException("Suma " + msg.amount + " je mimo povolený rozsah -10000000 až 10000000.");
                }
            }
            // UF and invoiceNumber go together. UF without an invoice number throws, and any other
            // type, including a null receiptType, throws if one is given.
            if (msg.receiptType == "UF")
            {//Ak Typ dokladu (ReceiptType) má hodnotu ‘UF’, tak povinne uveďte Číslo faktúry/Variabilný symbol/Oznacenie platby (InvoiceNumber)
                if (String.IsNullOrEmpty(msg.invoiceNumber))
                {
                    throw new PrireTiaWebClientValidateInputException("112 Číslo faktúry musí byť vyplnené pre typ dokladu: Úhrada faktúry.");
                }
            }
            else//Číslo faktúry/Variabilný symbol/Oznacenie platby (InvoiceNumber) vyplňte len pre UF...
            {
                if (!String.IsNullOrEmpty(msg.invoiceNumber))
                {
                    throw new PrireTiaWebClientValidateInputException("115 Číslo faktúry nesmie byť vyplnené pre typ dokladu: Pokladničný doklad, Neplatný doklad, Vklad, Výber.");
                }
            }
            // Any non-empty VAT breakdown field, or a non-empty item list, rejects UF, VK and VY.
            // A null or empty item list passes.
            if (msg.receiptType == "UF" || msg.receiptType == "VK" || msg.receiptType == "VY")
            {//...nevypĺňajte Rozpis DPH... ...a ani Položka...
                if (!String.IsNullOrEmpty(msg.taxBaseBasic) || !String.IsNullOrEmpty(msg.taxBaseReduced) || !String.IsNullOrEmpty(msg.taxFreeAmount) || !String.IsNullOrEmpty(msg.basicVatAmount) || !String.IsNullOrEmpty(msg.reducedVatAmount))
                {
                    throw new PrireTiaWebClientValidateInputException("113 Rozpis DPH nesmie byt vyplnené pre typ dokladu: Úhrada faktúry, Vklad, Výber.");
                }
                if (msg.items != null && msg.items.Count > 0)
                {
                    throw new PrireTiaWebClientValidateInputException("114 Typ dokladu: Úhrada faktúry, Vklad, Výber nesmie obsahovať položky.");
                }
            }
            // PD and ND need at least one item. Each item's type picks the price-sign rule and
            // whether referenceReceiptId is required (V, O) or forbidden (K, Z, VO, OZ, VP). An
            // unknown type, including null, reaches default and throws.
            if ("PD".Equals(msg.receiptType) || "ND".Equals(msg.receiptType))
            {//Ak Typ dokladu (ReceiptType) je ‘PD’ (pokladničný doklad) alebo ‘ND’ tak vyplňte Položky
                if (msg.items == null || msg.items.Count == 0)
                {
                    throw new PrireTiaWebClientValidateInputException("116 Typ dokladu: Pokladničný doklad, Neplatný doklad musí obsahovať položky.");
                }
                foreach (ReceiptItem it in msg.items)
                {
                    switch (it.itemType)
                    {
                        // K allows zero and positive prices, while Z, VO and V allow zero and
                        // negative prices. O, OZ and VP have no sign rule. Example: a Z item
                        // priced "-3.50" passes, and one priced "3.50" throws.
                        case "K":
                        if (ConvertToDouble(it.price) < 0)
                            {
                            throw new PrireTiaWebClientValidateInputException("Položka typu KLADNÁ nesmie mať zápornú cenu.");
                        }
                            if (!String.IsNullOrEmpty(it.referenceReceiptId))
                            {
                            throw new PrireTiaWebClientValidateInputException("118 Pre typ položky: Kladná, Vrátené obaly, Zľava, Odpočítaná záloha, Výmena poukazu nesmie byť vyplnené Referenčné číslo dokladu");
                        }
                        break;
                        case "Z":
                        if (ConvertToDouble(it.price) > 0)
                            {
                            throw new PrireTiaWebClientValidateInputException("Položka typu ZÁPORNÁ musí mať zápornú cenu.");
                        }
                            if (!String.IsNullOrEmpty(it.referenceReceiptId))
                            {
                            throw new PrireTiaWebClientValidateInputException("118 Pre typ položky: Kladná, Vrátené obaly, Zľava, Odpočítaná záloha, Výmena poukazu nesmie byť vyplnené Referenčné číslo dokladu");
                        }
                        break;
                        case "VO":
                        if (ConvertToDouble(it.price) > 0)
                            {
                            throw new PrireTiaWebClientValidateInputException("Položka typu VRÁTENÉ OBALY musí mať zápornú cenu.");
                        }
                            if (!String.IsNullOrEmpty(it.referenceReceiptId))
                            {
                            throw new PrireTiaWebClientValidateInputException("118 Pre typ položky: Kladná, Vrátené obaly, Zľava, Odpočítaná záloha, Výmena poukazu nesmie byť vyplnené Referenčné číslo dokladu");
                        }
                        break;
                        case "V":
                        if (ConvertToDouble(it.price) > 0)
                            {
                            throw new PrireTiaWebClientValidateInputException("Položka typu VRÁTENÉ musí mať zápornú cenu.");
                        }
                            if (String.IsNullOrEmpty(it.referenceReceiptId))
                            {
                            throw new PrireTiaWebClientValidateInputException("117 Pre typ položky: Vrátená, Opravná musí byť vyplnené Referenčné číslo dokladu, ku ktorému sa vrátenie, oprava vzťahuje.");
                        }
                        break;
                        case "O":
                        if (String.IsNullOrEmpty(it.referenceReceiptId))
                            {
                            throw new PrireTiaWebClientValidateInputException("117 Pre typ položky: Vrátená, Opravná musí byť vyplnené Referenčné číslo dokladu, ku ktorému sa vrátenie, oprava vzťahuje.");
                        }
                        break;
                        case "OZ":
                        if (!String.IsNullOrEmpty(it.referenceReceiptId))
                            {
                            throw new PrireTiaWebClientValidateInputException("118 Pre typ položky: Kladná, Vrátené obaly, Zľava, Odpočítaná záloha, Výmena poukazu nesmie byť vyplnené Referenčné číslo dokladu");
                        }
                        break;
                        case "VP":
                        if (!String.IsNullOrEmpty(it.referenceReceiptId))
                            {
                            throw new PrireTiaWebClientValidateInputException("118 Pre typ položky: Kladná, Vrátené obaly, Zľava, Odpočítaná záloha, Výmena poukazu nesmie byť vyplnené Referenčné číslo dokladu");
                        }
                        break;
                        default:
                            throw new PrireTiaWebClientValidateInputException("Typ položky " + it.itemType + " nie je platný.");
                    }

                    //Cena bez DPH v položke môže byť od -10000000 do 10000000;
                    Double price = ConvertToDouble(it.price);

                    // Bounds are inclusive. This check covers every item type, including O, OZ and
                    // VP, which had no sign rule.
                    if (price < -10000000 || price > 10000000)
                        {
                        throw new PrireTiaWebClientValidateInputException("Cena položky " + it.price + " je mimo povolený rozsah -10000000 až 10000000.");
                    }
                    // The name must be non-empty and at most 255 characters, counted as UTF-16
                    // chars.
                    if (it.name == null || it.name == String.Empty)
                    {
                        throw new PrireTiaWebClientValidateInputException("Meno položky nemôže byť prázdne.");
                    }
                    if (it.name.Length > 255)
                    {
                        throw new PrireTiaWebClientValidateInputException("Meno položky môže obsahovat max 255 znakov.");
                    }
                    // Quantity may be zero but not negative; a null quantity makes the parse throw
                    // ArgumentNullException.
                    Double quantity = ConvertToDouble(it.quantity);
                    if (quantity < 0 || quantity > 10000000)
                    {
                        throw new PrireTiaWebClientValidateInputException("Množstvo " + quantity.ToString() + " je mimo povolený rozsah 0 až 10000000.");
                    }
                }
            }
        }
    }
}
