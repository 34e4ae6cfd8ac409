/*
 * Reads and writes configuration and login files, encrypted or in plain text, with RENBELIXCrypto.
 * JSON is handled by JavaScriptSerializer.
 */
using System;
using System.IO;
using System.Transactions;
using EvveRo.RENBELIX.DatabaseObjects.Model;
using EvveRo.RENBELIX.Model;
using System.Web.Script.Serialization;

namespace EvveRo.RENBELIX
{
    public class RENBELIXInitialFile
    {
        /// <summary>
        /// Takes ownership of the reader and disposes it after reading. The result is an untyped
        /// graph of dictionaries and arrays, and decryption or parse errors propagate.
        /// </summary>
        public static object Dsrestore(bool isEncrypted, StreamReader sr)
        {
            JavaScriptSerializer javaScript = new JavaScriptSerializer();
            string json = sr.ReadToEnd();
            sr.Dispose();
            string response = json;

            if (isEncrypted)
            {
                response = (new RENBELIXCrypto()).Decrypt(json);
            }
            return javaScript.DeserializeObject(response);
        }
        /// <summary>
        /// Returns the decrypted text, which is empty when decryption fails. The finally block
        /// closes the reader even when Decrypt throws, and the exception still reaches the caller.
        /// </summary>
        public static string Dsrestore(StreamReader sr)
        {
            string response = null;
            try
            {
                string json = sr.ReadToEnd();

                response = (new RENBELIXCrypto()).Decrypt(json);

            }
            finally
            {

                try
                {
                    sr.Close();
                    sr.Dispose();
                }
                catch { }
            }
            return response;

        }

        public static bool Dssave(string CompanyDirectory, string ApplicationDirectory, string filename, string content, bool doEncryption)
        {
            bool retorno = false;
            try
            {
                // Passing true for allUsers makes the constructor create the application folder
                // when it is missing, so the write below has a target.
                RENBELIXCommonApplicationData _RENBELIXCommonApplicationData = new RENBELIXCommonApplicationData(CompanyDirectory, ApplicationDirectory, true);

                if (doEncryption)
                {
                    File.WriteAllText(_RENBELIXCommonApplicationData.ApplicationFolderPath + @"\" + filename, (new RENBELIXCrypto()).encrypt(content));
                }
                else
                {
                    File.WriteAllText(_RENBELIXCommonApplicationData.ApplicationFolderPath + @"\" + filename, content);
                }

                Default.DSUtilLog("Save config in " + _RENBELIXCommonApplicationData.ApplicationFolderPath + @"\" + filename, "", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, false, false);
                retorno = true;
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("[DS ERROR: ERL Dssave 100105{0}] - {1}", DSToolkit.LineNumber(), ex.Message),
                    Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, false, false);



            }

            // True only when the write and the log call both succeed. Every exception is logged
            // and turned into false.
            return retorno;
        }

        /// <summary>
        /// Stores the login as encrypted JSON in the user's LocalApplicationData under
        /// Default.Companyfolder. The folder is created first, and any write error propagates.
        /// </summary>
        public static void StoreLoginInfo(LoginModel login)
        {
            string directory = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\" + Default.Companyfolder;
            if (!Directory.Exists(directory))
            {
                Default.CreateFolders(directory);
            }

            string filename = "DsUser2023.ds";

            string filePath = System.IO.Path.Combine(directory, filename);

            JavaScriptSerializer javaScript = new JavaScriptSerializer();
            string configClear = javaScript.Serialize(login);

            System.IO.File.WriteAllText(filePath, (new RENBELIXCrypto()).encrypt(configClear));
        }

        public static LoginModel RecoverLoginInfo()
        {
            string directory = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\" + Default.Companyfolder;
            string filename = "DsUser2023.ds";

            // RecoverLoginInfo checks the file name that StoreLoginInfo writes first and falls
            // back to the alternate name. It returns null when neither file exists.
            if (!File.Exists(Path.Combine(directory, filename)))
            {
                filename = "ds_lg_info.ds";
            }
            if (!File.Exists(Path.Combine(directory, filename)))
            {
                return null;
            }

            string content;

            using (StreamReader sr = new StreamReader(Path.Combine(directory, filename)))
            {
                content = sr.ReadToEnd();
                sr.Dispose();
            }
            JavaScriptSerializer javaScript = new JavaScriptSerializer();
            // Decrypt returns an empty string when the file cannot be decrypted, and that value is
            // then passed on to Deserialize.
            string strTxtConfigClear = (new RENBELIXCrypto()).Decrypt(content);
            return javaScript.Deserialize<LoginModel>(strTxtConfigClear);
        }
    }
}
