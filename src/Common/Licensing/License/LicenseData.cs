/*
 * Holds the license returned by the log-in server and kept locally, with property names matching
 * the JSON fields. VerifySignature rebuilds a string from every public property except check_hash.
 * It then checks check_hash against that string as a base64 RSA signature over SHA-512, so any
 * added public property changes the signed text. Other members report licensed products, their
 * versions and a readable summary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using IxreLio.Common.Errors;
using IxreLio.Common.Licensing.LogIn;
using IxreLio.Common.UI;

namespace IxreLio.Common.Licensing.License
{
    public class LicenseData
    {
        public string member_nm { get; set; }
        public string system_id { get; set; }
        public string license_dt { get; set; }
        public string timestamp { get; set; }
        public string check_hash { get; set; }
        public string language { get; set; }
        public string plugin_version { get; set; }
        public List<Model> products { get; set; }
        /// <summary>
        /// Carries the stored token and no password, so PostLogIn sends check_hash instead of a
        /// password.
        /// </summary>
        internal LogInData GetLogInData() => new LogInData(member_nm, system_id, null, check_hash);
        internal Language GetLanguage()
        {
            // Any value other than "nl", including null, falls back to English.
            return language switch
            {
                "en" => Language.English,
                "nl" => Language.Dutch,
                _ => Language.English,
            };
        }
        internal bool VerifySignature()
        {
            if(String.IsNullOrEmpty(check_hash)) return false;
            bool verified = false;
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                string verifyString = GetVerifyString();
                byte[] dataBytes = Encoding.ASCII.GetBytes(verifyString);
                // This conversion sits outside the try, so a check_hash that is not valid base64
                // throws FormatException to the caller instead of being logged.
                byte[] signatureBytes = Convert.FromBase64String(check_hash);
                try
                {
                    rsa.FromXmlString("<RSAKeyValue><Modulus>RSA_MODULUS_PLACEHOLDER</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
                    verified = rsa.VerifyData(dataBytes, SHA512.Create(), signatureBytes);
                }
                catch (Exception ex)
                {
                    ErrorLogger.LogError(ex, MethodSource.Library, false, nameof(VerifySignature));
                    verified = false;
                }
                finally
                {
                    rsa.PersistKeyInCsp = false;
                }
            }
            return verified;
            
        }
        internal string GetModelVersion(string model)
        {
            // Product names are compared case-sensitively, and products must be non-null here.
            foreach(Model m in products)
            {
                if (m.name.Equals(model)) return m.version;
            }
            return "NO_LICENSE";
        }
        internal bool IsModelLicensed(string model)
        {
            foreach (Model m in products)
            {
                if (m.name.Equals(model)) return true;
            }
            return false;
        }
        internal string GetLicenseInfo()
        {
            string info = "JalmeRia Version " + plugin_version
                + ", licensed to:\n\nUsername: " + member_nm;
            if (!string.IsNullOrEmpty(license_dt))
            {
                info += "\nExpires: " + ParseDate() + "\n";
            }
            return info;
        }
        internal string ParseDate()
        {
            if (!string.IsNullOrEmpty(license_dt))
            {
                // Expects digits for year, two-digit month and day with no separators. Formatting
                // with "U" gives the en-US full pattern in universal time, and a malformed value
                // throws.
                return DateTime.ParseExact(license_dt, "yyyyMMd", CultureInfo.InvariantCulture).ToString("U", CultureInfo.GetCultureInfo("en-US"));
            }
            return license_dt;
        }
        /// <summary>
        /// Joins "name=value" pairs with "&amp;" in the order GetProperties returns them, skipping
        /// check_hash and null values. Products become "products=" followed by each name and
        /// version run together, and the trailing "&amp;" is dropped. For example, member_nm "a"
        /// and one product x/1 give "member_nm=a&amp;products=x1".
        /// </summary>
        private string GetVerifyString()
        {
            string verify = null;
            var fields = GetType().GetProperties();
            foreach (var v in fields)
            {
                if (v.Name.Equals(nameof(check_hash))) continue;
                var vars = v.GetValue(this);
                if (vars != null)
                {
                    if (vars.GetType().Equals(typeof(List<Model>)))
                    {
                        verify += "products=";
                        foreach (Model m in (List<Model>)vars)
                        {
                            verify += m.name + m.version;
                        }
                        verify += "&";
                    }
                    else verify += $"{v.Name}={vars}&";
                }
            }
            if (verify != null && verify.Length > 0)
            {
                verify = verify.Remove(verify.Length - 1, 1);
            }
            return verify;
        }
        /// <summary>
        /// The language field is not checked, so a record with only a language still counts as
        /// empty.
        /// </summary>
        internal bool IsEmpty() => 
            string.IsNullOrEmpty(member_nm) &&
            string.IsNullOrEmpty(system_id) &&
            string.IsNullOrEmpty(license_dt) &&
            string.IsNullOrEmpty(timestamp) &&
            string.IsNullOrEmpty(check_hash) &&
            string.IsNullOrEmpty(plugin_version) &&
            products == null;

        public override string ToString()
        {
            return "User: " + member_nm + " - UID: " + system_id + " - Expires: " + ParseDate();
        }
    }
    public class Model
    {
        public string name;
        public string version;
    }
}
