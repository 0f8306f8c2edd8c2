/*
 * Tests DataManager against two fresh databases made by the shared StandIns fixture, one holding
 * the source rows and one holding the secured data. Rows are seeded straight into the source table
 * or written through DataManager itself. They are then read back through DataManager or checked
 * with raw queries. The tests cover FIDO keys, the audit trail, paging of secured records, daily
 * counts, decryption of pending rows, status write-back and the stored configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UBODataManager;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// xUnit does not run tests of one collection in parallel, and it injects the collection's
    /// shared StandIns fixture into the constructor.
    /// </summary>
    [Collection("StandIns")]
    public class DatabaseTests
    {
        /// <summary>
        /// Rows must be encrypted with StandIns.fnSFEncrypt under this same key and read with
        /// fnGetUnprocessedRecrods under it, or their fields do not decrypt.
        /// </summary>
        const string SF_KEY = "0123456789abcdef";
        readonly StandIns m_objStandIns;
        readonly string m_strSource;
        readonly string m_strSecured;
        readonly DataManager m_objManager;

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own empty source and
        /// secured databases; DataManager takes the source connection first and the secured one
        /// second.
        /// </summary>
        public DatabaseTests(StandIns objStandIns)
        {
            m_objStandIns = objStandIns;
            m_strSource = objStandIns.fnNewDatabase();
            m_strSecured = objStandIns.fnNewDatabase();
            m_objManager = new DataManager(m_strSource, m_strSecured);
        }

        void fnAddSourceRow(string strSFID, string strStatus, DateTime dtLastModified, string strGivenName = "", string strPassport = "")
        {
            // @p2 is bound to both SR_Last_Modified and Inserted_Datetime, so both columns hold
            // the same time.
            StandIns.fnExecute(m_strSource, "insert into ubo_data (SF_Id, galaxystatus, SR_Last_Modified, GivenName, Passport_no, Inserted_Datetime) values (@p0, @p1, @p2, @p3, @p4, @p2)",
                strSFID, strStatus, dtLastModified, strGivenName, strPassport);
        }

        [Fact]
        public void FidoKeys()
        {
            Assert.True(m_objManager.fnSetFidoConfig("a@example.com", "key-a", "xa", "ya"));
            Assert.True(m_objManager.fnSetFidoConfig("b@example.com", "key-b", "xb", "yb"));
            // An empty FIDO key is refused with false and nothing is stored; the identity list
            // read later holds only a and b.
            Assert.False(m_objManager.fnSetFidoConfig("c@example.com", "", "xc", "yc"));

            FidoConfig objFido = m_objManager.fnGetFidoConfig("a@example.com");
            Assert.Equal("key-a", objFido.FidoKey);
            Assert.Equal("xa", objFido.CredentialKeyX);
            Assert.Equal("ya", objFido.CredentialKeyY);
            // The identities are expected joined by commas in the order they were added.
            Assert.Equal("a@example.com,b@example.com", m_objManager.fnGetAllFidoConfigIdentities());

            Assert.True(m_objManager.fnDeleteFidoConfig("a@example.com"));
            // After a delete, the read gives back an object whose Email is null, not null itself.
            Assert.Null(m_objManager.fnGetFidoConfig("a@example.com").Email);
            Assert.Equal("b@example.com", m_objManager.fnGetAllFidoConfigIdentities());
        }

        [Fact]
        public void AuditTrail()
        {
            // Starting one minute back leaves room for small clock differences around the time the
            // store stamps on ActionOn.
            DateTime dtBefore = DateTime.UtcNow.AddMinutes(-1);
            Assert.True(m_objManager.fnAddAudit(new UBOAudit { Action = "Login", ActionBy = "alice@example.com", Details = "first" }));
            Assert.True(m_objManager.fnAddAudit(new UBOAudit { Action = "Export", ActionBy = "alice@example.com", Details = "csv" }));
            Assert.True(m_objManager.fnAddAudit(new UBOAudit { Action = "Login", ActionBy = "bob@example.com", Details = "second" }));

            List<UBOAudit> lstAll = m_objManager.fnGetAudits(null, null, null, null);
            // Audits come back newest first: the entries added as first, csv and second are read
            // as second, csv, first.
            Assert.Equal(new[] { "second", "csv", "first" }, lstAll.Select(x => x.Details));
            Assert.InRange(lstAll[0].ActionOn, dtBefore, DateTime.UtcNow.AddMinutes(1));

            // The first argument filters on ActionBy and the second on Action; given together they
            // must both match, so alice with Login leaves only "first".
            Assert.Equal(2, m_objManager.fnGetAudits("alice@example.com", null, null, null).Count);
            Assert.Equal(2, m_objManager.fnGetAudits(null, "Login", null, null).Count);
            Assert.Equal("first", m_objManager.fnGetAudits("alice@example.com", "Login", null, null).Single().Details);
            // The third and fourth arguments bound ActionOn from and to; a start one minute ahead,
            // or a range ending at dtBefore, matches nothing.
            Assert.Equal(3, m_objManager.fnGetAudits(null, null, dtBefore, null).Count);
            Assert.Empty(m_objManager.fnGetAudits(null, null, DateTime.UtcNow.AddMinutes(1), null));
            Assert.Equal(3, m_objManager.fnGetAudits(null, null, dtBefore, DateTime.UtcNow.AddMinutes(1)).Count);
            Assert.Empty(m_objManager.fnGetAudits(null, null, dtBefore.AddDays(-1), dtBefore));
            Assert.Single(m_objManager.fnGetAudits("bob@example.com", null, dtBefore, DateTime.UtcNow.AddMinutes(1)));
        }

        [Fact]
        public void BrowseSecuredRecordsWithoutKeys()
        {
            for (int i = 1; i <= 3; i++)
            {
                fnAddSourceRow("sf-" + i, "Inserted", DateTime.Now);
                UBOSFRecord objRecord = new UBOSFRecord { strId = i.ToString(), strSFID = "sf-" + i };
                UBOSecuredData objSecured = new UBOSecuredData { Name = "Name " + i, GalaxkeyID = "gxk-" + i, SFID = "sf-" + i, SecuredData = "data-" + i };
                // Each record is written to the secured database and its source row is marked, so
                // the secured ids run 1, 2, 3 in insertion order.
                Assert.True(m_objManager.fnUpdateSecuredRecordsInDB(objSecured, objRecord));
            }

            // The list comes newest id first; the first argument caps the count, for example 2
            // gives ids 3 and 2.
            Assert.Equal(new long[] { 3, 2, 1 }, m_objManager.fnGetSecuredList().Select(x => x.Id));
            Assert.Equal(new long[] { 3, 2 }, m_objManager.fnGetSecuredList(2).Select(x => x.Id));
            // The second argument keeps only ids below it, and -1 as the first means no cap: below
            // 3 gives 2 and 1, and below 3 capped at one gives 2.
            Assert.Equal(new long[] { 2, 1 }, m_objManager.fnGetSecuredList(-1, 3).Select(x => x.Id));
            Assert.Equal(new long[] { 2 }, m_objManager.fnGetSecuredList(1, 3).Select(x => x.Id));
            // Nothing below id 1 is expected as null, not as an empty list.
            Assert.Null(m_objManager.fnGetSecuredList(-1, 1));

            UBOSecuredData objSelected = m_objManager.fnGetSelectedRecord("gxk-2");
            Assert.Equal("sf-2", objSelected.SFID);
            Assert.Equal("data-2", objSelected.SecuredData);
            Assert.Equal("Name 2", objSelected.Name);
            // An unknown Galaxkey id gives null.
            Assert.Null(m_objManager.fnGetSelectedRecord("gxk-9"));

            Assert.Equal(3, m_objManager.fnGetEncryptedRecordCount());

            //a count that fails says why
            StandIns.fnExecute(m_strSecured, "drop table ubo_secured_data");
            DataManager objBroken = new DataManager(m_strSource, m_strSecured);
            // A count that fails is reported as 0 with Error set, not by an exception.
            Assert.Equal(0, objBroken.fnGetEncryptedRecordCount());
            Assert.NotEmpty(objBroken.Error);
        }

        [Fact]
        public void DailyCounts()
        {
            fnAddSourceRow("sf-1", "Error", DateTime.Now);
            fnAddSourceRow("sf-2", "Processed", DateTime.Now);
            fnAddSourceRow("sf-3", "Processed", DateTime.Now);
            fnAddSourceRow("sf-4", "Inserted", DateTime.Now);
            // Only rows dated today are counted: the row from yesterday is left out. That gives 1
            // error, 2 processed and 1 inserted, 4 in all.
            fnAddSourceRow("sf-5", "Inserted", DateTime.Now.AddDays(-1));

            XmlDocument objXml = new XmlDocument();
            objXml.LoadXml(m_objManager.fnGetCountForDailyReport());
            Assert.Equal("4", objXml.SelectSingleNode("//total_records").InnerText);
            Assert.Equal("1", objXml.SelectSingleNode("//error_records").InnerText);
            Assert.Equal("2", objXml.SelectSingleNode("//processed_records").InnerText);
            Assert.Equal("1", objXml.SelectSingleNode("//inserted_records").InnerText);
        }

        [Fact]
        public void UnprocessedRecordsDecryptedWithTheSFKey()
        {
            fnAddSourceRow("sf-1", "Inserted", DateTime.Now, StandIns.fnSFEncrypt(SF_KEY, "Amina"), StandIns.fnSFEncrypt(SF_KEY, "P1234"));
            // The passport of sf-2 is stored unencrypted, so its decryption fails. The record is
            // still returned, with status Error and remarks that name the column.
            fnAddSourceRow("sf-2", "Inserted", DateTime.Now, StandIns.fnSFEncrypt(SF_KEY, "Omar"), "not encrypted");
            // A Processed row is not pending, so only the two Inserted rows come back, in
            // insertion order.
            fnAddSourceRow("sf-3", "Processed", DateTime.Now, StandIns.fnSFEncrypt(SF_KEY, "Done"));

            List<UBOSFRecord> lstRecords = m_objManager.fnGetUnprocessedRecrods(SF_KEY);
            Assert.Equal(2, lstRecords.Count);
            Assert.Equal("Amina", lstRecords[0].strGivenName);
            Assert.Equal("P1234", lstRecords[0].strPassportNo);
            Assert.Equal("sf-1", lstRecords[0].strSFID);
            Assert.Equal("", lstRecords[0].strGalaxkeyStatus);
            Assert.Equal("Omar", lstRecords[1].strGivenName);
            Assert.Equal("Error", lstRecords[1].strGalaxkeyStatus);
            Assert.Contains("'Passport_no'", lstRecords[1].strGalaxkeyRemarks);

            //old records mode: fields are taken as they are
            DataManager objPlain = new DataManager(m_strSource, m_strSecured);
            // With bDecryptSource off, fields are returned as stored, so a plain value raises no
            // error status.
            objPlain.bDecryptSource = false;
            List<UBOSFRecord> lstPlain = objPlain.fnGetUnprocessedRecrods(SF_KEY);
            Assert.Equal("not encrypted", lstPlain[1].strPassportNo);
            Assert.Equal("", lstPlain[1].strGalaxkeyStatus);
        }

        [Fact]
        public void UpdateSecuredRecordsMarksTheSourceRows()
        {
            fnAddSourceRow("sf-1", "Inserted", DateTime.Now);
            fnAddSourceRow("sf-2", "Inserted", DateTime.Now);
            UBOSFRecord objOk = new UBOSFRecord { strId = "1", strSFID = "sf-1" };
            UBOSFRecord objFailed = new UBOSFRecord { strId = "2", strSFID = "sf-2", strGalaxkeyStatus = "Error", strGalaxkeyRemarks = "Failed to decrypt 'GivenName'" };

            Assert.True(m_objManager.fnUpdateSecuredRecordsInDB(new UBOSecuredData { Name = "A B", GalaxkeyID = "gxk-1", SFID = "sf-1", SecuredData = "secured" }, objOk));
            // With null secured data, only the source row's status and remarks are written;
            // Galax_key_id stays DBNull.
            Assert.True(m_objManager.fnUpdateSecuredRecordsInDB(null, objFailed));

            List<Dictionary<string, object>> lstRows = StandIns.fnQuery(m_strSource, "select * from ubo_data order by Id");
            Assert.Equal("Processed", lstRows[0]["galaxystatus"]);
            Assert.Equal("gxk-1", lstRows[0]["Galax_key_id"]);
            // Rows processed successfully are stamped as modified by "Galaxkey".
            Assert.Equal("Galaxkey", lstRows[0]["Last_Modified_By"]);
            Assert.Equal("Error", lstRows[1]["galaxystatus"]);
            Assert.Equal("Failed to decrypt 'GivenName'", lstRows[1]["galaxyremarks"]);
            Assert.Equal(DBNull.Value, lstRows[1]["Galax_key_id"]);

            // Single holds only because the failed record never reaches the secured table.
            UBOSecuredData objStored = m_objManager.fnGetSecuredList().Single();
            Assert.Equal("sf-1", objStored.SFID);
            Assert.Equal("secured", objStored.SecuredData);
        }

        [Fact]
        public void AdminAndConfigurationOnAnEmptyDatabase()
        {
            // An empty secured database gives null; fnSetUBOAdmin with id 0 then creates the
            // configuration row.
            Assert.Null(m_objManager.fnGetUBOConfugrations());
            Assert.True(m_objManager.fnSetUBOAdmin("admin@example.com", 0));
            UBOconfigurations objStored = m_objManager.fnGetUBOConfugrations();
            Assert.Equal("admin@example.com", objStored.UBOAdminIdentity);
            Assert.Empty(objStored.lstUBOConfig);

            UBOconfigurations objConfig = TestData.fnNewConfig("req@example.com", "app@example.com");
            // The id is copied from the stored row so the write goes to that row; the admin
            // identity set earlier must survive it.
            objConfig.Id = objStored.Id;
            Assert.True(m_objManager.fnSetUBOConfigurations(objConfig, "admin@example.com", null, null, null, null));

            UBOconfigurations objRead = m_objManager.fnGetUBOConfugrations();
            Assert.Equal("req@example.com", objRead.UserOneIdentity);
            Assert.Equal("app@example.com", objRead.UserTwoIdentity);
            // The authoriser comes from TestData.fnNewConfig.
            Assert.Equal("auth@example.com", objRead.lstUBOConfig[0].objAuthoriser[0].AuthoriserEmail);
            Assert.Equal("admin@example.com", objRead.UBOAdminIdentity);
            // With the four null arguments, SecureConfig reads back as an empty string.
            Assert.Equal("", objRead.SecureConfig);
            Assert.Contains("<requesteremail>req@example.com</requesteremail>", m_objManager.fnGetExistsConfiguration());
            // The configurations column in the database must not hold the requester address in
            // readable form, even though the reads above return it.
            Assert.DoesNotContain("req@example.com", (string)StandIns.fnQuery(m_strSecured, "select configurations from ubo_config").Single()["configurations"]);

            //each read gives its connection back: with a pool of one, reads in a row still get one
            DataManager objOneConnection = new DataManager(m_strSource, m_strSecured + "Max Pool Size=1;Connect Timeout=5;");
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal("req@example.com", objOneConnection.fnGetUBOConfugrations().UserOneIdentity);
                Assert.Contains("req@example.com", objOneConnection.fnGetExistsConfiguration());
            }
        }

        [Fact]
        public void OldConfigurationFormatNamesBothUsers()
        {
            // Raw XML in the older format is inserted straight into the table, without going
            // through fnSetUBOConfigurations.
            StandIns.fnExecute(m_strSecured, "insert into ubo_config (configurations) values (@p0)", "<config><user_one>one@example.com</user_one><user_two>two@example.com</user_two><authoriser>auth@example.com</authoriser></config>");
            UBOconfigurations objRead = m_objManager.fnGetUBOConfugrations();
            Assert.Equal("one@example.com", objRead.UserOneIdentity);
            Assert.Equal("two@example.com", objRead.UserTwoIdentity);
            // In the older format, user two is also taken as the approver.
            Assert.Equal("two@example.com", objRead.lstUBOConfig[0].objApprover[0].ApproverEmail);
        }
    }
}
