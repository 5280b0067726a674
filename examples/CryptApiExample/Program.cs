using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Utilities.Encoders;

namespace CryptApiExample
{
    /// <summary>
    /// Runs each job of the CA library once, as a page's script would through COM.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            string pin = File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("SOFTTOKEN_DIR"), "pin.txt")).Trim();
            string dir = Path.Combine(Path.GetTempPath(), "CryptApiExample");
            Directory.CreateDirectory(dir);
            string src = Path.Combine(dir, "bid.txt");
            File.WriteAllText(src, "投标文件 bid file " + new string('x', 300));

            var api = new AlriRo.CryptApi();
            Show("version", api.TORNEZA_GetVersion());
            Show("project switch 1050", api.TORNEZA_SetPID("1050"));
            Show("key count", api.TORNEZA_GetKeyNum());
            Show("key serial", api.TORNEZA_GetKeySN());
            string signCert = api.TORNEZA_GetCert(0), encCert = api.TORNEZA_GetCert(1);
            Show("signing certificate", signCert.Substring(0, 40) + "...");
            Show("subject (7)", api.TORNEZA_GetCertInfo(signCert, 7));
            Show("serial (2)", api.TORNEZA_GetCertInfo(encCert, 2));
            Show("validity (6)", api.TORNEZA_GetCertInfo(signCert, 6));
            Show("credit code (146)", api.TORNEZA_GetCertInfo(signCert, 146));
            Show("wrong PIN", api.TORNEZA_VerifyPin("000000") + " " + api.TORNEZA_GetLastError());
            Show("right PIN", api.TORNEZA_VerifyPin(pin));

            string signature = api.TORNEZA_SignData("投标承诺");
            Show("SM2 signature", signature);
            Show("SM2 verify", api.TORNEZA_VerifySignData(signCert, "投标承诺", signature));

            string cipher = api.TORNEZA_EncryptDataByCert(File.ReadAllText(src), encCert);
            Show("encrypted by certificate", cipher.Length + " Base64 chars");
            Show("decrypted by the key", api.TORNEZA_DecryptDataByPin(cipher, pin) == File.ReadAllText(src));
            string cipher2 = api.TORNEZA_EncryptData(File.ReadAllText(src), encCert);
            Show("encrypted through the key", cipher2.Length + " Base64 chars; decrypts back: " + (api.TORNEZA_DecryptData(cipher2) == File.ReadAllText(src)));

            Show("encrypt file (XML container)", api.TORNEZA_EncryptFile(encCert, src, src + ".xml"));
            Show("decrypt file", api.TORNEZA_DecryptFile(src + ".xml", src + ".out") && File.ReadAllText(src + ".out") == File.ReadAllText(src));
            Show("MD5 of the file", api.TORNEZA_ComputeHash(src));

            string zip = Path.Combine(dir, "bid.zip"), sn = api.TORNEZA_GetCertInfo(encCert, 2), org = api.TORNEZA_GetCertInfo(encCert, 146);
            Show("CAShare_EncryptFileCEB", api.CAShare_EncryptFileCEB(encCert, org, sn, new List<string> { src }, "JSCA", new string('a', 64), "1", "T001", zip, "BD-1"));
            using (ZipFile archive = new ZipFile(zip))
            {
                Show("zip entries", string.Join(", ", archive.Cast<ZipEntry>().Select(e => e.Name)));
            }
            // The trading platform opens the envelope with the bidder's encryption key and hands the file key back.
            new FastZip().ExtractZip(zip, Path.Combine(dir, "zip"), null);
            string envelope = XDocument.Load(Path.Combine(dir, "zip", "Envelope.xml")).Descendants("ENCRYPTION_KEY").First().Value;
            var engine = new SM2Engine(new SM3Digest(), SM2Engine.Mode.C1C3C2);
            engine.Init(false, (AsymmetricKeyParameter)new PemReader(File.OpenText(Path.Combine(Environment.GetEnvironmentVariable("SOFTTOKEN_DIR"), "enc_key.pem"))).ReadObject());
            byte[] wrapped = Hex.Decode(AlriRo.SM2Utils.GetEnvelopSM2Data(envelope));
            string iv, sm4Data = AlriRo.SM2Utils.GetEnvelopSM4Data(envelope, out iv);
            string fileKey = AlriRo.SM2Utils.GetSm4DecryptStr(sm4Data, Convert.ToBase64String(engine.ProcessBlock(wrapped, 0, wrapped.Length)), iv);
            Show("CAShare_DecryptFile", api.CAShare_DecryptFile(fileKey, Path.Combine(dir, "zip", "bid.txt.enc"), src + ".ceb") && File.ReadAllText(src + ".ceb") == File.ReadAllText(src));

            RsaToken(() =>
            {
                var rsaApi = new AlriRo.CryptApi();
                string rsaCert = rsaApi.TORNEZA_GetCert(0);
                rsaApi.TORNEZA_VerifyPin(pin);
                string rsaSignature = rsaApi.TORNEZA_SignData("投标承诺");
                Show("RSA signature", rsaSignature);
                Show("RSA verify", rsaApi.TORNEZA_VerifySignData(rsaCert, "投标承诺", rsaSignature));
            });

            var tornezaCrypt = new TORNEZACrypt.CryptApi();
            Show("TORNEZACrypt key serial", tornezaCrypt.TORNEZA_GetKeySN());
            Show("TORNEZACrypt SM2 sign and verify", tornezaCrypt.TORNEZA_VerifySignData(signCert, "abc", tornezaCrypt.TORNEZA_SignData("abc")));
        }

        /// <summary>A copy of the token that holds only its RSA certificate and key.</summary>
        private static void RsaToken(Action job)
        {
            string token = Environment.GetEnvironmentVariable("SOFTTOKEN_DIR");
            string rsa = Path.Combine(Path.GetTempPath(), "CryptApiExample", "rsa-token");
            Directory.CreateDirectory(rsa);
            foreach (string file in Directory.GetFiles(token).Where(f => !Path.GetFileName(f).StartsWith("sign_") && !Path.GetFileName(f).StartsWith("enc_")))
            {
                File.Copy(file, Path.Combine(rsa, Path.GetFileName(file)), true);
            }
            Environment.SetEnvironmentVariable("SOFTTOKEN_DIR", rsa);
            try { job(); } finally { Environment.SetEnvironmentVariable("SOFTTOKEN_DIR", token); }
        }

        private static void Show(string job, object result)
        {
            Console.WriteLine(job + ": " + result);
        }
    }
}
