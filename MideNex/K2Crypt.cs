using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;

namespace MideNex
{
    /// <summary>
    /// Manage encryption and decrypt of API node requests.
    /// </summary>
    public static class K2Crypt
    {
        private static readonly string ConfigValueKey = "CONFIG_VALUE_KEY_PLACEHOLDER_32B";

        /// <summary>
        /// Encrypt clear text string data with AES.
        /// </summary>
        /// <param name="plainText">The clear text to be encrypted.</param>
        /// <param name="Key">The encryption key.</param>
        /// <param name="ServiceLog">The caller service log path.</param>
        /// <param name="Logger">The caller logger.</param>
        /// <returns>The encrypted string.</returns>
        public static string EncryptString(string plainText, string Key, K2ServiceLog ServiceLog = null, ILogger Logger = null)
        {
            try
            {
                /* remove the '-' separators which may be in the token */
                Key = Key.Replace("-", "");

                byte[] IV = new byte[16];
                byte[] array;

                using (Aes aes = Aes.Create())
                {
                    aes.Key = Encoding.UTF8.GetBytes(Key);
                    aes.IV = IV;

                    ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, encryptor, CryptoStreamMode.Write))
                        {
                            using (StreamWriter streamWriter = new StreamWriter((Stream)cryptoStream))
                            {
                                streamWriter.Write(plainText);
                            }

                            array = memoryStream.ToArray();
                        }
                    }
                }

                return Convert.ToBase64String(array);
            }
            catch (Exception ex)
            {
                K2ServiceLog.LogException(ServiceLog, Logger, nameof(K2Crypt), nameof(K2Crypt.EncryptString), ex);

                return string.Empty;
            }
        }
        /// <summary>
        /// Decrypt AES encrypted data with a password and returns a clear text string.
        /// </summary>
        /// <param name="cipherText">The encrypted on base 64 string.</param>
        /// <param name="Key">The encryption key.</param>
        /// <param name="ServiceLog">The caller service log path.</param>
        /// <param name="Logger">The caller logger.</param>
        /// <returns>The decrypted string.</returns>
        public static string DecryptString(string cipherText, string Key, K2ServiceLog ServiceLog = null, ILogger Logger = null)
        {
            try
            {
                /* remove the '-' separators which may be in the token */
                Key = Key.Replace("-", "");

                byte[] IV = new byte[16];
                byte[] buffer = Convert.FromBase64String(cipherText);

                using (Aes aes = Aes.Create())
                {
                    aes.Key = Encoding.UTF8.GetBytes(Key);
                    aes.IV = IV;

                    ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                    using (MemoryStream memoryStream = new MemoryStream(buffer))
                    {
                        using (CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader streamReader = new StreamReader((Stream)cryptoStream))
                            {
                                return streamReader.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                K2ServiceLog.LogException(ServiceLog, Logger, nameof(K2Crypt), nameof(K2Crypt.DecryptString), ex);

                return string.Empty;
            }
        }
        /// <summary>
        /// Encrypt text with the configured key
        /// </summary>
        /// <param name="plainText">The sensitive data to be encrypted.</param>
        /// <param name="ServiceLog">The CALRELIO service log.</param>
        /// <param name="Logger">The caller logger.</param>
        /// <returns>The encrypted string.</returns>
        public static string EncryptConfigValue(string plainText, K2ServiceLog ServiceLog, ILogger Logger)
        {
            return EncryptString(plainText, K2Crypt.ConfigValueKey, ServiceLog, Logger);
        }
        /// <summary>
        /// Decrypt text with the configured key
        /// </summary>
        /// <param name="cipherText">The sensitive data to be decrypted.</param>
        /// <param name="ServiceLog">The CALRELIO service log.</param>
        /// <param name="Logger">The caller logger.</param>
        /// <returns>The decrypted string.</returns>
        public static string DecryptConfigValue(string cipherText, K2ServiceLog ServiceLog, ILogger Logger)
        {
            return DecryptString(cipherText, K2Crypt.ConfigValueKey, ServiceLog, Logger);
        }
        /// <summary>
        /// Decrypt the request from the client.
        /// </summary>
        /// <param name="Request">The request element to be decrypted.</param>
        /// <param name="Token">The encrypted token.</param>
        /// <param name="ServiceLog">The CALRELIO service log.</param>
        /// <param name="Logger">The caller logger.</param>
        /// <returns>The decrypted request root element.</returns>
        public static XmlNode DecryptRequest(string Request, string Token, K2ServiceLog ServiceLog, ILogger Logger)
        {
            if (!string.IsNullOrWhiteSpace(Request) && !string.IsNullOrWhiteSpace(Token))
            {
                string decryptedrequest = K2Crypt.DecryptString(Request, Token, ServiceLog, Logger);

                XmlDocument xml = new XmlDocument();
                xml.XmlResolver = null;
                try
                {
                    xml.LoadXml(decryptedrequest);

                    return xml.DocumentElement;
                }
                catch (Exception ex)
                {
                    K2ServiceLog.LogException(ServiceLog, Logger, nameof(K2Crypt), nameof(K2Crypt.DecryptRequest), ex);

                    return null;
                }
            }
            else return null;
        }
        /// <summary>
        /// Decrypt the CDATA element of the input XML.
        /// </summary>
        /// <param name="xElement">A reference to the XElement object with CDATA section.</param>
        /// <param name="Key">The decryption key.</param>
        /// <param name="ServiceLog">The CALRELIO service log.</param>
        /// <param name="Logger">The caller logger.</param>
        /// <returns>The decrypted XElement.</returns>
        public static XElement DecryptElement(XElement xElement, string Key, K2ServiceLog ServiceLog, ILogger Logger)
        {
            string encryptstring = string.Empty;

            foreach (XNode xNode in xElement.Nodes())
            {
                if (xNode is XText xText) encryptstring += xText.Value;
            }

            string decryptstring = K2Crypt.DecryptString(encryptstring, Key, ServiceLog, Logger);

            try
            {
                return XElement.Parse(decryptstring);
            }
            catch (Exception ex)
            {
                K2ServiceLog.LogException(ServiceLog, Logger, nameof(K2Crypt), nameof(K2Crypt.DecryptElement), ex);

                return null;
            }
        }
        /// <summary>
        /// Encrypt the node.
        /// </summary>
        /// <param name="Node">The node to be encrypted.</param>
        /// <param name="Token">The encrypted token with the key.</param>
        /// <param name="ServiceLog">The CALRELIO service log.</param>
        /// <param name="Logger">The caller logger.</param>
        /// <returns>The encrypted string.</returns>
        public static string EncryptNode(XmlNode Node, string Token, K2ServiceLog ServiceLog, ILogger Logger)
        {
            if (!string.IsNullOrWhiteSpace(Node.OuterXml) && !string.IsNullOrWhiteSpace(Token))
            {
                return K2Crypt.EncryptString(Node.OuterXml, Token, ServiceLog, Logger);
            }
            return string.Empty;
        }
    }
}
