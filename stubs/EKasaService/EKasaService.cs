// eKasa service stand-in (the tax administration's server can't be had here): a small HTTP server
// on 127.0.0.1 that takes the driver's SOAP 1.2 requests, checks the WS-Security signature with the
// certificate in BinarySecurityToken, the DIC against that certificate and, for receipts, the PKP
// and OKP against the receipt fields. It registers each receipt under a new id and answers with a
// body signed by its own test certificate (service.p12); a request that fails a check gets
// HTTP 400 with a SOAP Fault.
// Usage: mono EKasaService.exe PORT
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

internal static class EKasaService
{
    private const string Soap = "http://www.w3.org/2003/05/soap-envelope";
    private const string Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
    private const string Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
    private const string Ds = "http://www.w3.org/2000/09/xmldsig#";
    private const string Ekasa = "http://financnasprava.sk/ekasa/schema/v2";
    private static X509Certificate2 serviceCertificate;

    private static void Main(string[] args)
    {
        string p12 = Path.Combine(Path.GetDirectoryName(typeof(EKasaService).Assembly.Location), "service.p12");
        serviceCertificate = new X509Certificate2(p12, "stand-in", X509KeyStorageFlags.Exportable);
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
        listener.Start();
        Console.WriteLine("listening on port " + args[0]);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string request = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string response;
            try
            {
                response = Register(request);
                context.Response.StatusCode = 200;
            }
            catch (RejectedException e)
            {
                response = Fault(e.Code, e.Message, e.Detail);
                context.Response.StatusCode = 400;
            }
            catch (Exception e)
            {
                response = Fault("-2", "Nesprávny formát správy", e.Message);
                context.Response.StatusCode = 400;
            }
            Console.WriteLine(context.Response.StatusCode);
            byte[] bytes = Encoding.UTF8.GetBytes(response);
            context.Response.ContentType = "application/soap+xml; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    private static string Register(string request)
    {
        XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
        doc.LoadXml(request);
        XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
        ns.AddNamespace("wsse", Wsse);
        ns.AddNamespace("ds", Ds);
        ns.AddNamespace("ekasa", Ekasa);
        X509Certificate2 certificate = new X509Certificate2(Convert.FromBase64String(doc.SelectSingleNode("//wsse:BinarySecurityToken", ns).InnerText));

        WsSecuritySignedXml signedXml = new WsSecuritySignedXml(doc);
        signedXml.LoadXml((XmlElement)doc.SelectSingleNode("//ds:Signature", ns));
        if (!signedXml.CheckSignature(certificate, true))
            throw new RejectedException("-2", "Neplatný podpis správy", "Signature");

        XmlElement header = (XmlElement)doc.SelectSingleNode("//ekasa:Header", ns);
        XmlElement data = (XmlElement)doc.SelectSingleNode("//ekasa:ReceiptData | //ekasa:LocationData", ns);
        string subject = certificate.Subject;
        string dic = data.GetAttribute("Dic");
        if (!subject.Contains("VATSK-" + dic + " "))
            throw new RejectedException("-3", "DIČ sa nezhoduje s certifikátom", "Dic");

        string receiptId = null;
        if (data.LocalName == "ReceiptData")
        {
            string pkp = doc.SelectSingleNode("//ekasa:PKP", ns).InnerText;
            string okp = doc.SelectSingleNode("//ekasa:OKP", ns).InnerText;
            string fields = string.Join("|", dic, data.GetAttribute("CashRegisterCode"), data.GetAttribute("ReceiptType"),
                data.GetAttribute("ReceiptNumber"), data.GetAttribute("CreateDate"), data.GetAttribute("Amount"));
            byte[] pkpBytes = Convert.FromBase64String(pkp);
            using (RSA key = certificate.GetRSAPublicKey())
                if (!key.VerifyData(Encoding.UTF8.GetBytes(fields), pkpBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                    throw new RejectedException("-4", "PKP nezodpovedá údajom dokladu", "PKP");
            string hash = BitConverter.ToString(SHA1.Create().ComputeHash(pkpBytes)).Replace("-", "").ToLowerInvariant();
            if (okp != string.Join("-", hash.Substring(0, 8), hash.Substring(8, 8), hash.Substring(16, 8), hash.Substring(24, 8), hash.Substring(32, 8)))
                throw new RejectedException("-5", "OKP nezodpovedá PKP", "OKP");
            receiptId = "O-" + Guid.NewGuid().ToString("N").ToUpperInvariant();
        }

        string name = data.LocalName == "ReceiptData" ? "RegisterReceiptResponse" : "RegisterLocationResponse";
        string inner = "<ekasa:" + name + " xmlns:ekasa=\"" + Ekasa + "\"><ekasa:Header ProcessDate=\"" + DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz")
            + "\" RequestUuid=\"" + header.GetAttribute("Uuid") + "\" Uuid=\"" + Guid.NewGuid() + "\"></ekasa:Header>"
            + (receiptId == null ? "" : "<ekasa:ReceiptData Id=\"" + receiptId + "\"></ekasa:ReceiptData>") + "</ekasa:" + name + ">";
        return Signed(inner);
    }

    /// <summary>
    /// The answer's body with an exclusive-c14n, RSA-SHA256 signature over it in the header.
    /// </summary>
    private static string Signed(string inner)
    {
        string bodyId = "id-" + Guid.NewGuid();
        string digest = Convert.ToBase64String(SHA256.Create().ComputeHash(Canonical("<env:Body xmlns:env=\"" + Soap + "\" Id=\"" + bodyId + "\">" + inner + "</env:Body>")));
        const string c14n = "http://www.w3.org/2001/10/xml-exc-c14n#";
        string signedInfo = "<ds:SignedInfo xmlns:ds=\"" + Ds + "\"><ds:CanonicalizationMethod Algorithm=\"" + c14n + "\"></ds:CanonicalizationMethod>"
            + "<ds:SignatureMethod Algorithm=\"http://www.w3.org/2001/04/xmldsig-more#rsa-sha256\"></ds:SignatureMethod><ds:Reference URI=\"#" + bodyId + "\">"
            + "<ds:Transforms><ds:Transform Algorithm=\"" + c14n + "\"></ds:Transform></ds:Transforms><ds:DigestMethod Algorithm=\"http://www.w3.org/2001/04/xmlenc#sha256\"></ds:DigestMethod>"
            + "<ds:DigestValue>" + digest + "</ds:DigestValue></ds:Reference></ds:SignedInfo>";
        string signature;
        using (RSA key = serviceCertificate.GetRSAPrivateKey())
            signature = Convert.ToBase64String(key.SignData(Canonical(signedInfo), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        return "<env:Envelope xmlns:env=\"" + Soap + "\"><env:Header><wsse:Security xmlns:wsse=\"" + Wsse + "\" xmlns:wsu=\"" + Wsu + "\">"
            + "<wsse:BinarySecurityToken>" + Convert.ToBase64String(serviceCertificate.RawData) + "</wsse:BinarySecurityToken>"
            + "<ds:Signature xmlns:ds=\"" + Ds + "\">" + signedInfo + "<ds:SignatureValue>" + signature + "</ds:SignatureValue></ds:Signature>"
            + "</wsse:Security></env:Header><env:Body Id=\"" + bodyId + "\">" + inner + "</env:Body></env:Envelope>";
    }

    private static byte[] Canonical(string xml)
    {
        XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
        doc.LoadXml(xml);
        XmlDsigExcC14NTransform transform = new XmlDsigExcC14NTransform();
        transform.LoadInput(doc);
        return ((MemoryStream)transform.GetOutput(typeof(Stream))).ToArray();
    }

    private static string Fault(string code, string text, string detail)
    {
        return "<env:Envelope xmlns:env=\"" + Soap + "\"><env:Body><env:Fault EkasaErrorCode=\"" + code + "\"><env:Code><env:Value>env:Sender</env:Value></env:Code>"
            + "<env:Reason><env:Text xml:lang=\"sk\">" + System.Security.SecurityElement.Escape(text) + "</env:Text></env:Reason><env:Detail><ValidationError>" + System.Security.SecurityElement.Escape(detail)
            + "</ValidationError></env:Detail></env:Fault></env:Body></env:Envelope>";
    }

    /// <summary>
    /// Finds the signed body by its wsu:Id as well as by a plain Id.
    /// </summary>
    private class WsSecuritySignedXml : SignedXml
    {
        public WsSecuritySignedXml(XmlDocument doc) : base(doc) { }

        public override XmlElement GetIdElement(XmlDocument doc, string id)
        {
            return base.GetIdElement(doc, id) ?? (XmlElement)doc.SelectSingleNode("//*[@*[local-name()='Id' and namespace-uri()='" + Wsu + "']='" + id + "']");
        }
    }

    private class RejectedException : Exception
    {
        public RejectedException(string code, string message, string detail) : base(message)
        {
            Code = code;
            Detail = detail;
        }

        public string Code { get; private set; }
        public string Detail { get; private set; }
    }
}
