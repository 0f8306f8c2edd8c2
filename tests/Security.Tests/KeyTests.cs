/*
 * Drives DataManager with users' RSA keys: records are secured with the configuration's public
 * keys, then restored, listed, filtered, exported and searched with the two users' private keys,
 * and configurations are replaced, extended or restored with re-keying. xUnit makes a new instance
 * for each test, and each instance asks StandIns for two new databases, source and secured. Every
 * DataManager from fnManager opens both, so state passes between calls only through those
 * databases and files under StandIns.BasePath. Every test calls fnSecuredStore first: it
 * configures U1 as requester and U2 as approver, creates the secure configuration, and stores the
 * records, keeping their secured data in m_lstSecured for fnRead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using UBODataManager;
using Xunit;

namespace Security.Tests
{
    //The calls the web portal makes with the users' private keys, on records secured by fnSecureRecord
    [Collection("StandIns")]
    public class KeyTests
    {
        const string U1 = "one@example.com";
        const string U2 = "two@example.com";
        /// <summary>
        /// Static, so each user's key pair is made once and is the same in every test of the run.
        /// </summary>
        static readonly Dictionary<string, string[]> s_dictKeys = new Dictionary<string, string[]>();

        readonly string m_strSource;
        readonly string m_strSecured;
        /// <summary>
        /// Secured data in storing order; index i belongs to the i-th record given to
        /// fnSecuredStore, and fnRead picks entries by that index.
        /// </summary>
        readonly List<UBOSecuredData> m_lstSecured = new List<UBOSecuredData>();

        public KeyTests(StandIns objStandIns)
        {
            // Fresh empty databases per test, so records from one test never appear in another.
            m_strSource = objStandIns.fnNewDatabase();
            m_strSecured = objStandIns.fnNewDatabase();
        }

        //A user's key pair, made as fnGenerateNewPair makes its own: [private, public]
        static string[] Key(string strUser)
        {
            if (!s_dictKeys.ContainsKey(strUser))
            {
                using (RSACryptoServiceProvider objRsa = new RSACryptoServiceProvider(1024))
                {
                    // Index 0 holds the XML with private parameters and index 1 the public key
                    // only; callers pick [0] to restore and [1] to secure.
                    s_dictKeys[strUser] = new[] { objRsa.ToXmlString(true), objRsa.ToXmlString(false) };
                }
            }
            return s_dictKeys[strUser];
        }

        DataManager fnManager()
        {
            // A new manager per call keeps nothing in memory between calls; see the explicit
            // fnGetUBOConfugrations call before fnSecureRecord in
            // SetConfigurationsNewWithSeveralApprovers.
            return new DataManager(m_strSource, m_strSecured);
        }

        //Users U1 and U2 configured, the secure configuration made for them, and the records secured and stored
        DataManager fnSecuredStore(params UBOSFRecord[] arrRecords)
        {
            DataManager objManager = fnManager();
            TestData.fnConfigure(objManager, U1, U2);
            // The secure configuration is made from both public keys and must exist before
            // fnSecureRecord is called.
            Assert.NotEmpty(objManager.fnGetSecureConfigrations(Key(U1)[1], Key(U2)[1], U1, U2));
            for (int i = 0; i < arrRecords.Length; i++)
            {
                // Galaxkey ids follow position: gxk-1, gxk-2, and so on.
                UBOSecuredData objSecured = new UBOSecuredData { Name = arrRecords[i].strGivenName, GalaxkeyID = "gxk-" + (i + 1), SFID = arrRecords[i].strSFID };
                objSecured.SecuredData = objManager.fnSecureRecord(arrRecords[i]);
                Assert.NotEmpty(objSecured.SecuredData);
                // strId is the 1-based position; the list tests see these ids in strIds, newest
                // first, such as "3,2,1".
                arrRecords[i].strId = (i + 1).ToString();
                Assert.True(objManager.fnUpdateSecuredRecordsInDB(objSecured, arrRecords[i]));
                m_lstSecured.Add(objSecured);
            }
            return objManager;
        }

        UBOSFRecord fnRead(string strUserOne, string strUserTwo, int nRecord = 0)
        {
            // Restoring needs both private keys and both identities; a mismatch in either gives
            // null.
            return fnManager().fnRestoreRecord(Key(strUserOne)[0], Key(strUserTwo)[0], m_lstSecured[nRecord].SecuredData, strUserOne, strUserTwo);
        }

        //The portal saves a configuration under the id of the stored configuration row
        UBOconfigurations fnWithId(UBOconfigurations objConfig)
        {
            objConfig.Id = fnManager().fnGetUBOConfugrations().Id;
            return objConfig;
        }

        /// <summary>
        /// Filters go to fnGetDecryptedList as the Base64 of the JSON's UTF-8 bytes.
        /// </summary>
        static string fnFilter(string strJson)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(strJson));
        }

        /// <summary>
        /// sf-1 and sf-3 share the default registration number REG-1, and sf-2 has another; sf-3
        /// carries the "Remove All" status.
        /// </summary>
        UBOSFRecord[] fnThreeRecords()
        {
            UBOSFRecord objRemoveAll = TestData.fnNewRecord("sf-3", "Layla", "Nasser");
            objRemoveAll.strUBOStatus = "Remove All";
            UBOSFRecord objOtherCompany = TestData.fnNewRecord("sf-2", "Omar", "Haddad");
            objOtherCompany.strCompanyRegistrationNo = "REG-2";
            return new[] { TestData.fnNewRecord("sf-1", "Amina", "Haddad"), objOtherCompany, objRemoveAll };
        }

        [Fact]
        public void RestoreRecordWithBothUsersKeys()
        {
            fnSecuredStore(TestData.fnNewRecord("sf-1", "Amina", "Haddad"));
            UBOSFRecord objRecord = fnRead(U1, U2);
            Assert.Equal("Amina", objRecord.strGivenName);
            Assert.Equal("P1234", objRecord.strPassportNo);

            DataManager objWrongKey = fnManager();
            // A wrong second private key gives null and sets Error.
            Assert.Null(objWrongKey.fnRestoreRecord(Key(U1)[0], Key("other@example.com")[0], m_lstSecured[0].SecuredData, U1, U2));
            Assert.NotEmpty(objWrongKey.Error);
            // The right keys with a wrong identity also give null.
            Assert.Null(fnManager().fnRestoreRecord(Key(U1)[0], Key(U2)[0], m_lstSecured[0].SecuredData, U1, "other@example.com"));
        }

        [Fact]
        public void DecryptedListWithAndWithoutFilter()
        {
            fnSecuredStore(fnThreeRecords());
            int nTotal;
            string strIds;
            // With the filter flag false, all three records come back newest first, with a total
            // of 3 and their ids in the same order.
            List<UBOSFRecord> lstAll = fnManager().fnGetDecryptedList(Key(U1)[0], Key(U2)[0], U1, U2, "", 0, 10, false, out nTotal, out strIds);
            Assert.Equal(new[] { "sf-3", "sf-2", "sf-1" }, lstAll.Select(x => x.strSFID));
            Assert.Equal(3, nTotal);
            Assert.Equal("3,2,1", strIds);
            // The Galaxkey id comes from the stored row: the third record holds gxk-3.
            Assert.Equal("gxk-3", lstAll[0].strGalaxkeyID);

            // AND: the family-name match ignores case and keeps sf-1 and sf-2, and the given name
            // then leaves only sf-2.
            string strAnd = fnFilter("{\"searchdata\":[{\"bool\":\"AND\",\"field\":\"FamilyName\",\"data\":\"haddad\"},{\"bool\":\"AND\",\"field\":\"GivenName\",\"data\":\"Omar\"}]}");
            List<UBOSFRecord> lstAnd = fnManager().fnGetDecryptedList(Key(U1)[0], Key(U2)[0], U1, U2, "", 0, 10, true, out nTotal, out strIds, strAnd);
            Assert.Equal(new[] { "sf-2" }, lstAnd.Select(x => x.strSFID));
            Assert.Equal(1, nTotal);
            Assert.Equal("2", strIds);

            // OR: sf-2 matches by given name and sf-3 by family name, listed newest first.
            string strOr = fnFilter("{\"searchdata\":[{\"bool\":\"OR\",\"field\":\"GivenName\",\"data\":\"Omar\"},{\"bool\":\"OR\",\"field\":\"FamilyName\",\"data\":\"Nasser\"}]}");
            List<UBOSFRecord> lstOr = fnManager().fnGetDecryptedList(Key(U1)[0], Key(U2)[0], U1, U2, "", 0, 10, true, out nTotal, out strIds, strOr);
            Assert.Equal(new[] { "sf-3", "sf-2" }, lstOr.Select(x => x.strSFID));

            //a "Remove All" record that does not match comes back beside a kept record of its company
            string strOne = fnFilter("{\"searchdata\":[{\"bool\":\"AND\",\"field\":\"GivenName\",\"data\":\"Amina\"}]}");
            // Only sf-1 matches; sf-3 shares its registration number and is "Remove All", so it is
            // listed after it, while sf-2 of the other company is not, giving strIds "1,3".
            List<UBOSFRecord> lstOne = fnManager().fnGetDecryptedList(Key(U1)[0], Key(U2)[0], U1, U2, "", 0, 10, true, out nTotal, out strIds, strOne);
            Assert.Equal(new[] { "sf-1", "sf-3" }, lstOne.Select(x => x.strSFID));
            Assert.Equal("1,3", strIds);
        }

        [Fact]
        public void ExportAndSearch()
        {
            fnSecuredStore(fnThreeRecords());
            // The id list tolerates spaces and a trailing comma: "1, 3," gives records 3 and 1,
            // newest first, and an empty list gives all three.
            Assert.Equal(new[] { "sf-3", "sf-1" }, fnManager().fnGetDecryptedListForExport(Key(U1)[0], Key(U2)[0], U1, U2, "1, 3,").Select(x => x.strSFID));
            Assert.Equal(3, fnManager().fnGetDecryptedListForExport(Key(U1)[0], Key(U2)[0], U1, U2, "").Count);

            // The search ignores case and returns secured entries, identified here by SFID.
            List<UBOSecuredData> lstFound = fnManager().fnSearchInSecuredRecords("nasser", Key(U1)[0], Key(U2)[0], "", U1, U2);
            Assert.Equal("sf-3", lstFound.Single().SFID);
            Assert.Empty(fnManager().fnSearchInSecuredRecords("nobody", Key(U1)[0], Key(U2)[0], "", U1, U2));

            //a record that cannot be restored is passed over, the others are still exported and searched
            StandIns.fnExecute(m_strSecured, "insert into ubo_secured_data (Name, GalaxkeyID, SFID, SecuredData, LastModified) values ('Damaged', 'gxk-4', 'sf-4', 'damaged', @p0)", DateTime.Now);
            // Export still gives the three good records and leaves the damaged one out.
            Assert.Equal(new[] { "sf-3", "sf-2", "sf-1" }, fnManager().fnGetDecryptedListForExport(Key(U1)[0], Key(U2)[0], U1, U2, "").Select(x => x.strSFID));
            Assert.Equal("sf-3", fnManager().fnSearchInSecuredRecords("nasser", Key(U1)[0], Key(U2)[0], "", U1, U2).Single().SFID);
        }

        [Fact]
        public void NewUsersReadTheRecordsAfterReconfiguration()
        {
            fnSecuredStore(TestData.fnNewRecord("sf-1", "Amina", "Haddad"));
            UBOconfigurations objNew = TestData.fnNewConfig("new1@example.com", "new2@example.com");
            objNew.Id = fnManager().fnGetUBOConfugrations().Id;
            // The old users' private keys and the new users' public keys re-key the records:
            // afterwards the new pair can read them and the old pair cannot.
            Assert.True(fnManager().fnSetUBOConfigurations(objNew, "admin@example.com", Key(U1)[0], Key(U2)[0], Key("new1@example.com")[1], Key("new2@example.com")[1]));

            Assert.Equal("Amina", fnRead("new1@example.com", "new2@example.com").strGivenName);
            Assert.Null(fnRead(U1, U2));
            Assert.Equal("new1@example.com", fnManager().fnGetUBOConfugrations().UserOneIdentity);

            //without the old users' keys nothing changes
            UBOconfigurations objOther = TestData.fnNewConfig("x@example.com", "y@example.com");
            objOther.Id = objNew.Id;
            // U1 and U2 are no longer the configured users, so their keys are refused and the
            // stored configuration stays as it was.
            Assert.False(fnManager().fnSetUBOConfigurations(objOther, "admin@example.com", Key(U1)[0], Key(U2)[0], Key("x@example.com")[1], Key("y@example.com")[1]));
            Assert.Equal("new1@example.com", fnManager().fnGetUBOConfugrations().UserOneIdentity);
        }

        [Fact]
        public void SetConfigurationsNewWithSeveralApprovers()
        {
            fnSecuredStore(TestData.fnNewRecord("sf-1", "Amina", "Haddad"));
            UBOconfigurations objNew = TestData.fnNewConfig(U1, U2, "three@example.com");
            objNew.Id = fnManager().fnGetUBOConfugrations().Id;
            // Takes the requester's private key, a list of approver private keys, the requester's
            // public key and a list of approver public keys; the extra public key adds a third
            // approver.
            Assert.True(fnManager().fnSetUBOConfigurations_New(objNew, "admin@example.com", Key(U1)[0], new List<string> { Key(U2)[0] }, Key(U1)[1], new List<string> { Key(U2)[1], Key("three@example.com")[1] }));

            UBOconfigurations objRead = fnManager().fnGetUBOConfugrations();
            Assert.Single(objRead.lstUBOConfig);
            // The old flat field holds the approvers joined by commas.
            Assert.Equal(U2 + ",three@example.com", objRead.UserTwoIdentity);
            XmlDocument objSecure = new XmlDocument();
            // SecureConfig is the Base64 of UTF-8 XML, which now carries a non-empty bkup element.
            objSecure.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(objRead.SecureConfig)));
            Assert.NotEmpty(objSecure.SelectSingleNode("//bkup").InnerText);
            //records are still secured with the configuration's public keys, as the service does it
            DataManager objService = fnManager();
            // Loads the configuration into this manager; fnSecureRecord runs after it on the same
            // object.
            objService.fnGetUBOConfugrations();
            Assert.NotEmpty(objService.fnSecureRecord(TestData.fnNewRecord("sf-2", "Omar", "Haddad")));
        }

        /// <summary>
        /// fnSetUBOConfigurations_Brameza takes private and public keys keyed by identity, and
        /// adds, replaces or, with the final true, removes one requester's entry.
        /// </summary>
        [Fact]
        public void BramezaAddReplaceAndRemoveRequesterConfiguration()
        {
            fnSecuredStore(TestData.fnNewRecord("sf-1", "Amina", "Haddad"));
            Dictionary<string, string> dictPublic = new[] { U1, U2, "req2@example.com", "app2@example.com", "app3@example.com" }.ToDictionary(x => x, x => Key(x)[1]);

            //add a second requester with its approver
            Assert.True(fnManager().fnSetUBOConfigurations_Brameza(fnWithId(TestData.fnNewConfig("req2@example.com", "app2@example.com")), "admin@example.com", new[] { U1, U2 }.ToDictionary(x => x, x => Key(x)[0]), dictPublic));
            Assert.Equal(new[] { U1, "req2@example.com" }, fnManager().fnGetUBOConfugrations().lstUBOConfig.Select(x => x.clsObjRequester.RequesterEmail));
            // After adding, both the new pair and the original pair can read the record.
            Assert.Equal("Amina", fnRead("req2@example.com", "app2@example.com").strGivenName);
            Assert.Equal("Amina", fnRead(U1, U2).strGivenName);

            //replace its approver
            Assert.True(fnManager().fnSetUBOConfigurations_Brameza(fnWithId(TestData.fnNewConfig("req2@example.com", "app3@example.com")), "admin@example.com", new[] { "req2@example.com", "app2@example.com" }.ToDictionary(x => x, x => Key(x)[0]), dictPublic));
            UBOconfigurations objRead = fnManager().fnGetUBOConfugrations();
            Assert.Equal(2, objRead.lstUBOConfig.Count);
            Assert.Equal("app3@example.com", objRead.lstUBOConfig[1].objApprover.Single().ApproverEmail);
            Assert.Equal("Amina", fnRead("req2@example.com", "app3@example.com").strGivenName);
            // The replaced approver can no longer read the record.
            Assert.Null(fnRead("req2@example.com", "app2@example.com"));

            //remove it
            Assert.True(fnManager().fnSetUBOConfigurations_Brameza(fnWithId(TestData.fnNewConfig("req2@example.com", "app3@example.com")), "admin@example.com", new[] { U1, U2 }.ToDictionary(x => x, x => Key(x)[0]), dictPublic, true));
            Assert.Equal(new[] { U1 }, fnManager().fnGetUBOConfugrations().lstUBOConfig.Select(x => x.clsObjRequester.RequesterEmail));
            Assert.Equal("Amina", fnRead(U1, U2).strGivenName);

            //without a requester's and approver's private keys nothing changes
            Assert.False(fnManager().fnSetUBOConfigurations_Brameza(fnWithId(TestData.fnNewConfig("req4@example.com", "app3@example.com")), "admin@example.com", new Dictionary<string, string>(), dictPublic));
            Assert.Single(fnManager().fnGetUBOConfugrations().lstUBOConfig);
        }

        [Fact]
        public void RemoveConfigurationAndCheckRequester()
        {
            fnSecuredStore(TestData.fnNewRecord("sf-1", "Amina", "Haddad"));
            Dictionary<string, string> dictPublic = new[] { U1, U2, "req2@example.com", "app2@example.com" }.ToDictionary(x => x, x => Key(x)[1]);
            Assert.True(fnManager().fnSetUBOConfigurations_Brameza(fnWithId(TestData.fnNewConfig("req2@example.com", "app2@example.com")), "admin@example.com", new[] { U1, U2 }.ToDictionary(x => x, x => Key(x)[0]), dictPublic));

            DataManager objManager = fnManager();
            UBOconfigurations objStored = objManager.fnGetUBOConfugrations();
            // Returns false when an entry with the same requester and approver exists, and true
            // when either one differs.
            Assert.False(objManager.checkRequesterRecord(objStored.lstUBOConfig, TestData.fnNewConfig("req2@example.com", "app2@example.com").clsUBOConfig));
            Assert.True(objManager.checkRequesterRecord(objStored.lstUBOConfig, TestData.fnNewConfig("req2@example.com", "app9@example.com").clsUBOConfig));
            Assert.True(objManager.checkRequesterRecord(objStored.lstUBOConfig, TestData.fnNewConfig("req9@example.com", "app2@example.com").clsUBOConfig));

            // Removes an entry by requester identity without any keys; SecureConfig is left
            // unchanged, so U1 and U2 still read the record.
            Assert.True(objManager.fnRemoveConfiguration(objStored, "req2@example.com"));
            UBOconfigurations objRead = fnManager().fnGetUBOConfugrations();
            Assert.Equal(new[] { U1 }, objRead.lstUBOConfig.Select(x => x.clsObjRequester.RequesterEmail));
            Assert.Equal(objStored.SecureConfig, objRead.SecureConfig);
            Assert.Equal("Amina", fnRead(U1, U2).strGivenName);
        }

        [Fact]
        public void SecureConfigurationBackupAndRestore()
        {
            fnSecuredStore(TestData.fnNewRecord("sf-1", "Amina", "Haddad"));
            //no backup in the secure configuration yet: the emergency file that fnGenerateNewPair wrote
            string strEmergency = File.ReadAllText(StandIns.BasePath + "\\_backup.dat");
            Assert.Equal(strEmergency, fnManager().SecureConfigBkup());
            Assert.Contains("<pvt_user2>", Encoding.UTF8.GetString(Convert.FromBase64String(strEmergency)));

            //a secure configuration that keeps its own backup gives that one
            Dictionary<string, string> dictPublic = new[] { U1, U2, "req2@example.com", "app2@example.com" }.ToDictionary(x => x, x => Key(x)[1]);
            Assert.True(fnManager().fnSetUBOConfigurations_Brameza(fnWithId(TestData.fnNewConfig("req2@example.com", "app2@example.com")), "admin@example.com", new[] { U1, U2 }.ToDictionary(x => x, x => Key(x)[0]), dictPublic));
            string strOldSecureConfig = fnManager().fnGetUBOConfugrations().SecureConfig;
            XmlDocument objSecure = new XmlDocument();
            objSecure.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(strOldSecureConfig)));
            // Once the secure configuration carries a bkup element, SecureConfigBkup returns that
            // element's text instead of the file.
            Assert.Equal(objSecure.SelectSingleNode("//bkup").InnerText, fnManager().SecureConfigBkup());
            Assert.NotEqual(strEmergency, fnManager().SecureConfigBkup());

            //a secure configuration taken earlier is put back
            Assert.True(fnManager().fnSetUBOConfigurations(fnWithId(TestData.fnNewConfig("new1@example.com", "new2@example.com")), "admin@example.com", Key(U1)[0], Key(U2)[0], Key("new1@example.com")[1], Key("new2@example.com")[1]));
            Assert.Null(fnRead(U1, U2));
            // UpdateSecureConfig puts the earlier Base64 secure configuration back, and U1 and U2
            // can read the record again.
            Assert.True(fnManager().UpdateSecureConfig(strOldSecureConfig));
            Assert.Equal("Amina", fnRead(U1, U2).strGivenName);
        }
    }
}
