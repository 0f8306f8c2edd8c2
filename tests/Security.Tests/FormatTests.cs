/*
 * Checks the text forms that settings, configurations and records take when stored or exported:
 * the encrypted EvreLor.dat file, the old and new configuration XML, record XML and CSV, and the
 * record value search. TestData builds the records and configurations used here and in KeyTests.
 * Its fnConfigure sets the UBO admin first so that a configuration row exists, then saves the
 * users under that row's id. The tests belong to the "StandIns" collection, which KeyTests also
 * uses, so xUnit runs them one at a time and they never touch EvreLor.dat under StandIns.BasePath
 * at the same moment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UBODataManager;
using Xunit;

namespace Security.Tests
{
    [Collection("StandIns")]
    public class FormatTests
    {
        /// <summary>
        /// Saves settings, checks that the file hides both the secret and the XML, reloads them,
        /// and then tries each way that saving or loading can fail.
        /// </summary>
        [Fact]
        public void SettingsKeptEncryptedInEvreLorDat()
        {
            EvreLor.VaultServiceConfig objConfig = new EvreLor.VaultServiceConfig();
            objConfig.strSourceServer = "127.0.0.1,1433";
            objConfig.strSourceDB = "source";
            objConfig.strDestPassword = "dest-secret";
            objConfig.strSFKey = "0123456789abcdef";
            objConfig.nFrequency = 42;
            objConfig.nSMTPPort = 2525;
            objConfig.bUseSSL = false;
            objConfig.strSMTPPassword = "smtp-secret";
            objConfig.strNotificationEmail = "ops@example.com";
            objConfig.strDailyReportTime = "06:30";
            // SaveConfigurations must return true and write EvreLor.dat under StandIns.BasePath,
            // because the steps below read that file directly.
            Assert.True(objConfig.SaveConfigurations());

            // The path is joined with a backslash, so the test expects Windows paths.
            string strFile = StandIns.BasePath + "\\EvreLor.dat";
            string strStored = File.ReadAllText(strFile);
            // Neither the SMTP password nor the opening tag may appear as plain text, which shows
            // the file holds ciphertext rather than the XML itself.
            Assert.DoesNotContain("smtp-secret", strStored);
            Assert.DoesNotContain("<config>", strStored);

            EvreLor.VaultServiceConfig objLoaded = new EvreLor.VaultServiceConfig();
            Assert.True(objLoaded.LoadConfigurations());
            // Comparing the whole fnGetXML output checks every field that fnGetXML writes, not
            // only the ones asserted one by one after it.
            Assert.Equal(objConfig.fnGetXML(), objLoaded.fnGetXML());
            Assert.Equal(42, objLoaded.nFrequency);
            Assert.False(objLoaded.bUseSSL);

            //a malformed settings file given to EvreLor.exe leaves EvreLor.dat as it was
            string strBadFile = Path.GetTempFileName();
            // The XML is unclosed and nfreq is not a number.
            File.WriteAllText(strBadFile, "<config><nfreq>abc</nfreq>");
            // The test expects a non-zero result when EvreLor.exe, found beside the test binaries,
            // is given the malformed file.
            Assert.NotEqual(0, StandIns.fnSaveSettings(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvreLor.exe"), strBadFile));
            // strStored was read before the bad run, so equal text means the stored settings were
            // not touched.
            Assert.Equal(strStored, File.ReadAllText(strFile));

            //settings that cannot be written to EvreLor.dat make EvreLor.exe fail
            string strSettingsFile = Path.GetTempFileName();
            // A valid settings file, so the only reason for failure below is the target path.
            File.WriteAllText(strSettingsFile, objConfig.fnGetXML());
            File.Delete(strFile);
            // A directory with the file's name makes writing EvreLor.dat impossible.
            Directory.CreateDirectory(strFile);
            try
            {
                Assert.NotEqual(0, StandIns.fnSaveSettings(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvreLor.exe"), strSettingsFile));
            }
            finally
            {
                // Removing the directory in finally frees the path even when the assertion fails,
                // so the steps and tests that follow can write the file again.
                Directory.Delete(strFile);
            }

            //settings that are missing, cannot be decrypted or are not XML are not taken as loaded
            Assert.False(new EvreLor.VaultServiceConfig().LoadConfigurations());
            // Plain text where ciphertext is expected cannot be decrypted.
            File.WriteAllText(strFile, "not encrypted");
            Assert.False(new EvreLor.VaultServiceConfig().LoadConfigurations());
            // Encrypted with KSecure.SymmIOS, but the XML inside is unclosed; LoadConfigurations
            // must still return false.
            File.WriteAllText(strFile, KSecure.SymmIOS.Encrypt("<config>", KSecure.Constants.PASS));
            Assert.False(new EvreLor.VaultServiceConfig().LoadConfigurations());
            // Deleted so no damaged settings file is left for later tests in the collection.
            File.Delete(strFile);

            //numbers and flags that do not parse fall back to their defaults
            EvreLor.VaultServiceConfig objBad = new EvreLor.VaultServiceConfig();
            // SetXML returns nothing to check; each bad value falls back instead: frequency to
            // 300, SMTP port to 25, SSL off.
            objBad.SetXML("<config><nfreq>often</nfreq><smtp_port>x</smtp_port><use_ssl>maybe</use_ssl></config>");
            Assert.Equal(300, objBad.nFrequency);
            Assert.Equal(25, objBad.nSMTPPort);
            Assert.False(objBad.bUseSSL);
        }

        /// <summary>
        /// Old format: flat fields for two users and an authoriser with their phones, plus the row
        /// id.
        /// </summary>
        [Fact]
        public void OldConfigurationXml()
        {
            UBOconfigurations objConfig = new UBOconfigurations();
            objConfig.UserOneIdentity = "one@example.com";
            objConfig.UserOnePhone = "111";
            objConfig.UserTwoIdentity = "two@example.com";
            objConfig.UserTwoPhone = "222";
            objConfig.AuthoriserIdentity = "auth@example.com";
            objConfig.AuthoriserPhone = "333";
            objConfig.Id = 7;

            UBOconfigurations objRead = new UBOconfigurations();
            // setXML returns true on success; feeding it the getXML of the first object checks
            // that each field comes back.
            Assert.True(objRead.setXML(objConfig.getXML()));
            Assert.Equal("one@example.com", objRead.UserOneIdentity);
            Assert.Equal("111", objRead.UserOnePhone);
            Assert.Equal("two@example.com", objRead.UserTwoIdentity);
            Assert.Equal("222", objRead.UserTwoPhone);
            Assert.Equal("auth@example.com", objRead.AuthoriserIdentity);
            Assert.Equal("333", objRead.AuthoriserPhone);
            Assert.Equal(7, objRead.Id);

            // Text that is not XML, and an id that is not a number, both make setXML return false,
            // unlike VaultServiceConfig.SetXML, which falls back to defaults.
            Assert.False(new UBOconfigurations().setXML("not xml"));
            Assert.False(new UBOconfigurations().setXML("<config><user_one>one@example.com</user_one><id>seven</id></config>"));
        }

        /// <summary>
        /// New format: a list of entries, each holding a requester, approvers and authorisers with
        /// Yubico flags, plus a break-glass flag.
        /// </summary>
        [Fact]
        public void NewConfigurationXml()
        {
            // fnNewConfig gives one entry with two approvers and the fixed authoriser.
            UBOconfigurations objConfig = TestData.fnNewConfig("req@example.com", "app1@example.com", "app2@example.com");
            objConfig.Id = 3;
            objConfig.clsUBOConfig.clsObjRequester.bYubicoKeyConfigured = true;
            // Set on the entry; the read-back checks both the entry's flag and the top-level
            // BreakGlass.
            objConfig.clsUBOConfig.bBreakGlass = true;

            UBOconfigurations objRead = new UBOconfigurations();
            Assert.True(objRead.setXML_New(objConfig.getXML_New()));
            // Only the single entry that fnNewConfig added to lstUBOConfig comes back.
            Assert.Single(objRead.lstUBOConfig);
            UBOConfig objOne = objRead.lstUBOConfig[0];
            Assert.Equal("req@example.com", objOne.clsObjRequester.RequesterEmail);
            Assert.True(objOne.clsObjRequester.bYubicoKeyConfigured);
            // Approvers come back in the order they were added.
            Assert.Equal(new[] { "app1@example.com", "app2@example.com" }, objOne.objApprover.ConvertAll(x => x.ApproverEmail));
            // Only the requester's flag was set, so the approver's reads false.
            Assert.False(objOne.objApprover[0].bYubicoKeyConfigured);
            Assert.Equal("auth@example.com", objOne.objAuthoriser[0].AuthoriserEmail);
            Assert.True(objOne.bBreakGlass);
            Assert.True(objRead.BreakGlass);
            Assert.Equal(3, objRead.Id);

            //an id or break-glass flag that does not parse is reported
            Assert.False(new UBOconfigurations().setXML_New(objConfig.getXML_New().Replace("<id>3</id>", "<id>three</id>")));
            Assert.False(new UBOconfigurations().setXML_New(objConfig.getXML_New().Replace("<breakglass>True</breakglass>", "<breakglass>yes</breakglass>")));

            //the form merged into an existing <configuration> is a bare <config>
            Assert.StartsWith("<config>", objConfig.getXML_New(true));
        }

        /// <summary>
        /// Record XML must survive a write, a read and a second write unchanged.
        /// </summary>
        [Fact]
        public void RecordXmlRoundTrip()
        {
            UBOSFRecord objRecord = TestData.fnNewRecord("sf-1", "Amina", "Haddad");
            objRecord.strGalaxkeyID = "gxk-1";
            objRecord.strGalaxkeyStatus = "Processed";
            objRecord.strGalaxkeyRemarks = "ok";
            objRecord.strIS_SYVETIA_Entity = "Yes";
            // Dates with non-zero seconds check that seconds survive the round trip.
            objRecord.dtCreatedOn = new DateTime(2026, 1, 2, 3, 4, 5);
            objRecord.Additional_Date_3 = new DateTime(2025, 12, 31, 23, 59, 58);
            objRecord.Additional_Field_23 = "last";

            string strXml = objRecord.getXML();
            // Tag names differ from property names: strGalaxkeyID is written as quatefenid and
            // strIS_SYVETIA_Entity as is_difc_entity, so both tags are checked directly.
            Assert.Contains("<quatefenid>gxk-1</quatefenid>", strXml);
            Assert.Contains("<is_difc_entity>Yes</is_difc_entity>", strXml);

            UBOSFRecord objRead = new UBOSFRecord();
            Assert.True(objRead.setXML(strXml));
            // Getting the same text from the read record checks that every field getXML writes is
            // also read by setXML.
            Assert.Equal(strXml, objRead.getXML());
            Assert.Equal("Amina", objRead.strGivenName);
            Assert.Equal("Processed", objRead.strGalaxkeyStatus);
            Assert.Equal("Yes", objRead.strIS_SYVETIA_Entity);
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), objRead.dtCreatedOn);
            Assert.Equal(new DateTime(2025, 12, 31, 23, 59, 58), objRead.Additional_Date_3);
        }

        /// <summary>
        /// getCSV(true) puts a header line before the values, and getCSV(false) gives the values
        /// line alone.
        /// </summary>
        [Fact]
        public void CsvWithAndWithoutHeader()
        {
            UBOSFRecord objRecord = TestData.fnNewRecord("sf-1", "Amina", "Haddad");
            string strWithHeader = objRecord.getCSV(true);
            string strValues = objRecord.getCSV(false);

            // Split on CR LF; exactly two pieces means a header line, a values line, and no
            // trailing line break.
            string[] arrLines = strWithHeader.Split(new[] { "\r\n" }, StringSplitOptions.None);
            Assert.Equal(2, arrLines.Length);
            Assert.StartsWith("Title,Gender,GivenName,FamilyName,", arrLines[0]);
            Assert.Equal(strValues, arrLines[1]);
            // Equal comma counts hold only while no value contains a comma, which is true for this
            // record.
            Assert.Equal(arrLines[0].Split(',').Length, strValues.Split(',').Length);
            // Every value is wrapped in double quotes; the header names are not.
            Assert.StartsWith("\"Mrs\",\"Female\",\"Amina\",\"Haddad\",", strValues);

            //a double quote inside a value is doubled, so the value stays one column
            objRecord.strGivenName = "Amina \"Ami\"";
            // Each embedded quote is written twice inside the quoted value, so the name stays one
            // column.
            Assert.StartsWith("\"Mrs\",\"Female\",\"Amina \"\"Ami\"\"\",\"Haddad\",", objRecord.getCSV(false));
        }

        /// <summary>
        /// fnHasValue searches some fields only, so a value held in another field is not found.
        /// </summary>
        [Fact]
        public void HasValueSearchesTheNamedFieldsOnly()
        {
            UBOSFRecord objRecord = TestData.fnNewRecord("sf-1", "Amina", "Al Haddad");
            // The search ignores case and matches part of a field: a lower-case word found inside
            // the two-word family name.
            Assert.True(objRecord.fnHasValue("haddad"));
            // The passport number is among the searched fields.
            Assert.True(objRecord.fnHasValue("P1234"));
            // The title holds this value but is not searched.
            Assert.False(objRecord.fnHasValue("Mrs"));
            Assert.False(objRecord.fnHasValue("nobody"));
        }
    }

    /// <summary>
    /// Builders shared by FormatTests and KeyTests.
    /// </summary>
    static class TestData
    {
        /// <summary>
        /// Title, gender, passport, nationality and registration number are fixed; the CSV,
        /// value-search and company-grouping tests rely on these values.
        /// </summary>
        public static UBOSFRecord fnNewRecord(string strSFID, string strGivenName, string strFamilyName)
        {
            UBOSFRecord objRecord = new UBOSFRecord();
            objRecord.strSFID = strSFID;
            objRecord.strTitle = "Mrs";
            objRecord.strGender = "Female";
            objRecord.strGivenName = strGivenName;
            objRecord.strFamilyName = strFamilyName;
            objRecord.strPassportNo = "P1234";
            objRecord.strNationality = "AE";
            objRecord.strCompanyRegistrationNo = "REG-1";
            return objRecord;
        }

        //As the portal configures users: the UBO admin first (which makes the configuration row), then the users under that row's id
        public static void fnConfigure(DataManager objManager, string strRequester, params string[] arrApprovers)
        {
            Assert.True(objManager.fnSetUBOAdmin("admin@example.com", 0));
            UBOconfigurations objConfig = fnNewConfig(strRequester, arrApprovers);
            // Saving with the stored row's id updates that row.
            objConfig.Id = objManager.fnGetUBOConfugrations().Id;
            // Null is passed where KeyTests passes private and public keys; this is the first user
            // configuration on the row.
            Assert.True(objManager.fnSetUBOConfigurations(objConfig, "admin@example.com", null, null, null, null));
        }

        /// <summary>
        /// Fills both forms at once: the old flat fields and one new-format entry. clsUBOConfig and
        /// lstUBOConfig[0] are the same object, so later changes made through clsUBOConfig also
        /// show in the list.
        /// </summary>
        public static UBOconfigurations fnNewConfig(string strRequester, params string[] arrApprovers)
        {
            UBOconfigurations objConfig = new UBOconfigurations();
            objConfig.UserOneIdentity = strRequester;
            // For example, approvers a and b give "a,b"; KeyTests checks this joined form after
            // saving.
            objConfig.UserTwoIdentity = string.Join(",", arrApprovers);
            objConfig.clsUBOConfig = new UBOConfig();
            objConfig.clsUBOConfig.clsObjRequester = new Requester { RequesterEmail = strRequester, RequesterPhone = "100" };
            objConfig.clsUBOConfig.objApprover = new List<Approver>();
            foreach (string strApprover in arrApprovers)
            {
                objConfig.clsUBOConfig.objApprover.Add(new Approver { ApproverEmail = strApprover, ApproverPhone = "200" });
            }
            // One fixed authoriser, which NewConfigurationXml reads back.
            objConfig.clsUBOConfig.objAuthoriser = new List<Authoriser> { new Authoriser { AuthoriserEmail = "auth@example.com", AuthoriserPhone = "300" } };
            objConfig.lstUBOConfig.Add(objConfig.clsUBOConfig);
            return objConfig;
        }
    }
}
