// Replacement for the maker's KSecure library (not the original), written from what its callers need:
// fetches identities' public keys from the identity server named by appSetting "identity_server"
// and stores them where Asymm.fnGetPublicIdentity reads them.
using System;
using System.Configuration;
using System.IO;
using System.Net;

namespace KSecure
{
    public class IdentityManager
    {
        public KEventLogger m_objEventLogger = null;

        public bool fnSeperateRecipients(string[] arrIdentities, ref string strLoadedIdentity, ref string strErrorIdentity)
        {
            string strServer = ConfigurationManager.AppSettings["identity_server"];
            string strBasePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + "Galaxkey";
            bool bResult = true;
            foreach (string strIdentity in arrIdentities)
            {
                if (string.IsNullOrEmpty(strIdentity))
                {
                    continue;
                }
                try
                {
                    string strKey;
                    using (WebClient objClient = new WebClient())
                    {
                        strKey = objClient.DownloadString(strServer.TrimEnd('/') + "/identity/" + Uri.EscapeDataString(strIdentity.Trim()));
                    }
                    if (!strKey.Contains("<Modulus>"))
                    {
                        throw new Exception("No public key in the answer");
                    }
                    string strFile = Asymm.fnGetIdentityFile(strBasePath, strIdentity);
                    Directory.CreateDirectory(Path.GetDirectoryName(strFile));
                    File.WriteAllText(strFile, strKey);
                    strLoadedIdentity = strLoadedIdentity.Length > 0 ? strLoadedIdentity + "," + strIdentity : strIdentity;
                }
                catch (Exception ex)
                {
                    bResult = false;
                    strErrorIdentity = strErrorIdentity.Length > 0 ? strErrorIdentity + "," + strIdentity : strIdentity;
                    if (m_objEventLogger != null)
                    {
                        m_objEventLogger.fnLog("Failed to get public key of " + strIdentity + ", error : " + ex.Message, KEventLogger.ERROR);
                    }
                }
            }
            return bResult;
        }
    }
}
