/*
 * Manages the software license, kept as one document in the MongoDB "license" collection and
 * mirrored into static properties. inputLicense decrypts a serial, asks a remote activation
 * endpoint for a key, verifies it with check and upserts the result through write. ReadLicense
 * later reloads the stored document and re-verifies it through validateLicense; it fills SoftName,
 * VersionName and LimitLevel, or deletes the document when verification fails. Verification splits
 * Key on "$$", decrypts both parts with the stored public key, and requires them to equal Guid and
 * LimitLevel. All state is static, so every caller sees the outcome of the latest ReadLicense.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MongoDB.Bson;
using MongoDB.Driver;
using Alnedex.Security;
using System.Xml;
using Alnedex.DNS.ControlCore.Data;

namespace Alnedex.DNS.ControlCore
{
    public class License
    {
        public static string SoftName { get; private set; }
        public static string VersionName { get; private set; }
        public static int LimitLevel { get; private set; }
        /// <summary>
        /// Set by ReadLicense and reset by the constructor. Whenever it is false, LimitLevel is -1.
        /// </summary>
        public static bool LicenseValidation { get; private set; }
        public static BsonDocument LicenseDocument { get; private set; }
        /// <summary>
        /// Resets the shared static state, so creating an instance after ReadLicense discards a
        /// successful result.
        /// </summary>
        public License()
        {
            LimitLevel = -1;
            LicenseValidation = false;
        }


        /// <summary>
        /// Any exception, such as a failed connection or a missing field, returns false. By then
        /// LimitLevel and LicenseValidation have already been reset to -1 and false.
        /// </summary>
        public static bool ReadLicense()
        {
            try
            {
                LimitLevel = -1;
                LicenseValidation = false;
                using (Mongo mongo = new Mongo())
                {

                    MongoCollection license = mongo.GetDatabase().GetCollection("license");
                    // Only one document is read, so the collection is treated as holding at most
                    // one license.
                    LicenseDocument = license.FindOneAs<BsonDocument>();
                    if (LicenseDocument != null)
                    {
                        // validateLicense opens its own connection and reads the document again
                        // instead of using LicenseDocument.
                        LicenseValidation = validateLicense();
                        if (LicenseValidation)
                        {
                            SoftName = LicenseDocument["ProductName"].ToString();
                            VersionName = LicenseDocument["VersionName"].ToString();
                            // LimitLevel is stored as text by inputLicense and parsed here.
                            // Non-numeric text throws and ends in the catch, returning false.
                            LimitLevel = int.Parse(LicenseDocument["LimitLevel"].ToString());
                            return true;
                        }
                        else
                        {
                            // Fallback names used when verification fails. The stored license is
                            // then deleted, so the next read takes the no-document branch.
                            SoftName = "曲奇智能DNS解析系统";
                            VersionName = "未授权注册";
                            LimitLevel = -1;
                            LicenseValidation = false;
                            removeLicense();
                            return false;
                        }

                    }
                    else
                    {
                        SoftName = "曲奇智能DNS解析系统";
                        VersionName = "未授权注册";
                        LimitLevel = -1;
                        LicenseValidation = false;
                    }
                }
                // Reached when the collection holds no license document.
                return false;
            }
            catch { return false; }
        }
        /// <summary>
        /// Returns false on any exception, including decryption, network and XML errors. The serial
        /// must decrypt through CSEncrypt to XML with an Info root holding Guid and PublicKey.
        /// </summary>
        public static bool inputLicense(string sn)
        {
            try
            {
                using (CSEncrypt crypt = new CSEncrypt())
                {
                    sn = crypt.Decrypt(sn);
                }

                XmlDocument xml = new XmlDocument();
                xml.LoadXml(sn);
                string guid = xml["Info"]["Guid"].InnerText;
                string publicKey = xml["Info"]["PublicKey"].InnerText;


                // A fixed token is RSA-encrypted with the serial's public key (PKCS#1 v1.5
                // padding, since fOAEP is false) and Base64-encoded. It is then URL-encoded so
                // '+', '/' and '=' survive in the query string.
                string code = "getkey";
                byte[] bCode;
                using (System.Security.Cryptography.RSACryptoServiceProvider rsa = new System.Security.Cryptography.RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(publicKey);
                    bCode = System.Text.Encoding.UTF8.GetBytes(code);
                    bCode = rsa.Encrypt(bCode, false);
                    code = Convert.ToBase64String(bCode);
                }
                code = System.Web.HttpUtility.UrlEncode(code);

                string str = null;
                using (System.Net.WebClient wc = new System.Net.WebClient())
                {
                    wc.Encoding = System.Text.Encoding.UTF8;
                    // The response is treated either as an error text starting with '#' or as an
                    // XML document with an Info root.
                    str = wc.DownloadString("https://encrypted.example/system/api.ashx?action=activationsoftlicense&guid=" + guid + "&data=" + code);
                }

                // An empty response throws here and is caught as false.
                if (str[0] == '#')
                {
                    return false;
                }
                // Reusing the XmlDocument replaces the serial's content with the server's reply.
                xml.LoadXml(str);
                XmlNode infoNode = xml["Info"];
                string lic_guid = infoNode["Guid"].InnerText;
                string lic_username = infoNode["Username"].InnerText;
                string lic_productName = infoNode["ProductName"].InnerText;
                string lic_versionName = infoNode["VersionName"].InnerText;
                string lic_limitLevel = infoNode["LimitLevel"].InnerText;
                string lic_publicKey = infoNode["PublicKey"].InnerText;
                string lic_key = infoNode["Key"].InnerText;
                string lic_useEndDate = infoNode["UseEndDate"].InnerText;
                string lic_supportEndDate = infoNode["SupportEndDate"].InnerText;

                // check runs before write, but write happens whatever it returns. A key that fails
                // here is still stored, and the next ReadLicense will reject and remove it.
                bool result = check(lic_publicKey, lic_key, lic_guid, lic_limitLevel);


                // Every field is stored as a string, including LimitLevel, which matches the
                // string comparison in validateLicense.
                BsonDocument doc = new BsonDocument();
                doc.Add("Guid", lic_guid);
                doc.Add("Username", lic_username);
                doc.Add("ProductName", lic_productName);
                doc.Add("VersionName", lic_versionName);
                doc.Add("LimitLevel", lic_limitLevel);
                doc.Add("PublicKey", lic_publicKey);
                doc.Add("Key", lic_key);
                doc.Add("UseEndDate", lic_useEndDate);
                doc.Add("SupportEndDate", lic_supportEndDate);
                write(doc);

                return result;

            }
            catch { return false; }
        }
        /// <summary>
        /// Key must split on "$$" into exactly two Base64 parts. Each part goes to
        /// RSAPrivateKeyCrypto built from public parameters only. The first must equal guid
        /// ignoring case, and the second must equal limitLevel exactly, so "03" does not match "3".
        /// Invalid Base64 throws to the caller.
        /// </summary>
        public static bool check(string publicKey, string key, string guid, string limitLevel)
        {
            using (System.Security.Cryptography.RSACryptoServiceProvider rsa = new System.Security.Cryptography.RSACryptoServiceProvider())
            {
                string[] keys = key.Split(new string[] { "$$" }, StringSplitOptions.None);
                if (keys.Length != 2) return false;
                rsa.FromXmlString(publicKey);

                Alnedex.Security.RSAPrivateKeyCrypto rkc =
                new Alnedex.Security.RSAPrivateKeyCrypto(rsa.ExportParameters(false));
                byte[] bb = Convert.FromBase64String(keys[0]);
                byte[] bbr = rkc.Decrypt(bb);
                string guidr = System.Text.Encoding.UTF8.GetString(bbr);
                if (guid.ToLower() != guidr.ToLower()) return false;


                byte[] bchecklldecrypt = rkc.Decrypt(Convert.FromBase64String(keys[1]));
                string checkllstr = System.Text.Encoding.UTF8.GetString(bchecklldecrypt);
                if (limitLevel != checkllstr) return false;


                return true;
            }
        }


        /// <summary>
        /// The empty query matches any document, so the upsert $sets fields on the existing license
        /// or inserts one into an empty collection. Fields of an older license that the new
        /// document lacks are kept.
        /// </summary>
        public static void write(BsonDocument document)
        {
            using (Mongo mongo = new Mongo())
            {
                MongoCollection license = mongo.GetDatabase().GetCollection("license");
                QueryDocument query = new QueryDocument();

                UpdateDocument update = new UpdateDocument("$set", document);
                license.Update(query, update, UpdateFlags.Upsert, SafeMode.True);
            }
        }
        
        /// <summary>
        /// Applies the same checks as check, but to the stored document. Returns false when no
        /// document exists, and lets exceptions reach the caller.
        /// </summary>
        public static bool validateLicense()
        {

            using (Mongo mongo = new Mongo())
            {
                MongoCollection license = mongo.GetDatabase().GetCollection("license");
                BsonDocument doc = license.FindOneAs<BsonDocument>();
                if (doc != null)
                {
                    using (System.Security.Cryptography.RSACryptoServiceProvider rsa = new System.Security.Cryptography.RSACryptoServiceProvider())
                    {
                        string[] keys = doc["Key"].ToString().Split(new string[] { "$$" }, StringSplitOptions.None);
                        if (keys.Length != 2) return false;
                        rsa.FromXmlString(doc["PublicKey"].ToString());


                        RSAPrivateKeyCrypto rkc =
                        new RSAPrivateKeyCrypto(rsa.ExportParameters(false));
                        byte[] bb = Convert.FromBase64String(keys[0]);
                        byte[] bbr = rkc.Decrypt(bb);
                        string guidr = System.Text.Encoding.UTF8.GetString(bbr);
                        if (doc["Guid"].ToString().ToLower() != guidr.ToLower()) return false;



                        byte[] bchecklldecrypt = rkc.Decrypt(Convert.FromBase64String(keys[1]));
                        string checkllstr = System.Text.Encoding.UTF8.GetString(bchecklldecrypt);
                        if (doc["LimitLevel"].ToString() != checkllstr) return false;
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// The empty query deletes every document in the collection. Returns true when at least one
        /// was removed.
        /// </summary>
        public static bool removeLicense()
        {
            using (Mongo mongo = new Mongo())
            {

                MongoCollection license = mongo.GetDatabase().GetCollection("license");
                QueryDocument doc = new QueryDocument();
                SafeModeResult result= license.Remove(doc, SafeMode.True);
                
                return result.DocumentsAffected != 0;
            }
        }

        
    }
}
