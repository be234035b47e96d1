/*
 * Sends a receipt built from the example files to the service process that StandIns starts, then
 * checks the signature of its answer. The signature validates only while the service's certificate
 * sits in the current user's root store. Once the receipt id in the answer is altered, it no
 * longer validates.
 */
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using PrireTia.WebClient;
using Xunit;

namespace PrireTia.Tests
{
    public class ResponseMessageTests
    {
        [Fact]
        public void SignatureOfTheServiceAnswerIsChecked()
        {
            using (StandIns s = new StandIns())
            {
                DataMessage receipt = new DataMessage(File.ReadAllText(TestData.Example("receipt_PD.xml")));
                receipt.SetIdentityData(new IdentityData(File.ReadAllText(TestData.Example("identity.xml"))));
                receipt.receiptNumber = "1";
                MessageCreator creator = new MessageCreator();
                creator.setKeyStore(PrireTiaKeyStore.LoadFromXmlFile(TestData.Example("auth.xml"), StandIns.Password));
                string answer;
                using (System.Net.WebClient web = new System.Net.WebClient { Encoding = Encoding.UTF8 })
                {
                    web.Headers[HttpRequestHeader.ContentType] = "application/soap+xml; charset=utf-8";
                    // The SOAP 1.2 content type is set before upload, and the whole response body
                    // comes back as one UTF-8 string.
                    answer = web.UploadString("http://127.0.0.1:" + s.Port + "/", creator.createXml(receipt));
                }

                ResponseMessage response = new ResponseMessage(answer);
                Assert.StartsWith("O-", response.getReceiptId());
                // The stand-in signs with its own self-made certificate, which passes only once it is trusted.
                Assert.False(response.Validate());
                X509Certificate2 service = new X509Certificate2(Path.Combine(TestData.Root, "stubs", "EKasaService", "service.p12"), "stand-in");
                // Adding the certificate to the CurrentUser root store is what makes the chain of
                // the service's signature build, so the same answer now validates.
                X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                store.Add(service);
                try
                {
                    Assert.True(response.Validate());
                    // Replacing every occurrence of the id in the raw answer changes signed
                    // content, so validation must fail even with the certificate trusted.
                    Assert.False(new ResponseMessage(answer.Replace(response.getReceiptId(), "O-0000")).Validate());
                }
                finally
                {
                    // Runs even when an assert fails, so the certificate never stays trusted for
                    // later tests.
                    store.Remove(service);
                    store.Close();
                }
            }
        }
    }
}
