// Stand-in for the vendor's Java SDK class com.synovel.mobile.priritro.jni.PririTroJNI: SM2 containers, P10, certificates and P1/P7 signatures on BouncyCastle.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;

namespace com.synovel.mobile.priritro.jni
{
    /// <summary>
    /// Each container is a folder under path/priritro. It holds a key file, encrypted with its
    /// password, and a cert file once a certificate is imported. Every call that touches the folder
    /// takes one lock, Init must come first, and Close only forgets the folder while the files
    /// stay.
    /// </summary>
    public static class PririTroJNI
    {
        // Error codes: not initialised, wrong password, unknown container, bad data, certificate not of this key.
        const long NotInit = 0x0A000001, BadPwd = 0x0A000002, NoContainer = 0x0A000003, BadData = 0x0A000004, NotMatch = 0x0A000005;
        static readonly SecureRandom random = new SecureRandom();
        static readonly object gate = new object();
        static string root;

        public static long Init(string path, string imei)
        {
            lock (gate)
            {
                if (string.IsNullOrEmpty(path))
                    return NotInit;
                root = Directory.CreateDirectory(Path.Combine(path, "priritro")).FullName;
                return 0;
            }
        }

        public static void Close()
        {
            lock (gate)
                root = null;
        }

        public static string CreateSM2P10(string subject, string pwd)
        {
            lock (gate)
            {
                try
                {
                    if (root == null || string.IsNullOrEmpty(pwd))
                        return "";
                    var gen = new ECKeyPairGenerator();
                    gen.Init(new ECKeyGenerationParameters(GMObjectIdentifiers.sm2p256v1, random));
                    var keys = gen.GenerateKeyPair();
                    var p10 = new Pkcs10CertificationRequest(new Asn1SignatureFactory("SM3WITHSM2", keys.Private), new X509Name(subject), keys.Public, null);
                    var pub = ((ECPublicKeyParameters)keys.Public).Q.GetEncoded(false);
                    var name = "AXContainer_" + Org.BouncyCastle.Utilities.Encoders.Hex.ToHexString(DigestUtilities.CalculateDigest("SM3", pub)).Substring(0, 40);
                    Directory.CreateDirectory(Path.Combine(root, name));
                    SaveKey(name, keys.Private, pwd);
                    return JsonConvert.SerializeObject(new { p10 = Convert.ToBase64String(p10.GetEncoded()), containername = name });
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        public static long ImportSM2Cert(string containername, string szp7b, string pwd)
        {
            lock (gate)
            {
                var code = Open(containername, pwd, out var key);
                if (code != 0)
                    return code;
                X509Certificate[] certs;
                try
                {
                    var data = Convert.FromBase64String(szp7b);
                    try
                    {
                        certs = new CmsSignedData(data).GetCertificates().EnumerateMatches(null).ToArray();
                    }
                    catch (Exception)
                    {
                        certs = new[] { new X509CertificateParser().ReadCertificate(data) };
                    }
                }
                catch (Exception)
                {
                    return BadData;
                }
                var q = PublicOf(key);
                var cert = certs.FirstOrDefault(c => c?.GetPublicKey() is ECPublicKeyParameters p && p.Q.Equals(q));
                if (cert == null)
                    return NotMatch;
                File.WriteAllBytes(Path.Combine(root, containername, "cert"), cert.GetEncoded());
                return 0;
            }
        }

        public static string GetCertList(string pwd)
        {
            lock (gate)
            {
                if (root == null)
                    return "";
                var list = new JArray();
                foreach (var dir in Containers().OrderBy(d => Directory.GetCreationTimeUtc(d)))
                {
                    var name = Path.GetFileName(dir);
                    var certFile = Path.Combine(dir, "cert");
                    if (File.Exists(certFile) && Open(name, pwd, out _) == 0)
                        list.Add(new JObject { ["containername"] = name, ["cert"] = Convert.ToBase64String(File.ReadAllBytes(certFile)) });
                }
                return new JObject { ["list"] = list }.ToString(Formatting.None);
            }
        }

        public static string GetCertInfo(string strCert)
        {
            try
            {
                var c = new X509CertificateParser().ReadCertificate(Convert.FromBase64String(strCert));
                return new JObject
                {
                    ["subject"] = c.SubjectDN.ToString(),
                    ["issuer"] = c.IssuerDN.ToString(),
                    ["serial"] = c.SerialNumber.ToString(16),
                    ["notbefore"] = c.NotBefore.ToString("yyyy-MM-dd HH:mm:ss"),
                    ["notafter"] = c.NotAfter.ToString("yyyy-MM-dd HH:mm:ss")
                }.ToString(Formatting.None);
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static string SM2SignP1(string containername, string pwd, byte[] src)
        {
            lock (gate)
            {
                if (src == null || Open(containername, pwd, out var key) != 0)
                    return "";
                var signer = SignerUtilities.GetSigner("SM3WITHSM2");
                signer.Init(true, key);
                signer.BlockUpdate(src, 0, src.Length);
                return Convert.ToBase64String(signer.GenerateSignature());
            }
        }

        public static bool SM2VerifyP1(string cert, string sign, byte[] src)
        {
            try
            {
                var c = new X509CertificateParser().ReadCertificate(Convert.FromBase64String(cert));
                var signer = SignerUtilities.GetSigner("SM3WITHSM2");
                signer.Init(false, c.GetPublicKey());
                signer.BlockUpdate(src, 0, src.Length);
                return signer.VerifySignature(Convert.FromBase64String(sign));
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string SM2SignP7(string containername, string pwd, byte[] src, bool isDETACHED)
        {
            lock (gate)
            {
                if (src == null || Open(containername, pwd, out var key) != 0 || !File.Exists(Path.Combine(root, containername, "cert")))
                    return "";
                var cert = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(Path.Combine(root, containername, "cert")));
                var gen = new CmsSignedDataGenerator();
                gen.AddSignerInfoGenerator(new SignerInfoGeneratorBuilder().Build(new Asn1SignatureFactory("SM3WITHSM2", key), cert));
                gen.AddCertificate(cert);
                return Convert.ToBase64String(gen.Generate(new CmsProcessableByteArray(src), !isDETACHED).GetEncoded("DER"));
            }
        }

        public static bool SM2VerifyP7(string sign, byte[] src)
        {
            try
            {
                var data = Convert.FromBase64String(sign);
                var signed = new CmsSignedData(data);
                if (signed.SignedContent == null)
                    signed = new CmsSignedData(new CmsProcessableByteArray(src), data);
                else if (src != null && src.Length > 0)
                {
                    var content = new MemoryStream();
                    signed.SignedContent.Write(content);
                    if (!src.SequenceEqual(content.ToArray()))
                        return false;
                }
                var signers = signed.GetSignerInfos().GetSigners();
                var certs = signed.GetCertificates();
                return signers.Count > 0 && signers.All(s => certs.EnumerateMatches(s.SignerID).Any(c => s.Verify(c)));
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static long ChangePWD(string oldpwd, string newpwd)
        {
            lock (gate)
            {
                if (root == null)
                    return NotInit;
                if (string.IsNullOrEmpty(newpwd))
                    return BadData;
                long result = BadPwd;
                foreach (var name in Containers().Select(Path.GetFileName))
                {
                    if (Open(name, oldpwd, out var key) == 0)
                    {
                        SaveKey(name, key, newpwd);
                        result = 0;
                    }
                }
                return result;
            }
        }

        // Removes what a failed request leaves: containers without a key, and this password's containers that never got a certificate.
        public static long DeleteErrorFile(string pwd)
        {
            lock (gate)
            {
                if (root == null)
                    return NotInit;
                foreach (var dir in Containers())
                {
                    var name = Path.GetFileName(dir);
                    if (!File.Exists(Path.Combine(dir, "key")) || !File.Exists(Path.Combine(dir, "cert")) && Open(name, pwd, out _) == 0)
                        Directory.Delete(dir, true);
                }
                return 0;
            }
        }

        static string[] Containers()
        {
            return Directory.GetDirectories(Directory.CreateDirectory(root).FullName);
        }

        static void SaveKey(string name, AsymmetricKeyParameter key, string pwd)
        {
            var salt = new byte[16];
            random.NextBytes(salt);
            var info = EncryptedPrivateKeyInfoFactory.CreateEncryptedPrivateKeyInfo(NistObjectIdentifiers.IdAes256Cbc, PkcsObjectIdentifiers.IdHmacWithSha256, pwd.ToCharArray(), salt, 2048, random, key);
            File.WriteAllBytes(Path.Combine(root, name, "key"), info.GetEncoded());
        }

        static long Open(string name, string pwd, out AsymmetricKeyParameter key)
        {
            key = null;
            if (root == null)
                return NotInit;
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !File.Exists(Path.Combine(root, name, "key")))
                return NoContainer;
            try
            {
                key = PrivateKeyFactory.DecryptKey((pwd ?? "").ToCharArray(), File.ReadAllBytes(Path.Combine(root, name, "key")));
                return 0;
            }
            catch (Exception)
            {
                return BadPwd;
            }
        }

        static Org.BouncyCastle.Math.EC.ECPoint PublicOf(AsymmetricKeyParameter key)
        {
            var k = (ECPrivateKeyParameters)key;
            return k.Parameters.G.Multiply(k.D).Normalize();
        }
    }

    public class ReturnData
    {
        public long ErrorCode;
        public string ErrorDescription;
        public byte[] ResultData, ResultData1, ResultData2;
        public long getErrorCode() { return ErrorCode; }
        public string getErrorDescription() { return ErrorDescription; }
        public byte[] getResultData() { return ResultData; }
        public byte[] getResultData1() { return ResultData1; }
        public byte[] getResultData2() { return ResultData2; }
    }
}
