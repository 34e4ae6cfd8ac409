/*
 * Provides AES encryption of UTF-16 text into Base64 with a key and IV derived from
 * Resources.EncKey, and a variant that packs a display flag into a leading digit. It also decrypts
 * the cypherInfo setting and reads sections of its JSON, caching the parsed root in a static
 * property.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using EvveRo.Properties;
using System.Runtime.Serialization.Json;
using System.Text.Json;
using System.Data;

namespace EvveRo.RENBELIX
{
    public class RENBELIXCrypto
    {
        public string encrypt(string encryptString)
        {
            string cipherText = "";
            byte[] clearBytes = Encoding.Unicode.GetBytes(encryptString);
            using (Aes encryptor = Aes.Create())
            {
                Rfc2898DeriveBytes pdb = null;
                try
                {
                    // PBKDF2 (Rfc2898DeriveBytes, with its default iteration count) stretches
                    // Resources.EncKey with this fixed salt. Key and IV must be read in this
                    // order, 32 bytes and then 16, for GenerateCipher to derive the same pair.
                    pdb = new Rfc2898DeriveBytes(Resources.EncKey, new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d });
                    encryptor.Key = pdb.GetBytes(32);
                    encryptor.IV = pdb.GetBytes(16);
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            cs.Write(clearBytes, 0, clearBytes.Length);
                            // Closing the CryptoStream writes the final padded block into ms.
                            // Reading ms before this would lose the tail of the ciphertext.
                            cs.Close();
                        }
                        cipherText = Convert.ToBase64String(ms.ToArray());
                    }
                }
                catch (Exception)
                {

                    throw;
                }
            }
            return cipherText;
        }

        public string Decrypt(string cipherText)
        {

            // Puts back '+' characters that URL or form decoding turned into spaces. Any other
            // invalid Base64 throws FormatException, which is not caught here.
            cipherText = cipherText.Replace(" ", "+");
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            using (Aes encryptor = Aes.Create())
            {
                Rfc2898DeriveBytes pdb = null;
                GenerateCipher(out cipherText, cipherBytes, encryptor, out pdb, Resources.EncKey);
            }
            return cipherText;
        }

        private static void GenerateCipher(out string cipherText, byte[] cipherBytes, Aes encryptor, out Rfc2898DeriveBytes pdb, string encKey)
        {
            // Must match the derivation in encrypt byte for byte, or decryption fails.
            pdb = new Rfc2898DeriveBytes(encKey, new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d });
            encryptor.Key = pdb.GetBytes(32);
            encryptor.IV = pdb.GetBytes(16);
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    try
                    {
                        cs.Write(cipherBytes, 0, cipherBytes.Length);
                        cs.Close();
                    }
                    catch (Exception)
                    {
                        // A wrong key or bad padding makes the write or close throw, and the
                        // caller then gets an empty string instead of an exception.
                        cipherText = string.Empty;
                        return;
                    }
                }
                cipherText = Encoding.Unicode.GetString(ms.ToArray());
            }

        }

        /// <summary>
        /// Expects a decrypted text whose first character is a digit. An even digit sets Display to
        /// true and an odd one sets it to false, and the text after the digit is returned. For
        /// example, "4abc" gives "abc" with Display true. Empty input returns an empty string and
        /// leaves Display unchanged.
        /// </summary>
        public string PSDecrypt(string cipherText, ref bool Display)
        {
            string response = string.Empty;
            try
            {

                if (!string.IsNullOrEmpty(cipherText))
                {

                    cipherText = (new RENBELIXCrypto()).Decrypt(cipherText);
                    response = cipherText;
                    Display = true;
                    string _flagnum = cipherText.Substring(0, 1);
                    // Parity test: 4/2 = 2 equals (int)2, so true; 3/2 = 1.5 differs from 1, so
                    // false. A non-digit first character makes Parse throw, and the result is then
                    // the whole decrypted text with Display true.
                    Display = ((double.Parse(_flagnum) / (double)2) == (int)(double.Parse(_flagnum) / (double)2));
                    response = cipherText.Substring(1);
                }
            }
            catch
            {
            }

            return response;
        }

        public string PSencrypt(string cipherText, bool Display = true)
        {
            if (string.IsNullOrEmpty(cipherText)) return "";

            Random random = new Random();
            double randomNumber;
            bool RandomEvenDispPossible;
            do
            {
                // Next(1, 9) yields 1 to 8. The loop retries until the digit's parity matches
                // Display, so even digits mean true. For Display false only 1, 3, 5 or 7 survive.
                randomNumber = random.Next(1, 9);
                RandomEvenDispPossible = (randomNumber / 2 == Convert.ToInt32(randomNumber / 2));
            }
            while (RandomEvenDispPossible != Display);


            // Prepends the single digit, which PSDecrypt strips again, before a normal encrypt.
            return (new RENBELIXCrypto()).encrypt(randomNumber.ToString() + cipherText);
        }

        /// <summary>
        /// Caches the root of the decoded JSON. The default value's ToString is empty, and that
        /// empty result is the test for "not yet parsed".
        /// </summary>
        public static JsonElement jsonElement { get; set; }
        public static string ReadSection(string confName)
        {
            try
            {

                // Decrypts the setting on every call, even when the cached root is used
                // afterwards.
                string decodedJSON = (new RENBELIXCrypto()).Decrypt(EvveRo.Properties.Settings.Default.cypherInfo);
                string s = "";
                if (jsonElement.ToString() == "")
                {
                    using (JsonDocument testJSON = JsonDocument.Parse(decodedJSON, default))
                    {
                        JsonElement root = testJSON.RootElement;
                        // Clone is needed because the JsonDocument, and every element tied to it,
                        // is disposed at the end of the using block.
                        jsonElement = root.Clone();
                        JsonElement s1 = root.GetProperty(confName);
                        s = s1.ToString();
                    }
                }
                else
                {
                    JsonElement s1 = jsonElement;
                    s1 = s1.GetProperty(confName);
                    s = s1.ToString();
                }

                return s;

            }
            catch 
            {
                // A missing property or a parse failure is logged with the tag name, and the
                // method returns an empty string. A failed parse leaves the cache unset, so the
                // next call tries again.
                Default.DSUtilLog("Recover encrytion failed Tag : '" + confName + "'", "_", Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, false, false);

            }

            return "";
        }




    }
}
