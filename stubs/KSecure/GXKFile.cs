// Replacement for the maker's GXK library (not the original), written from what its callers need:
// a secured buffer that any of its users opens with their RSA private key and nobody else can.
// Layout: "GXK1" | document name | users (email, owner, RSA-OAEP wrapped key) | IV | AES-256-CBC cipher | HMAC-SHA256.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GXK
{
    public class GalaxkeyUser
    {
        public string AsymmKey { get; set; }
        public string EmailId { get; set; }
        public bool Owner { get; set; }
        internal byte[] m_arrWrappedKey;
    }

    public class SecuredDocument
    {
        public string Name { get; set; }
    }

    public class GXKFile
    {
        const string MAGIC = "GXK1";

        public byte[] InputData { get; set; }
        public byte[] OutputData { get; set; }
        public string Error { get; set; }
        public List<GalaxkeyUser> Users { get; private set; }

        SecuredDocument m_objDocument = new SecuredDocument();
        byte[] m_arrIV;
        byte[] m_arrCipher;
        byte[] m_arrMac;
        int m_nSignedLength;

        public GXKFile()
        {
            Users = new List<GalaxkeyUser>();
            Error = "";
        }

        public int fnAddUser(GalaxkeyUser objUser)
        {
            Users.Add(objUser);
            return 0;
        }

        public int fnAddDocument(SecuredDocument objDocument)
        {
            m_objDocument = objDocument;
            return 0;
        }

        public int fnSecureBuffer()
        {
            try
            {
                if (InputData == null || Users.Count == 0)
                {
                    Error = "No data or no users to secure for.";
                    return 1;
                }
                byte[] arrKeys = new byte[64];
                byte[] arrIV = new byte[16];
                using (RandomNumberGenerator objRng = RandomNumberGenerator.Create())
                {
                    objRng.GetBytes(arrKeys);
                    objRng.GetBytes(arrIV);
                }
                byte[] arrCipher = fnTransform(arrKeys, arrIV, InputData, true);

                using (MemoryStream objStream = new MemoryStream())
                using (BinaryWriter objWriter = new BinaryWriter(objStream, Encoding.UTF8))
                {
                    objWriter.Write(MAGIC);
                    objWriter.Write(m_objDocument.Name ?? "");
                    objWriter.Write(Users.Count);
                    foreach (GalaxkeyUser objUser in Users)
                    {
                        byte[] arrWrapped;
                        using (RSACryptoServiceProvider objRsa = new RSACryptoServiceProvider())
                        {
                            objRsa.PersistKeyInCsp = false;
                            objRsa.FromXmlString(objUser.AsymmKey);
                            arrWrapped = objRsa.Encrypt(arrKeys, true);
                        }
                        objWriter.Write(objUser.EmailId ?? "");
                        objWriter.Write(objUser.Owner);
                        objWriter.Write(arrWrapped.Length);
                        objWriter.Write(arrWrapped);
                    }
                    objWriter.Write(arrIV);
                    objWriter.Write(arrCipher.Length);
                    objWriter.Write(arrCipher);
                    objWriter.Flush();
                    byte[] arrMac = fnMac(arrKeys, objStream.GetBuffer(), (int)objStream.Length);
                    objWriter.Write(arrMac);
                    objWriter.Flush();
                    OutputData = objStream.ToArray();
                }
                return 0;
            }
            catch (Exception ex)
            {
                Error = "Failed to secure buffer : " + ex.Message;
                return 2;
            }
        }

        //Reads the users of a secured buffer (InputData); no key is needed for this
        public int fnLoadGXKFromBuffer()
        {
            try
            {
                Users.Clear();
                using (BinaryReader objReader = new BinaryReader(new MemoryStream(InputData), Encoding.UTF8))
                {
                    if (objReader.ReadString() != MAGIC)
                    {
                        Error = "Not a secured buffer.";
                        return 1;
                    }
                    m_objDocument = new SecuredDocument();
                    m_objDocument.Name = objReader.ReadString();
                    int nUsers = objReader.ReadInt32();
                    for (int i = 0; i < nUsers; i++)
                    {
                        GalaxkeyUser objUser = new GalaxkeyUser();
                        objUser.EmailId = objReader.ReadString();
                        objUser.Owner = objReader.ReadBoolean();
                        objUser.m_arrWrappedKey = objReader.ReadBytes(objReader.ReadInt32());
                        Users.Add(objUser);
                    }
                    m_arrIV = objReader.ReadBytes(16);
                    int nCipher = objReader.ReadInt32();
                    m_arrCipher = objReader.ReadBytes(nCipher);
                    m_nSignedLength = (int)objReader.BaseStream.Position;
                    m_arrMac = objReader.ReadBytes(32);
                    if (m_arrIV.Length != 16 || m_arrCipher.Length != nCipher || m_arrMac.Length != 32 || objReader.BaseStream.Position != InputData.Length)
                    {
                        throw new Exception("buffer is damaged");
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                Users.Clear();
                Error = "Failed to load secured buffer : " + ex.Message;
                return 2;
            }
        }

        public int fnRestoreFromBuffer(string strIdentity, string strPrivateKey)
        {
            try
            {
                if (m_arrMac == null && fnLoadGXKFromBuffer() != 0)
                {
                    return 1;
                }
                GalaxkeyUser objUser = Users.Find(x => x.EmailId.Equals(strIdentity ?? "", StringComparison.OrdinalIgnoreCase));
                if (objUser == null)
                {
                    Error = "Identity " + strIdentity + " is not a user of this buffer.";
                    return 3;
                }
                byte[] arrKeys;
                using (RSACryptoServiceProvider objRsa = new RSACryptoServiceProvider())
                {
                    objRsa.PersistKeyInCsp = false;
                    objRsa.FromXmlString(strPrivateKey);
                    arrKeys = objRsa.Decrypt(objUser.m_arrWrappedKey, true);
                }
                byte[] arrMac = fnMac(arrKeys, InputData, m_nSignedLength);
                int nDiff = 0;
                for (int i = 0; i < arrMac.Length; i++)
                {
                    nDiff |= arrMac[i] ^ m_arrMac[i];
                }
                if (nDiff != 0)
                {
                    Error = "Secured buffer is damaged.";
                    return 4;
                }
                OutputData = fnTransform(arrKeys, m_arrIV, m_arrCipher, false);
                return 0;
            }
            catch (Exception ex)
            {
                Error = "Failed to restore buffer : " + ex.Message;
                return 2;
            }
        }

        static byte[] fnTransform(byte[] arrKeys, byte[] arrIV, byte[] arrData, bool bEncrypt)
        {
            byte[] arrAesKey = new byte[32];
            Array.Copy(arrKeys, 0, arrAesKey, 0, 32);
            using (Aes objAes = Aes.Create())
            using (ICryptoTransform objTransform = bEncrypt ? objAes.CreateEncryptor(arrAesKey, arrIV) : objAes.CreateDecryptor(arrAesKey, arrIV))
            {
                return objTransform.TransformFinalBlock(arrData, 0, arrData.Length);
            }
        }

        static byte[] fnMac(byte[] arrKeys, byte[] arrData, int nLength)
        {
            byte[] arrMacKey = new byte[32];
            Array.Copy(arrKeys, 32, arrMacKey, 0, 32);
            using (HMACSHA256 objMac = new HMACSHA256(arrMacKey))
            {
                return objMac.ComputeHash(arrData, 0, nLength);
            }
        }
    }
}
