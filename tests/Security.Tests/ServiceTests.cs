/*
 * Runs the built EvreLor service end to end and checks its effects from outside. Each test puts
 * rows into its own source and secured databases on the shared SQL server and starts a local SMTP
 * mailbox on a free port. It then copies the service build into a per-test folder, points
 * App.config at the key server, stores the settings by running the exe, and starts it under
 * mono-service. Results are observed by polling the shared log file, the databases and the mailbox
 * folder through StandIns.fnWaitFor. fnStartService must come before fnStopService and any check
 * on the running service, and Dispose kills whatever a failed test left running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using UBODataManager;
using Xunit;

namespace Security.Tests
{
    //The real service under mono-service, with settings written by "mono EvreLor.exe <settings.xml>"
    [Collection("StandIns")]
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// Sixteen characters, so its UTF-8 bytes form the 16-byte AES-128 key fnSFEncrypt uses;
        /// the same value goes into the service settings so the service can read what the tests
        /// encrypt.
        /// </summary>
        const string SF_KEY = "0123456789abcdef";
        /// <summary>
        /// One fixed path shared by every run of the service; fnStartService deletes it before each
        /// start so log checks see only the current run, which is why the tests must not run in
        /// parallel.
        /// </summary>
        static readonly string LOG_FILE = StandIns.BasePath + "\\Logs\\EvreLor.log";

        readonly StandIns m_objStandIns;
        readonly string m_strFolder;
        /// <summary>
        /// Fresh GUID-suffixed names per test instance, so each test gets its own databases and
        /// user identities on the shared SQL and key servers.
        /// </summary>
        readonly string m_strSourceDB = "src" + Guid.NewGuid().ToString("N");
        readonly string m_strSecuredDB = "sec" + Guid.NewGuid().ToString("N");
        readonly string m_strUserOne = "one-" + Guid.NewGuid().ToString("N") + "@example.com";
        readonly string m_strUserTwo = "two-" + Guid.NewGuid().ToString("N") + "@example.com";
        readonly string m_strMailFolder;
        /// <summary>
        /// Null until fnStartService runs; fnKill in Dispose accepts null, so a test that fails
        /// before starting still disposes cleanly.
        /// </summary>
        Process m_objService;
        Process m_objMailServer;
        int m_nMailPort;

        public ServiceTests(StandIns objStandIns)
        {
            m_objStandIns = objStandIns;
            m_strFolder = Path.Combine(objStandIns.TempFolder, "service-" + Guid.NewGuid().ToString("N"));
            // The Mailbox handler keeps received mail here as a maildir; fnMails reads its "new"
            // subfolder.
            m_strMailFolder = Path.Combine(m_strFolder, "mail");
        }

        string Source { get { return m_objStandIns.fnConnectionString(m_strSourceDB); } }
        string Secured { get { return m_objStandIns.fnConnectionString(m_strSecuredDB); } }

        /// <summary>
        /// bDecryptSource goes into App.config's decrypt_source key, strReportTime becomes the
        /// daily report time, and nFrequency the wait between worker runs (1 s by default, 600 in
        /// DailyReportIsMailed).
        /// </summary>
        void fnStartService(bool bDecryptSource, string strReportTime, int nFrequency = 1)
        {
            Directory.CreateDirectory(m_strFolder);
            // The port is picked first so both the mail server and the settings use the same
            // value; fnStart returns only once something listens on it.
            m_nMailPort = StandIns.fnFreePort();
            // Listens on loopback at m_nMailPort and stores each received mail in m_strMailFolder.
            m_objMailServer = m_objStandIns.fnStart("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:" + m_nMailPort + " -c aiosmtpd.handlers.Mailbox \"" + m_strMailFolder + "\"", m_nMailPort);

            //a copy of the built service, its App.config pointing at this run's identity server
            string strBuilt = Path.Combine(StandIns.RepoRoot, "EvreLor", "bin", new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net48");
            // The build folder reuses the test's own configuration name, the parent of its base
            // directory (Debug for bin/Debug/net48), under EvreLor/bin/<config>/net48.
            foreach (string strFile in Directory.GetFiles(strBuilt, "*", SearchOption.AllDirectories))
            {
                // Drops the build folder and its separator, e.g. <built>/x64/a.dll becomes
                // x64/a.dll, so the copy keeps the subfolder layout.
                string strTarget = Path.Combine(m_strFolder, strFile.Substring(strBuilt.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(strTarget));
                File.Copy(strFile, strTarget, true);
            }
            string strExe = Path.Combine(m_strFolder, "EvreLor.exe");
            XmlDocument objAppConfig = new XmlDocument();
            objAppConfig.Load(strExe + ".config");
            // Both appSettings keys must already exist in the built config; SelectSingleNode
            // returns null otherwise and setting Value would throw.
            objAppConfig.SelectSingleNode("//add[@key='identity_server']/@value").Value = "http://127.0.0.1:" + m_objStandIns.KeyPort + "/";
            // bool.ToString writes "True" or "False".
            objAppConfig.SelectSingleNode("//add[@key='decrypt_source']/@value").Value = bDecryptSource.ToString();
            objAppConfig.Save(strExe + ".config");

            EvreLor.VaultServiceConfig objSettings = new EvreLor.VaultServiceConfig();
            // Source and destination are the same SQL server, addressed in SqlClient's "host,port"
            // form.
            objSettings.strSourceServer = objSettings.strDestServer = "127.0.0.1," + m_objStandIns.SqlPort;
            objSettings.strSourceDB = m_strSourceDB;
            objSettings.strDestDB = m_strSecuredDB;
            objSettings.strSourceUsername = objSettings.strDestUsername = "sa";
            objSettings.strSourcePassword = objSettings.strDestPassword = "sa";
            objSettings.strSFKey = SF_KEY;
            objSettings.nFrequency = nFrequency;
            objSettings.strSMTPServer = "127.0.0.1";
            objSettings.nSMTPPort = m_nMailPort;
            objSettings.bUseSSL = false;
            objSettings.strSenderEmail = "evrelor@example.com";
            objSettings.strSenderName = "EvreLor";
            objSettings.strNotificationEmail = "ops@example.com";
            objSettings.strDailyReportTime = strReportTime;
            string strSettings = Path.Combine(m_strFolder, "settings.xml");
            File.WriteAllText(strSettings, objSettings.fnGetXML());
            // A non-zero exit status from writing the settings fails the test before the service
            // is started.
            Assert.Equal(0, StandIns.fnSaveSettings(strExe, strSettings));

            // Without this delete, "Service Started" from an earlier test's log would satisfy the
            // wait below at once.
            File.Delete(LOG_FILE);
            // --no-daemon keeps the service in the foreground so the started process can be
            // signalled and waited on; the lock file lives in the per-test folder.
            ProcessStartInfo objInfo = new ProcessStartInfo("mono-service", "--no-daemon -l:\"" + Path.Combine(m_strFolder, "lock") + "\" \"" + strExe + "\"");
            objInfo.UseShellExecute = false;
            objInfo.WorkingDirectory = m_strFolder;
            m_objService = Process.Start(objInfo);
            StandIns.fnWaitFor(() => fnLog().Contains("Service Started"), 60, "service did not log its start");
        }

        /// <summary>
        /// Returns an empty string until the log exists, so Contains checks just fail and keep
        /// polling instead of throwing.
        /// </summary>
        static string fnLog()
        {
            return File.Exists(LOG_FILE) ? File.ReadAllText(LOG_FILE) : "";
        }

        void fnStopService()
        {
            // SIGTERM goes through the kill command because Process.Kill ends the process forcibly
            // and would skip the service's stop handling; the next line gives it 60 s to exit.
            Process.Start("kill", "-TERM " + m_objService.Id).WaitForExit();
            Assert.True(m_objService.WaitForExit(60000), "service did not stop on SIGTERM");
        }

        //The mails that reached the mail server, transfer encoding undone
        List<string> fnMails()
        {
            List<string> lstMails = new List<string>();
            // The maildir "new" folder appears only with the first delivered mail, so before that
            // the result is an empty list.
            string strNew = Path.Combine(m_strMailFolder, "new");
            if (!Directory.Exists(strNew))
            {
                return lstMails;
            }
            foreach (string strFile in Directory.GetFiles(strNew))
            {
                string strMail = File.ReadAllText(strFile);
                if (strMail.Contains("Content-Transfer-Encoding: quoted-printable"))
                {
                    // Soft line breaks are removed first so an escape split across lines rejoins,
                    // then each =XX becomes the character with that hex code, e.g. =3D becomes
                    // '='.
                    strMail = Regex.Replace(strMail.Replace("=\r\n", "").Replace("=\n", ""), "=([0-9A-F]{2})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
                }
                else if (strMail.Contains("Content-Transfer-Encoding: base64"))
                {
                    // Headers end at the first blank line; all later parts are joined without
                    // separators and decoded as one UTF-8 base64 body. Mail with neither encoding
                    // is returned as read.
                    string[] arrParts = Regex.Split(strMail, "\r?\n\r?\n");
                    strMail = arrParts[0] + "\n\n" + Encoding.UTF8.GetString(Convert.FromBase64String(string.Join("", arrParts.Skip(1)).Trim()));
                }
                lstMails.Add(strMail);
            }
            return lstMails;
        }

        string fnWaitForMail(string strSubject)
        {
            string strMail = null;
            // The lambda stores the matching mail as a side effect so it can be returned after the
            // wait; the failure text, log included, is built once when the wait starts.
            StandIns.fnWaitFor(() => (strMail = fnMails().FirstOrDefault(x => x.Contains("Subject: " + strSubject))) != null, 90, "no mail '" + strSubject + "'; log: " + fnLog());
            return strMail;
        }

        void fnConfigureUsers()
        {
            TestData.fnConfigure(new DataManager(Source, Secured), m_strUserOne, m_strUserTwo);
        }

        void fnAddSourceRow(string strSFID, string strGivenName, string strFamilyName)
        {
            // New rows are marked 'Inserted' with the current time; @p0 to @p3 take the arguments
            // in order.
            StandIns.fnExecute(Source, "insert into ubo_data (SF_Id, GivenName, Family_name, galaxystatus, SR_Last_Modified) values (@p0, @p1, @p2, 'Inserted', @p3)", strSFID, strGivenName, strFamilyName, DateTime.Now);
        }

        string fnSecureConfig()
        {
            // `as string` turns a DBNull column into null, and FirstOrDefault gives null when
            // ubo_config has no row.
            return StandIns.fnQuery(Secured, "select secure_configurations from ubo_config").Select(x => x["secure_configurations"] as string).FirstOrDefault();
        }

        string fnPrivateKey(string strUser)
        {
            return File.ReadAllText(Path.Combine(m_objStandIns.KeyFolder, strUser + ".private.xml"));
        }

        [Fact]
        public void RunsAsAServiceAndStopsOnSigterm()
        {
            fnConfigureUsers();
            fnStartService(true, "23:59");
            // Users are configured before the start, so the first runs already have records to log
            // about.
            StandIns.fnWaitFor(() => fnLog().Contains("Securing record"), 60, "the worker loop did not run; log: " + fnLog());

            //configurations that cannot be read then leave the ones it has; it still waits nFrequency (1 s) before the next run
            StandIns.fnExecute(Secured, "drop table ubo_config");
            // Dropping ubo_config makes each later configuration read fail.
            StandIns.fnWaitFor(() => fnLog().Contains("Failed to get secured configurations"), 60, "no failed run; log: " + fnLog());
            Thread.Sleep(3000);
            // With a 1 s frequency about three failures fit in the 3 s sleep; the range of 1 to 5
            // allows timing slack but fails if runs repeat without waiting.
            Assert.InRange(Regex.Matches(fnLog(), "Failed to get secured configurations").Count, 1, 5);
            Assert.DoesNotContain("Exception in thread loop", fnLog());
            Assert.False(File.Exists(LOG_FILE + ".1"));
            fnStopService();
        }

        [Fact]
        public void FirstRunFetchesPublicKeysAndCreatesTheSecureConfiguration()
        {
            //the portal sets the UBO admin first: with no users yet the service logs that it has no public keys
            Assert.True(new DataManager(Source, Secured).fnSetUBOAdmin("admin@example.com", 0));
            fnStartService(true, "23:59");
            // The pattern must match the service's log text exactly as written; two runs show the
            // missing-keys case is survived more than once.
            StandIns.fnWaitFor(() => Regex.Matches(fnLog(), "Getting configurarions").Count >= 2, 60, "the worker loop did not run twice; log: " + fnLog());
            Assert.Contains("Public keys not found", fnLog());
            Assert.DoesNotContain("Exception in thread loop", fnLog());

            //the users configured then are taken up by the running service
            fnConfigureUsers();
            // The users added while the service runs must be picked up without a restart, shown by
            // the secure configuration appearing.
            StandIns.fnWaitFor(() => !string.IsNullOrEmpty(fnSecureConfig()), 90, "no secure configuration; log: " + fnLog());
            fnStopService();

            // The service must keep each user's public key from the key server byte for byte under
            // the Identities folder.
            Assert.Equal(File.ReadAllText(Path.Combine(m_objStandIns.KeyFolder, m_strUserOne + ".public.xml")), File.ReadAllText(Path.Combine(StandIns.BasePath, "Identities", m_strUserOne + ".xml")));
            Assert.True(File.Exists(Path.Combine(StandIns.BasePath, "Identities", m_strUserTwo + ".xml")));
            // The secure configuration is stored as base64 of an XML document holding both users'
            // public and private nodes.
            string strSecureXml = Encoding.UTF8.GetString(Convert.FromBase64String(fnSecureConfig()));
            foreach (string strNode in new[] { "pvt_user1", "pvt_user2", "public_user1", "public_user2" })
            {
                Assert.Contains("<" + strNode + ">", strSecureXml);
            }
        }

        [Fact]
        public void SecuresNewRecordsForBothUsers()
        {
            fnConfigureUsers();
            fnAddSourceRow("sf-1", StandIns.fnSFEncrypt(SF_KEY, "Amina"), StandIns.fnSFEncrypt(SF_KEY, "Haddad"));
            // sf-2 has a plain family name, so decryption fails for it and it must end as Error
            // with galaxyremarks naming 'Family_name'.
            fnAddSourceRow("sf-2", StandIns.fnSFEncrypt(SF_KEY, "Omar"), "not encrypted");
            fnStartService(true, "23:59");
            StandIns.fnWaitFor(() => StandIns.fnQuery(Source, "select Id from ubo_data where galaxystatus = 'Inserted'").Count == 0, 120, "records not processed; log: " + fnLog());
            fnStopService();

            // Ordering by Id keeps insertion order, so sf-1 is index 0 and sf-2 index 1.
            List<Dictionary<string, object>> lstSource = StandIns.fnQuery(Source, "select * from ubo_data order by Id");
            Assert.Equal("Processed", lstSource[0]["galaxystatus"]);
            Assert.Equal("Error", lstSource[1]["galaxystatus"]);
            Assert.Contains("'Family_name'", (string)lstSource[1]["galaxyremarks"]);

            DataManager objManager = new DataManager(Source, Secured);
            // Single also asserts that the failed sf-2 row produced no secured record.
            UBOSecuredData objSecured = objManager.fnGetSecuredList().Single();
            Assert.Equal("sf-1", objSecured.SFID);
            Assert.Equal(lstSource[0]["Galax_key_id"], objSecured.GalaxkeyID);
            Assert.Equal("Amina Haddad", objSecured.Name);
            // The stored payload, once base64-decoded, must not show the plain given name.
            Assert.DoesNotContain("Amina", Encoding.UTF8.GetString(Convert.FromBase64String(objSecured.SecuredData)));
            // Restoring needs both users' private keys from the key folder, which the test expects
            // to give back the original fields.
            UBOSFRecord objRecord = objManager.fnRestoreRecord(fnPrivateKey(m_strUserOne), fnPrivateKey(m_strUserTwo), objSecured.SecuredData, m_strUserOne, m_strUserTwo);
            Assert.Equal("Amina", objRecord.strGivenName);
            Assert.Equal("Haddad", objRecord.strFamilyName);
            Assert.Equal("sf-1", objRecord.strSFID);
        }

        [Fact]
        public void OldRecordsModeSecuresPlainRecords()
        {
            fnConfigureUsers();
            fnAddSourceRow("sf-1", "Amina", "Haddad");
            // With decrypt_source false the plain source values are expected to be secured as they
            // are.
            fnStartService(false, "23:59");
            StandIns.fnWaitFor(() => StandIns.fnQuery(Source, "select Id from ubo_data where galaxystatus = 'Processed'").Count == 1, 120, "record not processed; log: " + fnLog());
            fnStopService();

            DataManager objManager = new DataManager(Source, Secured);
            UBOSecuredData objSecured = objManager.fnGetSecuredList().Single();
            Assert.Equal("Amina", objManager.fnRestoreRecord(fnPrivateKey(m_strUserOne), fnPrivateKey(m_strUserTwo), objSecured.SecuredData, m_strUserOne, m_strUserTwo).strGivenName);
        }

        [Fact]
        public void RecordsThatCannotBeSecuredAreMailed()
        {
            fnConfigureUsers();
            // Public key nodes that are not keys make securing fail for every record.
            string strBroken = "<secure_config><pvt_user1>x</pvt_user1><pvt_user2>x</pvt_user2><public_user1>unreadable</public_user1><public_user2>unreadable</public_user2></secure_config>";
            StandIns.fnExecute(Secured, "update ubo_config set secure_configurations = @p0", Convert.ToBase64String(Encoding.UTF8.GetBytes(strBroken)));
            fnAddSourceRow("sf-41", "Amina", "Haddad");
            fnAddSourceRow("sf-42", "Omar", "Haddad");
            fnStartService(false, "23:59");
            string strMail = fnWaitForMail("Record list Failed while securing data.");

            //a failure mail that cannot be sent is logged
            StandIns.fnKill(m_objMailServer);
            // A new row after the mail server is gone forces another failure whose mail cannot be
            // sent.
            fnAddSourceRow("sf-43", "Layla", "Nasser");
            StandIns.fnWaitFor(() => fnLog().Contains("Exception in securing records"), 60, "mail failure not logged; log: " + fnLog());
            fnStopService();

            Assert.Contains("To: ops@example.com", strMail);
            Assert.Contains("Count of records failed to import : 2", strMail);
            Assert.Contains(">sf-41<", strMail);
            Assert.Contains(">sf-42<", strMail);
            Assert.Contains("Could not get encryption keys for users.", strMail);
            // Neither run may leave any secured row.
            Assert.Empty(StandIns.fnQuery(Secured, "select Id from ubo_secured_data"));
        }

        [Fact]
        public void DailyReportIsMailed()
        {
            // Three rows are from now (two Processed, one Error) and sf-4 is two days old; the
            // expected totals of 3, 1, 2 and 0 show the report counts only the recent rows.
            StandIns.fnExecute(Source, "insert into ubo_data (SF_Id, galaxystatus, SR_Last_Modified) values ('sf-1', 'Processed', @p0), ('sf-2', 'Error', @p0), ('sf-3', 'Processed', @p0), ('sf-4', 'Processed', @p1)", DateTime.Now, DateTime.Now.AddDays(-2));
            //a stop ends the wait of nFrequency (10 minutes) at once
            fnStartService(true, "00:00", 600);
            string strMail = fnWaitForMail("UBO Daily report");
            fnStopService();

            Assert.Contains("Here is the daily UBO report", strMail);
            // The patterns allow attributes on the value cell but require the exact count.
            Assert.Matches(">Total Records</td><td[^>]*>3<", strMail);
            Assert.Matches(">Error Records</td><td[^>]*>1<", strMail);
            Assert.Matches(">Processed Records</td><td[^>]*>2<", strMail);
            Assert.Matches(">Inserted Records</td><td[^>]*>0<", strMail);
            Assert.DoesNotContain("$WEBURL$", strMail);
        }

        public void Dispose()
        {
            // After fnStopService both processes may already have exited, which fnKill ignores.
            StandIns.fnKill(m_objService);
            StandIns.fnKill(m_objMailServer);
        }
    }
}
