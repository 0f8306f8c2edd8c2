// Replacement for the maker's KSecure library (not the original), written from what its callers need:
// RSA keys in RSACryptoServiceProvider XML form, and the public identities that IdentityManager stores.
using System;
using System.IO;
using System.Security.Cryptography;

namespace KSecure
{
    public class PublicIdentity
    {
        public string m_strEmailId = "";
        public string m_strKey = "";
    }

    public class Asymm
    {
        public string fnExtractPublicKey(string strPrivateKey)
        {
            try
            {
                using (RSACryptoServiceProvider objRsa = new RSACryptoServiceProvider())
                {
                    objRsa.PersistKeyInCsp = false;
                    objRsa.FromXmlString(strPrivateKey);
                    return objRsa.ToXmlString(false);
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        public PublicIdentity fnGetPublicIdentity(string strEmailId, string strBasePath)
        {
            try
            {
                string strFile = fnGetIdentityFile(strBasePath, strEmailId);
                if (File.Exists(strFile))
                {
                    PublicIdentity objIdentity = new PublicIdentity();
                    objIdentity.m_strEmailId = strEmailId;
                    objIdentity.m_strKey = File.ReadAllText(strFile);
                    return objIdentity;
                }
            }
            catch (Exception) { }
            return null;
        }

        internal static string fnGetIdentityFile(string strBasePath, string strEmailId)
        {
            return Path.Combine(strBasePath, "Identities", strEmailId.Trim().ToLowerInvariant() + ".xml");
        }
    }
}
