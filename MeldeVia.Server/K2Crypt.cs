/*
 * Turns text into Base64 AES ciphertext and back, using a key string whose hyphens are stripped
 * and whose UTF-8 bytes form the AES key. Both directions use the same fixed IV, so a value
 * decrypts only with the same key. Config values use a built-in key, and DecryptElement decrypts
 * an element's text into a new XML element.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace MeldeVia.Server
{
    public class K2Crypt
    {
        //
        // AES-256 bits (cripto standard)
        //

        static readonly string ConfigValueKey = "CONFIG_VALUE_KEY_PLACEHOLDER_32B";

        public static string EncryptString(string plainText, string Key)
        {
            // After removing hyphens the key must be 16, 24 or 32 UTF-8 bytes or setting
            // aesAlg.Key throws; for example a 36-character key with four hyphens leaves 32 bytes,
            // giving AES-256.
            Key = Key.Replace("-", "");
            byte[] hardCodedIv = new byte[16]; // initial value must be known when decripting!
            byte[] encryptedPassword;
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Encoding.UTF8.GetBytes(Key);
                aesAlg.IV = hardCodedIv;

                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                //
                // Create the streams used for encryption.
                //
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        // Disposing the writer closes the CryptoStream, which writes the final
                        // padded block into ms; ToArray must come after that or the last block is
                        // lost.
                        using (StreamWriter sw = new StreamWriter(cs))//AES
                            sw.Write(plainText);
                        encryptedPassword = ms.ToArray();
                    }
                }
            }
            return Convert.ToBase64String(encryptedPassword);
        }
        public static string DecryptString(string cipherText, string Key)
        {
            Key = Key.Replace("-", "");
            byte[] hardCodedIv = new byte[16]; // initial value must be known when encripting!
            // Throws FormatException when cipherText is not valid Base64.
            byte[] encrpytedPassword = Convert.FromBase64String(cipherText);
            string decryptedPassword;
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Encoding.UTF8.GetBytes(Key);
                aesAlg.IV = hardCodedIv;

                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                using (MemoryStream ms = new MemoryStream(encrpytedPassword))
                {
                    using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader sr = new StreamReader(cs))//AES
                            decryptedPassword = sr.ReadToEnd();
                    }
                }
            }
            return decryptedPassword;
        }

        //
        // shortcut for config values only 
        //
        public static string EncryptConfigValue(string plainText)
        {
            return EncryptString(plainText, K2Crypt.ConfigValueKey);
        }

        /// <summary>
        /// Any failure, such as text that is not Base64, returns the input unchanged, so a config
        /// value stored as plain text is read back as is.
        /// </summary>
        public static string DecryptConfigValue(string cipherText)
        {
            try
            {
                return DecryptString(cipherText, K2Crypt.ConfigValueKey);
            }
            catch (Exception)
            {
                return cipherText;
            }
        }

        public static XElement DecryptElement(XElement xElement, string Key)
        {
            string valueText = String.Empty;
            // Only Text child nodes are joined, so CDATA and child elements are ignored; the
            // decrypted text must itself be well-formed XML or XElement.Parse throws.
            foreach (var node in xElement.Nodes())
                if (node.NodeType == System.Xml.XmlNodeType.Text)
                    valueText += node.ToString();
            return XElement.Parse(DecryptString(valueText, Key));
        }
    }
}
