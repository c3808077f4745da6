// Stand-in for the certificate server CertHelper posts to: a small SM2 CA on BouncyCastle answering applycert and updatecert on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace CertServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8180;
            using (Start(port))
            {
                Console.WriteLine("CertServer on http://127.0.0.1:" + port + "/mobileserver/restful/btk/");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public static IDisposable Start(int port)
        {
            return new Server(port);
        }
    }

    public sealed class Server : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly SecureRandom random = new SecureRandom();
        readonly Dictionary<string, X509Certificate> issued = new Dictionary<string, X509Certificate>();
        readonly AsymmetricCipherKeyPair caKeys;
        readonly X509Certificate ca;

        public Server(int port)
        {
            var gen = new ECKeyPairGenerator();
            gen.Init(new ECKeyGenerationParameters(GMObjectIdentifiers.sm2p256v1, random));
            caKeys = gen.GenerateKeyPair();
            var name = new X509Name("CN=TorveVan Test SM2 Root,O=TorveVan,C=CN");
            ca = Issue(name, caKeys.Public, 3650, true);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd(), answer;
                try
                {
                    answer = Answer(ctx.Request.Url.AbsolutePath.TrimEnd('/'), body);
                }
                catch (Exception e)
                {
                    answer = JsonConvert.SerializeObject(new { code = 0, status = "1", message = e.Message, data = "" });
                }
                Console.WriteLine("[certserver] " + ctx.Request.Url.AbsolutePath + " " + answer.Substring(0, Math.Min(120, answer.Length)));
                var bytes = Encoding.UTF8.GetBytes(answer);
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        string Answer(string path, string body)
        {
            var req = JObject.Parse(body);
            var p10 = ReadP10((string)(req["P10"] ?? req["p10"]));
            if (path.EndsWith("/applycert"))
            {
                if (p10 == null)
                    return JsonConvert.SerializeObject(new { code = 0, message = "P10无效", data = "" });
                var cert = Issue(p10.GetCertificationRequestInfo().Subject, p10.GetPublicKey(), 365, false);
                return JsonConvert.SerializeObject(new { code = 1, message = "申请成功", data = P7b(cert) });
            }
            if (path.EndsWith("/updatecert"))
            {
                var serial = ((string)req["serial"] ?? "").Trim().ToLowerInvariant().TrimStart('0');
                X509Certificate old;
                lock (issued)
                    issued.TryGetValue(serial, out old);
                if (p10 == null || old == null)
                    return JsonConvert.SerializeObject(new { status = "1", message = p10 == null ? "P10无效" : "证书序列号不存在", data = "" });
                var cert = Issue(old.SubjectDN, p10.GetPublicKey(), 365, false);
                return JsonConvert.SerializeObject(new { status = "0", message = "证书更新成功", data = P7b(cert) });
            }
            return JsonConvert.SerializeObject(new { code = 0, status = "1", message = "不支持的请求", data = "" });
        }

        static Pkcs10CertificationRequest ReadP10(string p10)
        {
            try
            {
                var req = new Pkcs10CertificationRequest(Convert.FromBase64String(p10));
                return req.Verify() ? req : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        X509Certificate Issue(X509Name subject, AsymmetricKeyParameter key, int days, bool isCa)
        {
            var gen = new X509V3CertificateGenerator();
            gen.SetSerialNumber(new BigInteger(128, random).SetBit(127));
            gen.SetIssuerDN(isCa ? subject : ca.SubjectDN);
            gen.SetSubjectDN(subject);
            gen.SetNotBefore(DateTime.UtcNow.AddMinutes(-5));
            gen.SetNotAfter(DateTime.UtcNow.AddDays(days));
            gen.SetPublicKey(key);
            gen.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(isCa));
            gen.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(isCa ? KeyUsage.KeyCertSign | KeyUsage.CrlSign : KeyUsage.DigitalSignature | KeyUsage.NonRepudiation));
            var cert = gen.Generate(new Asn1SignatureFactory("SM3WITHSM2", caKeys.Private));
            lock (issued)
                issued[cert.SerialNumber.ToString(16)] = cert;
            return cert;
        }

        string P7b(X509Certificate cert)
        {
            var gen = new CmsSignedDataGenerator();
            gen.AddCertificate(cert);
            gen.AddCertificate(ca);
            return Convert.ToBase64String(gen.Generate(new CmsAbsentContent(), false).GetEncoded("DER"));
        }
    }
}
