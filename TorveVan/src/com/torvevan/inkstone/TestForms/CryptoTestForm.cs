/*
 * Drives SM2 certificate operations in CertHelper from a screen of seven buttons: Btn1 initialises
 * the helper and creates a P10, Btn2 builds and sends a certificate request, Btn3 imports a
 * certificate, Btn4/Btn5 sign and verify with P1, and Btn6/Btn7 sign and verify with P7. The two
 * string fields carry state between presses, because each verify button reads the signature left
 * by its sign button. Btn4 must therefore run before Btn5, and Btn6 before Btn7. Until then the
 * field is still empty when the verify handler passes it on.
 */
using Android.App;

using Android.OS;

using Android.Support.V4.App;

using Android.Views;

using Android.Widget;


using com.torvevan.inkstone.CommonClasses;

using System;


using System.Text;

namespace com.torvevan.inkstone.TestForms

{
    [Activity(Label = "CryptoTestForm")]
    public class CryptoTestForm : Activity
    {
        /// <summary>
        /// Written only by Btn6 and read only by Btn7.
        /// </summary>
        string signDataP7 = "";
        /// <summary>
        /// Written only by Btn4 and read only by Btn5.
        /// </summary>
        string signDataP1 = "";
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The layout must define BtnOpt1 to BtnOpt7; if one is missing, FindViewById returns
            // null and the following += throws.
            SetContentView(Resource.Layout.CryptoTestForm_v);
            var Btn1 = FindViewById<Button>(Resource.Id.BtnOpt1);
            Btn1.Click += Btn1_Click;
            var Btn2 = FindViewById<Button>(Resource.Id.BtnOpt2);
            Btn2.Click += Btn2_Click;
            var Btn3 = FindViewById<Button>(Resource.Id.BtnOpt3);
            Btn3.Click += Btn3_Click;
            var Btn4 = FindViewById<Button>(Resource.Id.BtnOpt4);
            Btn4.Click += Btn4_Click;
            var Btn5 = FindViewById<Button>(Resource.Id.BtnOpt5);
            Btn5.Click += Btn5_Click;
            var Btn6 = FindViewById<Button>(Resource.Id.BtnOpt6);
            Btn6.Click += Btn6_Click;
            var Btn7 = FindViewById<Button>(Resource.Id.BtnOpt7);
            Btn7.Click += Btn7_Click;
        }

        private void Btn6_Click(object sender, EventArgs e)
        {
            // Btn3, Btn4 and Btn5 use the same container literal, so an import, a sign and a
            // verify all act on one container only while these strings stay identical.
            string keyName = "AXContainer_780ee1061f702df9a432a797738f32f720203811629";
            // The helpers receive the message as Base64 of its UTF-8 bytes, not as raw text; Btn7
            // rebuilds exactly this string, and any difference makes verification fail.
            string p1Data = Convert.ToBase64String(Encoding.UTF8.GetBytes("Welcome to TorveVan"));
            string signData = CertHelper.SM2SignP7(keyName, "123456", p1Data, true);
            // Keeps the P7 result so Btn7 can verify it later.
            signDataP7 = signData;
            Console.WriteLine(signData);
        }

        private void Btn7_Click(object sender, EventArgs e)
        {
            string p1Data = Convert.ToBase64String(Encoding.UTF8.GetBytes("Welcome to TorveVan"));

            // Unlike Btn5, no certificate is fetched here; only the stored P7 data and the rebuilt
            // Base64 message are passed.
            bool isVerify = CertHelper.SM2VerifyP7(signDataP7, p1Data);
            Console.WriteLine("验签结果:" + isVerify.ToString() + " !");
            // bool.ToString gives "True" or "False", which the toast shows as is.
            Toast.MakeText(this.BaseContext, isVerify.ToString(), ToastLength.Long).Show();
        }

        private void Btn5_Click(object sender, EventArgs e)
        {
            string keyName = "AXContainer_780ee1061f702df9a432a797738f32f720203811629";
            string p1Data = Convert.ToBase64String(Encoding.UTF8.GetBytes("Welcome to TorveVan"));
            // GetCert returns a JSON object, and only its "cert" field is used; Org.Json's
            // GetString throws if that key is absent.
            var cert = CertHelper.GetCert(keyName, "123456");
            bool isVerify = CertHelper.SM2VerifyP1(cert.GetString("cert"), signDataP1, p1Data);
            Console.WriteLine("验签结果:" + isVerify.ToString() + " !");
            Toast.MakeText(this.BaseContext, isVerify.ToString(), ToastLength.Long).Show();
        }

        private void Btn4_Click(object sender, EventArgs e)
        {
            string keyName = "AXContainer_780ee1061f702df9a432a797738f32f720203811629";
            string p1Data = Convert.ToBase64String(Encoding.UTF8.GetBytes("Welcome to TorveVan"));
            // The result is stored for Btn5; pressing Btn4 again overwrites the earlier signature.
            string signData = CertHelper.SM2SignP1(keyName, "123456", p1Data);
            signDataP1 = signData;
            Console.WriteLine(signData);
        }

        private void Btn3_Click(object sender, EventArgs e)
        {
            string keyName = "AXContainer_780ee1061f702df9a432a797738f32f720203811629";
            // The embedded Base64 certificate data is passed to the import unchanged.
            string signCertData = "MIIGSAYJKoZIhvcNAQcCoIIGOTCCBjUCAQExADALBgkqhkiG9w0BBwGgggYdMIIDQzCCAuegAwIBAgIQI/gG6xhLhYusInuX1AS6SzAMBggqgRzPVQGDdQUAMCgxCzAJBgNVBAYTAkNOMRkwFwYDVQQDDBBBblhpbnRlc3RzbTJyb290MB4XDTE5MDIxOTA2MzQ0M1oXDTQ5MDIxMTA2MzQ0M1owKDELMAkGA1UEBhMCQ04xGTAXBgNVBAMMEEFuWGludGVzdHNtMnJvb3QwWTATBgcqhkjOPQIBBggqgRzPVQGCLQNCAATg416R0P8xZkF88h463niXbgySR2rUoKXWC55rKucinLbtQDX7AfwkmhuLXgsVoS1zvsC0LzQ5qmlwuBQstPDto4IB7zCCAeswggGGBgNVHR8EggF9MIIBeTBkoDCgLqQsMCoxCzAJBgNVBAYTAkNOMQwwCgYDVQQLDANDUkwxDTALBgNVBAMMBENSTDGBAgHuoiykKjAoMQswCQYDVQQGEwJDTjEZMBcGA1UEAwwQQW5YaW50ZXN0c20ycm9vdDCBqqB2oHSGcmxkYXA6Ly9zbTJsZGFwLmFueGluY2EuY29tOjM5MC9DTj1DUkwxLE9VPUNSTCxDPUNOP2NlcnRpZmljYXRlUmV2b2NhdGlvbkxpc3Q/YmFzZT9vYmplY3RjbGFzcz1jUkxEaXN0cmlidXRpb25Qb2ludIECAe6iLKQqMCgxCzAJBgNVBAYTAkNOMRkwFwYDVQQDDBBBblhpbnRlc3RzbTJyb290MGSgMKAuhixodHRwOi8vY29ubmVjdG9yLmFueGluY2EuY29tL3NtMmNybC9jcmwxLmNybIECAe6iLKQqMCgxCzAJBgNVBAYTAkNOMRkwFwYDVQQDDBBBblhpbnRlc3RzbTJyb290MA4GA1UdDwEB/wQEAwIBBjAPBgNVHRMBAf8EBTADAQH/MB0GA1UdDgQWBBSvjPHuY+kLnpMswe5L5JtnWN0SzjAfBgNVHSMEGDAWgBSvjPHuY+kLnpMswe5L5JtnWN0SzjAMBggqgRzPVQGDdQUAA0gAMEUCIQCLuOWV6zeR6RkU8XaaKRBVTNUqR4rY/59pEh1pgwl2VgIgPuHJEixf4R0XKcpWW3CIAspnIYZGMq6VwrWj8PEyNBkwggLSMIICdaADAgECAhBtC5qZJbXoU6dtprSwp3drMAwGCCqBHM9VAYN1BQAwKDELMAkGA1UEBhMCQ04xGTAXBgNVBAMMEEFuWGludGVzdHNtMnJvb3QwHhcNMjAwNDA4MDQwNDAwWhcNMjAwNjA3MDQwNDAwWjBIMQswCQYDVQQGEwJDTjESMBAGA1UECgwJ6Lqr5Lu96K+BMSUwIwYDVQQDDBzlvpDmlofkupFAMjIwMTA0MTk3NTA2MTk0MTM0MFkwEwYHKoZIzj0CAQYIKoEcz1UBgi0DQgAEqBgmRWSMkaNZl/G4KiERGSL1byx1ArvCEp1lZkCnUAi8TStsbYo6OtkkDF4x/0pMdWJEPWfPymxtV2D7+Yhd7KOCAV0wggFZMB8GA1UdIwQYMBaAFK+M8e5j6QuekyzB7kvkm2dY3RLOMB0GA1UdDgQWBBRhM1gkYk9k7RcVRuX9yRocq9LndjALBgNVHQ8EBAMCBPAwgeMGA1UdHwSB2zCB2DAyoDCgLqQsMCoxCzAJBgNVBAYTAkNOMQwwCgYDVQQLDANDUkwxDTALBgNVBAMMBGNybDEwMqAwoC6GLGh0dHA6Ly9jb25uZWN0b3IuYW54aW5jYS5jb20vc20yY3JsL2NybDEuY3JsMG6gbKBqhmhsZGFwOi8vMTI3LjAuMC4xOjM4OS9DTj1jcmwxLE9VPUNSTCxDPUNOP2NlcnRpZmljYXRlUmV2b2NhdGlvbkxpc3Q/YmFzZT9vYmplY3RjbGFzcz1jUkxEaXN0cmlidXRpb25Qb2ludDAkBggqgRzQFAQBAQQYMRagFBMSMjIwMTA0MTk3NTA2MTk0MTM0MAwGCCqBHM9VAYN1BQADSQAwRgIhAIlf2nrXjWkwprcEA9p3iqZSppMQqhXnoEwAdHikyeQfAiEAwzYtnRC18GrGqENRcoDjhUuZVWPQYLOYSVndTfOu4zkxAA==";
            // A return of 0 is treated as success and any other value as failure; both outcomes
            // are only logged.
            int isOk = CertHelper.ImportSM2Cert(keyName, signCertData, "123456");
            if (isOk == 0)
            {
                Console.WriteLine("++++++++++++++++++++++++++++++++++++");
                Console.WriteLine("证书导入成功!");
            }
            else
            {
                Console.WriteLine("++++++++++++++++++++++++++++++++++++");
                Console.WriteLine("证书导入失败!");
            }
        }

        private void Btn2_Click(object sender, EventArgs e)
        {
            // This Base64 request is sent together with the DN below.
            String p10 = "MIIBBDCBqAIBADBIMQswCQYDVQQGEwJDTjESMBAGA1UEChMJ6Lqr5Lu96K+BMSUwIwYDVQQDExzlvpDmlofkupFAMjIwMTA0MTk3NTA2MTk0MTM0MFkwEwYHKoZIzj0CAQYIKoEcz1UBgi0DQgAEqBgmRWSMkaNZl/G4KiERGSL1byx1ArvCEp1lZkCnUAi8TStsbYo6OtkkDF4x/0pMdWJEPWfPymxtV2D7+Yhd7DAMBggqgRzPVQGDdQUAA0kAMEYCIQCXqtk+Xnib2W5UfrqQ42xt+itblZcgdevO2VIUXMlDeQIhAMvrL+V04JmbsnSF7DwQqLktyKRCrQMXL33vhVlO4I+V";
            String userInfoDn = "CN=张三@110101190001011234,O=身份证,C=CN";
            // The DN is split on commas and each component is checked for "CN=" and "O="; "C=CN"
            // matches neither, because it lacks the "CN=" substring.
            String[] lineBreak = userInfoDn.Split(new Char[] { ',' });
            string identifyCode = "";
            string name = "";
            string identifyType = "";

            int index = 0;
            for (int i = 0; i < lineBreak.Length; i++)
            {
                index = lineBreak[i].IndexOf("CN=");
                if (index >= 0)
                {
                    // Example: "CN=name@code" splits on '=' into ["CN", "name@code"], and element
                    // 1 splits on '@' into name and code; a CN without '@' makes split[1] throw
                    // IndexOutOfRangeException.
                    var split = lineBreak[i].Split(new Char[] { '=' })[1].Split(new Char[] {'@'});
                    name = split[0];
                    identifyCode = split[1];
                }

                index = lineBreak[i].IndexOf("O=");
                if (index >= 0)
                {
                    // Only the text between the first and second '=' is kept, so a value that
                    // itself contains '=' would be cut short.
                    identifyType = lineBreak[i].Split(new Char[] { '=' })[1];
                }
                index = 0;
            }

            // The request JSON holds DN, P10, a "column" object with the three parsed parts, and
            // an "extenset" object that repeats the identify code.
            var sm2CertJson = new Org.Json.JSONObject();
            sm2CertJson.Put("DN", userInfoDn);
            sm2CertJson.Put("P10", p10);
            var json = new Org.Json.JSONObject();
            json.Put("column_GV6K", name);
            json.Put("column_33S9", identifyCode);
            json.Put("column_JGSF", identifyType);
            sm2CertJson.Put("column", json);
            var extenset = new Org.Json.JSONObject();
            extenset.Put("IdentifyCode", identifyCode);
            sm2CertJson.Put("extenset", extenset);

            string sm2CertInfo = sm2CertJson.ToString();
            Console.WriteLine("***************=====================************");
            Console.WriteLine(sm2CertInfo             );
            // RequestCert returns JSON text; the JSONObject constructor throws on text that isn't
            // JSON, and GetString throws when "data" is missing, and this handler has no catch
            // around either.
            String reqStr = CertHelper.RequestCert(sm2CertInfo);
            Console.Write(reqStr);
            var reqJson = new Org.Json.JSONObject(reqStr);
            Console.WriteLine(reqJson.GetString("data"));
            Console.WriteLine("***************=====================************");
        }


        private void Btn1_Click(object sender, EventArgs e)
        {
            try
            {
                // Init runs before CreateSM2P10 inside the try, so an exception from either is
                // only written to the console.
                CertHelper.Init();
                string userInfoDn = "CN=张三@110101190001011234,O=身份证,C=CN";
                // The literal the other handlers pass as their second CertHelper argument goes
                // here into the second argument of CreateSM2P10.
                string keyName = "123456";
                var p10 = CertHelper.CreateSM2P10(userInfoDn, keyName);
                // The created P10 is shown only in a toast; it is not stored for Btn2, which uses
                // its own embedded request.
                Toast.MakeText(this.BaseContext, p10, ToastLength.Long).Show();

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
    }
}
