/*
 * Holds the authentication certificate and private key used to sign receipt data, and computes
 * values derived from them. LoadFromXml deserializes an AuthData element whose Data holds the
 * certificate with its key in base64. parseCert then opens it with the password, picks the chain
 * element that has a private key, and copies that key into a fresh RSA provider. It also reads the
 * DIC, cash register code and expiry from the certificate. The signing methods use the copied key,
 * while the static hash helpers need no certificate.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace PrireTia.WebClient
{
    [XmlRoot(ElementName = "AuthData", Namespace = "http://financnasprava.sk/ekasa/udaje/schema/v2")]
    public class PrireTiaKeyStore
    {
        /// <summary>
        /// _key stays null after the parameterless constructor until parseCert runs. SHA256withRSA,
        /// ComputePKP and CreateSignatureValue therefore need LoadFromXml or the certificate
        /// constructor first.
        /// </summary>
        private RSACryptoServiceProvider _key = null;
        private X509Certificate2 _x509Cer = null;

        public PrireTiaKeyStore()
        {
            // Prazdny konstruktor
        }

        /// <summary>
        /// KeyStoreType, Data and CertificateAlias are settable, so XmlSerializer fills them from
        /// the AuthData element. DIC, CashRegisterCode, ExpirationDate and Certificate are
        /// get-only, which XmlSerializer skips.
        /// </summary>
        public string KeyStoreType { get; set; }
		public string Data { get; set; }
        public string CertificateAlias { get; set; }
        private string _dic = String.Empty;
        public string DIC
        {
            get
            {
                return _dic;
            }
        }
        private string _cashRegisterCode = String.Empty;
        public string CashRegisterCode
        {
            get
            {
                return _cashRegisterCode;
            }
        }
        private DateTime _expirationDate = DateTime.MinValue;
        public DateTime ExpirationDate
        {
            get
            {
                return _expirationDate;
            }
        }

        private void parseCert(string password)
        {
            // Data is base64. The bytes are opened with the password and marked Exportable, which
            // ExportParameters(true) below needs in order to read the private key.
            _x509Cer = new X509Certificate2(Convert.FromBase64String(Data), password, X509KeyStorageFlags.Exportable);
            X509Chain chain = new X509Chain();
            // Expired or not-yet-valid certificates still build a chain. The loop keeps the first
            // element that has a private key; if none has one, _x509Cer stays the certificate
            // loaded from Data.
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid;
            chain.Build(_x509Cer);
            X509ChainElementEnumerator enumerator = chain.ChainElements.GetEnumerator();
            while (enumerator.MoveNext())
            {
                X509ChainElement current = enumerator.Current;
                if (current.Certificate.HasPrivateKey)
                {
                    _x509Cer = current.Certificate;
                    break;
                }
            }
            // Copies the private RSA parameters into a new provider created with the Enhanced RSA
            // and AES provider name. SHA256withRSA signs with this copy, not with the
            // certificate's own key object.
            RSAParameters rsaParameters = ((RSACryptoServiceProvider)_x509Cer.PrivateKey).ExportParameters(true);
            CspParameters cspParameters = new CspParameters();
            cspParameters.ProviderName = "Microsoft Enhanced RSA and AES Cryptographic Provider";
            _key = new RSACryptoServiceProvider(cspParameters);
            _key.ImportParameters(rsaParameters);
            // DIC is the 10 characters after =VATSK- in the subject, so =VATSK-1234567890 gives
            // 1234567890. If fewer than 10 characters remain, Substring throws, and LoadFromXml
            // reports that as its parse error.
            _dic = _x509Cer.SubjectName.Name.Substring(_x509Cer.SubjectName.Name.IndexOf("=VATSK-") + 7);
            _dic = _dic.Substring(0, 10);
            try
            {
                // 12 is the length of " POKLADNICA "; the code runs up to the next comma or to the
                // end of the subject. A subject without the marker throws here.
                int marker = _x509Cer.SubjectName.Name.IndexOf(" POKLADNICA ");
                if (marker == -1)
                {
                    throw new FormatException("No cash register code in the certificate subject");
                }
                _cashRegisterCode = _x509Cer.SubjectName.Name.Substring(marker + 12);
                // Example: a subject containing " POKLADNICA 12345, O=x" yields 12345.
                int pos = _cashRegisterCode.IndexOf(',');
                if (pos != -1)
                {
                    _cashRegisterCode = _cashRegisterCode.Substring(0, pos);
                }
            }
            catch (Exception)
            {
                // Reached when the subject has no " POKLADNICA " marker; the friendly name is used
                // instead.
                _cashRegisterCode = _x509Cer.FriendlyName;
            }
            // GetExpirationDateString returns local time in the current culture's format, and
            // DateTime.Parse reads it back with the same culture.
            _expirationDate = DateTime.Parse(_x509Cer.GetExpirationDateString());
        }

        public static PrireTiaKeyStore LoadFromXmlFile(string path, string password)
        {
            return LoadFromXml(File.ReadAllText(path), password);
        }

        /// <summary>
        /// Any failure in deserializing or in parseCert, including a wrong password, surfaces only
        /// as PrireTiaException 1000.
        /// </summary>
        public static PrireTiaKeyStore LoadFromXml(string xmlData, string password)
        {
            PrireTiaKeyStore keyStore = null;
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(PrireTiaKeyStore));
            using (StringReader reader = new StringReader(xmlData))
            {
                try
                {
                    // Deserialize needs the root element AuthData in the namespace declared on the
                    // class. parseCert must follow, because it fills the key and the get-only
                    // fields.
                    keyStore = (PrireTiaKeyStore)serializer.Deserialize(reader);
                    keyStore.parseCert(password);
                    reader.Close();
                }
                catch (Exception)
                {
                    throw new PrireTiaException((int)PrireTiaErrorCode.WebClient.InputParseError, "Nesprávny tvar súboru s autentifikačnými údajmi alebo nesprávne heslo/DPK.");
                }
            }
            return keyStore;
        }

        public X509Certificate2 Certificate
        {
            get
            {
                return _x509Cer;
            }
        }

        /// <summary>
        /// Uses the given certificate as it is, with no chain search. DIC and CashRegisterCode stay
        /// empty and ExpirationDate stays DateTime.MinValue. The certificate must carry an RSA
        /// private key that can be cast to RSACryptoServiceProvider, or the cast throws.
        /// </summary>
        public PrireTiaKeyStore(X509Certificate2 cert)
        {
            _x509Cer = cert;
            RSAParameters rsaParameters = ((RSACryptoServiceProvider)_x509Cer.PrivateKey).ExportParameters(true);
            CspParameters cspParameters = new CspParameters();
            cspParameters.ProviderName = "Microsoft Enhanced RSA and AES Cryptographic Provider";
            _key = new RSACryptoServiceProvider(cspParameters);
            _key.ImportParameters(rsaParameters);
        }

        /// <summary>
        /// The result is the base64 RSA signature over the SHA-256 hash of the UTF-8 bytes of
        /// dataToBeSigned, produced by SHA256withRSA.
        /// </summary>
        public string ComputePKP(string dataToBeSigned)
        {
            byte[] byteSignature = null;
            if (!String.IsNullOrEmpty(dataToBeSigned))
            {
                byteSignature = SHA256withRSA(dataToBeSigned);
            }
            return Convert.ToBase64String(byteSignature);
        }

        public string ComputeOKP(string base64pkpstring)
        {
            return ComputeOKP(Convert.FromBase64String(base64pkpstring));
        }

        // Vypocita OKP = cislo, ktore sa vyskytne v QR kode.
        public string ComputeOKP(byte[] pkpdata)
        {
            // SHA-1 gives 20 bytes, which is 40 hex digits, and formatOKP splits them into five
            // groups of eight.
            SHA1Managed sha1 = new SHA1Managed();
            return formatOKP(sha1.ComputeHash(pkpdata));
        }

        public string CreateSecToken()
        {
            // Base64 of the DER bytes of the selected certificate; the private key is not
            // included.
            return Convert.ToBase64String(Certificate.RawData);
        }

        public byte[] SHA256withRSA(string data)
        {
            // The hash is computed here, and the formatter signs it as a SHA256 digest with PKCS#1
            // v1.5 padding. That padding is deterministic, so the same input always gives the same
            // signature.
            byte[] dataHash = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(data));
            RSAPKCS1SignatureFormatter formatter = new RSAPKCS1SignatureFormatter(_key);
            formatter.SetHashAlgorithm("SHA256");
            return formatter.CreateSignature(dataHash);
        }

        public string SHA256withRSAbase64(string data)
        {
            return Convert.ToBase64String(SHA256withRSA(data));
        }

        public string CreateSignatureValue(string signatureData)
        {
            return SHA256withRSAbase64(signatureData);
        }

        public static string CreateDigestValue(string str)
        {
            // Base64 of the SHA-256 hash of the UTF-8 bytes; a 32-byte hash always gives 44
            // characters.
            SHA256Managed sha256 = new SHA256Managed();
            return Convert.ToBase64String(sha256.ComputeHash(Encoding.UTF8.GetBytes(str)));
        }

        public static string ComputeSWID(string data)
        {
            SHA1Managed sha1 = new SHA1Managed();
            // Lowercase hex of the SHA-1 hash of the UTF-8 bytes, always 40 characters.
            return byte2hex(sha1.ComputeHash(Encoding.UTF8.GetBytes(data)));
        }

        private static string formatOKP(byte[] okpdata)
        {
            // Example: 00112233445566778899aabbccddeeff01234567 becomes
            // 00112233-44556677-8899aabb-ccddeeff-01234567. The pattern needs exactly 40 lowercase
            // hex digits; a string of any other length is returned unchanged, without dashes.
            System.Text.RegularExpressions.Regex rex = new System.Text.RegularExpressions.Regex("^([0-9a-f]{8})([0-9a-f]{8})([0-9a-f]{8})([0-9a-f]{8})([0-9a-f]{8})$");
            return rex.Replace(byte2hex(okpdata).ToLower(), "$1-$2-$3-$4-$5");
        }

        public static string byte2hex(byte[] data)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                // x2 writes each byte as two lowercase digits, so 0x0A becomes 0a and the string
                // is twice as long as the array.
                sb.Append(String.Format("{0:x2}", data[i]));
            }
            return sb.ToString();
        }
    }
}
