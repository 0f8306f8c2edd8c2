// Replacement for the maker's KSecure library (not the original), written from what its callers need:
// password based AES-256-CBC with a random salt and IV, authenticated with HMAC-SHA256.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace KSecure
{
    public static class SymmIOS
    {
        const int SALT_SIZE = 16;
        const int IV_SIZE = 16;
        const int MAC_SIZE = 32;

        static void fnDeriveKeys(string strPassword, byte[] arrSalt, out byte[] arrAesKey, out byte[] arrMacKey)
        {
            using (Rfc2898DeriveBytes objDerive = new Rfc2898DeriveBytes(strPassword, arrSalt, 1000))
            {
                arrAesKey = objDerive.GetBytes(32);
                arrMacKey = objDerive.GetBytes(32);
            }
        }

        //Returns base64 of salt | iv | cipher | mac
        public static string Encrypt(string strPlain, string strPassword)
        {
            byte[] arrSalt = new byte[SALT_SIZE];
            byte[] arrIV = new byte[IV_SIZE];
            using (RandomNumberGenerator objRng = RandomNumberGenerator.Create())
            {
                objRng.GetBytes(arrSalt);
                objRng.GetBytes(arrIV);
            }
            byte[] arrAesKey, arrMacKey;
            fnDeriveKeys(strPassword, arrSalt, out arrAesKey, out arrMacKey);

            byte[] arrPlain = Encoding.UTF8.GetBytes(strPlain ?? "");
            byte[] arrCipher;
            using (Aes objAes = Aes.Create())
            using (ICryptoTransform objEncryptor = objAes.CreateEncryptor(arrAesKey, arrIV))
            {
                arrCipher = objEncryptor.TransformFinalBlock(arrPlain, 0, arrPlain.Length);
            }

            using (MemoryStream objStream = new MemoryStream())
            {
                objStream.Write(arrSalt, 0, arrSalt.Length);
                objStream.Write(arrIV, 0, arrIV.Length);
                objStream.Write(arrCipher, 0, arrCipher.Length);
                byte[] arrMac;
                using (HMACSHA256 objMac = new HMACSHA256(arrMacKey))
                {
                    arrMac = objMac.ComputeHash(objStream.ToArray());
                }
                objStream.Write(arrMac, 0, arrMac.Length);
                return Convert.ToBase64String(objStream.ToArray());
            }
        }

        //Sets strOutput to the plain text; leaves it as it was when the text cannot be decrypted with this password
        public static bool Decrypt(string strCipher, string strPassword, ref string strOutput)
        {
            try
            {
                byte[] arrData = Convert.FromBase64String(strCipher);
                if (arrData.Length < SALT_SIZE + IV_SIZE + 16 + MAC_SIZE)
                {
                    return false;
                }
                byte[] arrSalt = new byte[SALT_SIZE];
                byte[] arrIV = new byte[IV_SIZE];
                Array.Copy(arrData, 0, arrSalt, 0, SALT_SIZE);
                Array.Copy(arrData, SALT_SIZE, arrIV, 0, IV_SIZE);
                byte[] arrAesKey, arrMacKey;
                fnDeriveKeys(strPassword, arrSalt, out arrAesKey, out arrMacKey);

                int nSigned = arrData.Length - MAC_SIZE;
                byte[] arrMac;
                using (HMACSHA256 objMac = new HMACSHA256(arrMacKey))
                {
                    arrMac = objMac.ComputeHash(arrData, 0, nSigned);
                }
                int nDiff = 0;
                for (int i = 0; i < MAC_SIZE; i++)
                {
                    nDiff |= arrMac[i] ^ arrData[nSigned + i];
                }
                if (nDiff != 0)
                {
                    return false;
                }

                using (Aes objAes = Aes.Create())
                using (ICryptoTransform objDecryptor = objAes.CreateDecryptor(arrAesKey, arrIV))
                {
                    int nStart = SALT_SIZE + IV_SIZE;
                    byte[] arrPlain = objDecryptor.TransformFinalBlock(arrData, nStart, nSigned - nStart);
                    strOutput = Encoding.UTF8.GetString(arrPlain);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class Constants
    {
        //Key of the service's settings file (EvreLor.dat); a placeholder, set at build time like UBODataManager's CONFIG_AES
        public static string PASS = "<EVRELOR_PASS_KEY>";
    }
}
