/*
 * Parses a SOAP response into fields read through getters, and can check its XML signature.
 * parseXml keeps the raw text, cuts out the env:Body fragment and scans elements by local name,
 * ignoring prefixes. It stores the header ids, receipt id, fault code, text, description,
 * validation errors and embedded certificate. Validate must follow parseXml, since it reads the
 * saved text and certificate. Response code, data and error message are set only from outside.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;


namespace PrireTia.WebClient
{
	public class ResponseMessage
	{
		private String processDate;
		private String requestUuid;
		private String uuid;
		private String receiptId;
		private String bodyId;
		private String ekasaErrorCode;
		private String text;
		private String description;
		private String body;
		
		private int responseCode;
		private String responseData;
		
		private String responseErrorMessage;



		private List<String> validationErrors = new List<string>();

		public ResponseMessage()
		{
		}

		public ResponseMessage(String xml)
		{
			parseXml(xml);
		}

		private String xmlContent = string.Empty;
		private String binarySecurityToken = string.Empty;

		public void parseXml(string xml)
		{
			try
			{
				xmlContent = xml;
				// cutBody works on the raw string before parsing, so body is set even if the XML
				// parse later throws.
				cutBody(xml);
				using (var reader = new StringReader(xml))
				{
					using (var xmlReader = new XmlTextReader(reader))
					{
						xmlReader.WhitespaceHandling = WhitespaceHandling.None;
						while (xmlReader.Read())
						{
							if (xmlReader.NodeType == XmlNodeType.Element)
							{
								// Matching uses the local name only, and later elements overwrite
								// earlier ones. With several Header or Body elements, the last
								// one's attributes win, or null if it lacks them.
								switch (xmlReader.LocalName)
								{
									case "Header":
										{
											processDate = xmlReader.GetAttribute("ProcessDate");
											requestUuid = xmlReader.GetAttribute("RequestUuid");
											uuid = xmlReader.GetAttribute("Uuid");
											break;
										}
									case "ReceiptData":
										{
											receiptId = xmlReader.GetAttribute("Id");
											break;
										}
									case "Body":
										{
											bodyId = xmlReader.GetAttribute("Id");
											break;
										}
									case "Fault":
										{
											// Falls back to an attribute literally named
											// ek:EkasaErrorCode when the unprefixed one is absent.
											ekasaErrorCode = xmlReader.GetAttribute("EkasaErrorCode") ?? xmlReader.GetAttribute("ek:EkasaErrorCode");
											break;
										}
									case "Text":
										{
											// Read() moves to the next node, normally the
											// element's text. For an empty element, the next
											// node's Value, often empty, is stored instead.
											xmlReader.Read();
											text = xmlReader.Value;
											break;
										}
									case "Description":
										{
											xmlReader.Read();
											description = xmlReader.Value;
											break;
										}
									case "ValidationError":
										{
											xmlReader.Read();
											validationErrors.Add(xmlReader.Value);
											break;
										}
									case "BinarySecurityToken":
										{
											xmlReader.Read();
											binarySecurityToken = xmlReader.Value;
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
				// Any failure, including a null xml, becomes an OutputParseError that carries the
				// raw response as Content.
				throw new PrireTiaWebClientException(PrireTiaErrorCode.WebClient.OutputParseError, e.Message, e, xml);
			}
		}

        public bool Validate()
        {
            try
            {
                XmlDocument XDoc = new XmlDocument
                {
                    PreserveWhitespace = true
                };

                // PreserveWhitespace keeps the text exactly as received, which signature checking
                // over the signed elements depends on.
                XDoc.LoadXml(xmlContent);

                var cert = new X509Certificate2(Convert.FromBase64String(binarySecurityToken));

                // Finds only elements written with the ds prefix, and only the first is checked.
                // If there is none, LoadXml receives null and fails, so Validate returns false.
                XmlNodeList nodeList = XDoc.GetElementsByTagName("ds:Signature");

                SignedXml signedXml = new SignedXml(XDoc);

                signedXml.LoadXml((XmlElement)nodeList[0]);
                // The certificate must chain to a trusted root, so a self-made one does not pass.
                return signedXml.CheckSignature(cert, false);
            }
            catch (Exception)
            {
                return false;
            }
        }

		private void cutBody(String xml)
		{
			int indexStart = xml.IndexOf("<env:Body");
			int indexEnd = xml.IndexOf("</env:Body>");
			if (indexStart != -1 && indexEnd != -1)
				body = xml.Substring(indexStart, indexEnd - indexStart + 11);
		}


		public String getReceiptId()
		{
				return receiptId;
		}

		public String getDescription()
		{
			return description;
		}

		public String getText()
		{
			return text;
		}

		public String getEkasaErrorCode()
		{
			return ekasaErrorCode;
		}

		public String getBody()
		{
			return body;
		}
		public int getResponseCode()
		{
			return responseCode;
		}

		public void setResponseCode(int responseCode)
		{
			this.responseCode = responseCode;
		}

		public String getResponseData()
		{
			return responseData;
		}

		public void setResponseData(String responseData)
		{
			this.responseData = responseData;
		}

		public List<String> getValidationErrors()
		{
			return validationErrors;
		}

		public String getResponseErrorMessage()
		{
			return responseErrorMessage;
		}

		public void setResponseErrorMessage(String responseErrorMessage)
		{
			this.responseErrorMessage = responseErrorMessage;
		}
	}
}
