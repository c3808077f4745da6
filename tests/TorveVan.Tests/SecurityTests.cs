/*
 * Checks SM2 certificate requests, signing, renewal and listing as a page calls them through
 * Torvevan.Security. xUnit builds a new instance for every test, so each test starts its own
 * CertServer stub on a free loopback port in the constructor and stops it in Dispose. Every call
 * answers a JSON text whose State is 0 on success and -1 on failure, with an Exception text in the
 * failed cases.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Android.Host;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TorveVan.Tests
{
    // SM2 certificates through Torvevan.Security, the SDK behind Com and stubs/CertServer.
    [Collection("device")]
    public class SecurityTests : IDisposable
    {
        readonly int port = FreePort();
        readonly IDisposable server;

        public SecurityTests()
        {
            server = CertServer.Program.Start(port);
        }

        public void Dispose()
        {
            server.Dispose();
        }

        static int FreePort()
        {
            // Port 0 lets the system choose a free port, which is released at once; the no-server
            // test uses such a port as one nothing listens on.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        /// <summary>
        /// Serialising to JSON quotes and escapes the text so it can be pasted into the JavaScript
        /// call as a string argument.
        /// </summary>
        static string S(string text) => JsonConvert.SerializeObject(text);
        static string B64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        // Calls a Torvevan.Security method that answers a JSON text, and parses that text.
        static JObject Security(string call) => JObject.Parse((string)JToken.Parse(DeviceRun.Js("Torvevan.Security." + call)));

        JObject Request(string dn, string pwd)
        {
            DeviceRun.Start();
            DeviceRun.Js("Torvevan.Security.setCertServerIP(" + S("127.0.0.1:" + port) + ")");
            // The DN is wrapped in a {"DN": ...} object, serialised, and passed along with the
            // password as quoted string arguments.
            return Security("requestCert(" + S(new JObject { ["DN"] = dn }.ToString()) + ", " + S(pwd) + ")");
        }

        static string Container(JObject r) => (string)r["P10"]["containername"];

        [Fact]
        public void RequestCert_IssuesAndImportsTheCertificate()
        {
            var r = Request("CN=张三@110101190001011234,O=身份证,C=CN", "pw30");
            Assert.Equal(0, (int)r["State"]);
            // CertInfo is a JSON text nested inside the answer, so it needs its own parse.
            var info = JObject.Parse((string)r["CertInfo"]);
            Assert.Equal("CN=张三@110101190001011234,O=身份证,C=CN", (string)info["subject"]);
            Assert.StartsWith("CN=TorveVan Test SM2 Root", (string)info["issuer"]);
            Assert.NotEmpty((string)r["P10"]["p10"]);
            Assert.Equal(1, (int)r["CertChain"]["code"]);
            Assert.NotNull(r["DeviceSN"]);
        }

        [Fact]
        public void RequestCert_WithoutServer_GivesStateMinus1AndTheReason()
        {
            DeviceRun.Start();
            DeviceRun.Js("Torvevan.Security.setCertServerIP(" + S("127.0.0.1:" + FreePort()) + ")");
            var r = Security("requestCert(" + S("{\"DN\":\"CN=Nobody,C=CN\"}") + ", 'pw')");
            Assert.Equal(-1, (int)r["State"]);
            // With nothing listening on that port, the request fails as a WebException and the
            // answer carries State -1 with that exception's text.
            Assert.Contains("WebException", (string)r["Exception"]);
        }

        [Fact]
        public void Signature_VerifiesAndAlteredDataDoesNot()
        {
            var c = Container(Request("CN=Signer,O=TorveVan,C=CN", "pw31"));
            var s = Security("signature(" + S(B64("合同 42")) + ", 'pw31', " + S(c) + ")");
            Assert.Equal(0, (int)s["State"]);
            // Verifying with the signed data gives State 0, while one changed character in the
            // data makes verification answer -1.
            Assert.Equal(0, (int)Security("verifySignature(" + S((string)s["SignData"]) + ", " + S(B64("合同 42")) + ")")["State"]);
            Assert.Equal(-1, (int)Security("verifySignature(" + S((string)s["SignData"]) + ", " + S(B64("合同 43")) + ")")["State"]);
        }

        [Fact]
        public void Signature_WithWrongPassword_GivesStateMinus1()
        {
            var c = Container(Request("CN=Signer,O=TorveVan,C=CN", "pw31b"));
            Assert.Equal(-1, (int)Security("signature(" + S(B64("x")) + ", 'wrong', " + S(c) + ")")["State"]);
            // An unknown container fails in the same way as a wrong password.
            Assert.Equal(-1, (int)Security("signature(" + S(B64("x")) + ", 'pw31b', 'AXContainer_none')")["State"]);
        }

        [Fact]
        public void UpdateCert_GivesTheRenewedCertificate_OrTheServersRefusal()
        {
            var r = Request("CN=Renew,O=TorveVan,C=CN", "pw32");
            // The serial of the certificate just issued is accepted for renewal, while an unknown
            // serial such as "1234" is refused with an exception text.
            var serial = (string)JObject.Parse((string)r["CertInfo"])["serial"];
            var u = Security("updateCert(" + S(new JObject { ["p10"] = r["P10"]["p10"], ["serial"] = serial }.ToString()) + ")");
            Assert.Equal(0, (int)u["State"]);
            Assert.NotEmpty((string)u["CertData"]);
            var refused = Security("updateCert(" + S(new JObject { ["p10"] = r["P10"]["p10"], ["serial"] = "1234" }.ToString()) + ")");
            Assert.Equal(-1, (int)refused["State"]);
            Assert.NotEmpty((string)refused["Exception"]);
        }

        [Fact]
        public void GetCerts_ListsTheStoredCertificate_AndAWrongPasswordNone()
        {
            var c = Container(Request("CN=Lister,O=TorveVan,C=CN", "pw33"));
            var all = Security("getCerts('pw33')");
            Assert.Equal(0, (int)all["State"]);
            Assert.Contains(all["Certs"], x => (string)x["containername"] == c);
            Assert.Equal(c, (string)Security("getCert(" + S(c) + ", 'pw33')")["Cert"]["containername"]);
            // An unknown container gives no Cert, and a wrong password gives an empty list rather
            // than the stored certificates.
            Assert.Null(Security("getCert('AXContainer_none', 'pw33')")["Cert"]);
            Assert.Empty(Security("getCerts('wrong')")["Certs"]);
        }

        [Fact]
        public void CryptoTestForm_ButtonsRunTheirSteps()
        {
            DeviceRun.Start();
            DeviceRun.Js("Torvevan.Security.setCertServerIP(" + S("127.0.0.1:" + port) + ")");
            Device.Input("!start com.torvevan.inkstone.TestForms.CryptoTestForm");
            Assert.True(Device.WaitFor("[activity] shown com.torvevan.inkstone.TestForms.CryptoTestForm"));
            Device.Input("!tap BtnOpt1");
            // Each button's outcome is seen only through its toast: a P10 JSON, an import failure
            // code, and "False" after the sixth and seventh buttons.
            Assert.True(Device.WaitFor("[toast] {\"p10\":", 10000));
            Device.Input("!tap BtnOpt3");
            Assert.True(Device.WaitFor("[toast] 证书导入失败，错误代码:"));
            Device.Input("!tap BtnOpt6");
            Device.Input("!tap BtnOpt7");
            Assert.True(Device.WaitFor("[toast] False"));
        }
    }
}
