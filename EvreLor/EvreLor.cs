using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.ServiceProcess;
using System.ComponentModel;
using System.Configuration.Install;
using System.Configuration;
using System.Threading;
using KSecure;

namespace EvreLor
{
    /// <summary>
    /// Windows service. Each round it loads EvreLor.dat, secures unprocessed records with the two
    /// configured users' public keys, mails a list of failures and sends a daily count report, then
    /// waits nFrequency seconds.
    /// </summary>
    public class EvreLor : ServiceBase
    {
        KEventLogger m_objEventLogger = null;
        UBODataManager.DataManager uboDBMgr = null;
        UBODataManager.UBOconfigurations objConfig = null;
        IdentityManager idMgr = new IdentityManager();

        Thread m_ServiceThread = null;
        /// <summary>
        /// volatile so the worker thread sees a flag written by the service control thread.
        /// </summary>
        volatile bool bStopService = false;
        ManualResetEvent m_evtStop = new ManualResetEvent(false);
        /// <summary>
        /// Start time until the first pass sets it to the daily report time.
        /// </summary>
        DateTime scheduledTime = DateTime.Now;

        private System.ComponentModel.IContainer components = null;

        public EvreLor()
        {
            InitializeComponent();
        }

        //No argument: run as the service. A settings XML path: save it as the service's settings, then exit.
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                ServiceBase.Run(new EvreLor());
                return;
            }
            // The given XML goes through the same reader the service uses, so the file holds only
            // the elements SetXML knows. Unknown ones are dropped, and missing ones are saved with
            // their defaults.
            VaultServiceConfig objConfigMgr = new VaultServiceConfig();
            if (!objConfigMgr.SetXML(System.IO.File.ReadAllText(args[0])))
            {
                Console.Error.WriteLine("The settings in " + args[0] + " could not be read; EvreLor.dat is left as it was.");
                // Exit code 1 on either failure, so a calling script can tell that nothing was
                // saved. Success falls through to exit code 0.
                Environment.Exit(1);
            }
            if (!objConfigMgr.SaveConfigurations())
            {
                Console.Error.WriteLine("The settings could not be saved to EvreLor.dat.");
                Environment.Exit(1);
            }
        }

        protected override void OnStart(string[] args)
        {
            StartThread();
        }

        protected override void OnStop()
        {
            // The flag is set before the event. The worker wakes from WaitOne, and the while
            // condition then sees the flag and ends the loop.
            bStopService = true;
            m_evtStop.Set();
        }

        public void StartThread()
        {
            try
            {
                // Work runs on its own thread so OnStart returns at once, since the service
                // control manager waits for OnStart to return.
                Thread threadServiceThread = new Thread(new ThreadStart(Start));
                threadServiceThread.Start();
            }
            catch (Exception)
            {
            }
        }

        public void Start()
        {
            try
            {
                string strLogFilePath = Utility.fnGetAppBasePath() + "\\" + Constants.LOGS + "\\" + Constants.LOG_FILE;
                //Create Directory to hold log files. If already not there, create it
                Utility.fnCheckDirectory(Utility.fnGetAppBasePath());
                Utility.fnCheckDirectory(Utility.fnGetAppBasePath() + "\\" + Constants.LOGS + "\\");
                m_objEventLogger = new KEventLogger(strLogFilePath);
                // Size is in KB: 2 * 1024 = 2048 KB per log file, with 4 backups kept.
                m_objEventLogger.FileSizeInKb = 2 * 1024; //2 MB
                m_objEventLogger.NoOfBackups = 4;
                // The identity manager logs to the same file, so it needs the logger before any
                // key lookup.
                idMgr.m_objEventLogger = m_objEventLogger;
                m_objEventLogger.fnLog("************************** Service Started ********************************", KEventLogger.INFORMATION);
                while (!bStopService)
                {
                    //Get configurations
                    VaultServiceConfig objConfigMgr = new VaultServiceConfig();
                    try
                    {
                        // If the settings file cannot be loaded, this round does no securing, but
                        // the report schedule still runs and the wait uses the default 300
                        // seconds.
                        if (objConfigMgr.LoadConfigurations())
                        {
                            // One SQL Server style connection string, used for both source and
                            // destination.
                            string strConfig = "Server = {0}; Database = {1}; User Id = {2};Password = {3};";
                            string strSourceConfig = string.Format(strConfig, objConfigMgr.strSourceServer, objConfigMgr.strSourceDB, objConfigMgr.strSourceUsername, objConfigMgr.strSourcePassword);
                            string strDestConfig = string.Format(strConfig, objConfigMgr.strDestServer, objConfigMgr.strDestDB, objConfigMgr.strDestUsername, objConfigMgr.strDestPassword);
                            uboDBMgr = new UBODataManager.DataManager(strSourceConfig, strDestConfig);

                            // Only an explicit "false", in any case and with surrounding spaces
                            // trimmed, changes the data manager. A missing, blank or unparseable
                            // value leaves uboDBMgr with its own default.
                            string strDecryptSource = ConfigurationManager.AppSettings["decrypt_source"];
                            bool bDecryptSource = true;
                            if (!string.IsNullOrEmpty(strDecryptSource))
                            {
                                strDecryptSource = strDecryptSource.Trim();
                                try
                                {
                                    bDecryptSource = Convert.ToBoolean(strDecryptSource);
                                    if (!bDecryptSource)
                                    {
                                        uboDBMgr.bDecryptSource = bDecryptSource;
                                        m_objEventLogger.fnLog("-------Running in old records mode withouth encryption at source.---------", KEventLogger.INFORMATION);
                                    }
                                }
                                catch (Exception) { }
                            }
                            m_objEventLogger.fnLog("Getting configurarions...", KEventLogger.INFORMATION);
                            UBODataManager.UBOconfigurations objConfiguration = uboDBMgr.fnGetUBOConfugrations();
                            // The configuration is kept from the first pass that returns one.
                            // Later passes fetch a fresh copy but adopt it only through the
                            // identity check below.
                            if (objConfig == null)
                            {
                                m_objEventLogger.fnLog("Got configurarions...", KEventLogger.INFORMATION);
                                objConfig = objConfiguration;
                            }

                            if (objConfig != null)
                            {
                                //Get secure configurations from database
                                string strConfiguration = null;
                                if (string.IsNullOrEmpty(objConfig.SecureConfig))
                                {
                                    // Only when no secure configuration is stored: if either
                                    // configured user identity has changed, the fresh
                                    // configuration replaces the kept one and the public keys are
                                    // loaded for the new users.
                                    if (objConfiguration != null && (!string.Equals(objConfig.UserOneIdentity, objConfiguration.UserOneIdentity) || !string.Equals(objConfig.UserTwoIdentity, objConfiguration.UserTwoIdentity)))
                                    {
                                        objConfig = objConfiguration;
                                        m_objEventLogger.fnLog("Getting public keys for the first time for confiugured users. User 1: " + objConfig.UserOneIdentity + ", User 2: " + objConfig.UserTwoIdentity, KEventLogger.INFORMATION);
                                        fnLoadPublicKeys(objConfig);
                                    }

                                    Asymm objAsymm = new Asymm();
                                    PublicIdentity objUserOneIdentity = objAsymm.fnGetPublicIdentity(objConfig.UserOneIdentity, Utility.fnGetAppBasePath());
                                    PublicIdentity objUserTwoIdentity = objAsymm.fnGetPublicIdentity(objConfig.UserTwoIdentity, Utility.fnGetAppBasePath());
                                    // A missing public identity gets one fetch attempt and one
                                    // second lookup. If either user is still missing, this round
                                    // secures nothing.
                                    if (objUserOneIdentity == null || objUserTwoIdentity == null)
                                    {
                                        m_objEventLogger.fnLog("Getting public keys for confiugured users. User 1: " + objConfig.UserOneIdentity + ", User 2: " + objConfig.UserTwoIdentity, KEventLogger.INFORMATION);
                                        fnLoadPublicKeys(objConfig);
                                        objUserOneIdentity = objAsymm.fnGetPublicIdentity(objConfig.UserOneIdentity, Utility.fnGetAppBasePath());
                                        objUserTwoIdentity = objAsymm.fnGetPublicIdentity(objConfig.UserTwoIdentity, Utility.fnGetAppBasePath());
                                    }

                                    if (objUserOneIdentity == null || objUserTwoIdentity == null)
                                    {
                                        m_objEventLogger.fnLog("Public keys not found for configured users. User 1: " + objConfig.UserOneIdentity + ", User 2: " + objConfig.UserTwoIdentity, KEventLogger.ERROR);
                                    }
                                    else
                                    {
                                        m_objEventLogger.fnLog("Getting Secure config. User 1: " + objConfig.UserOneIdentity + ", User 2: " + objConfig.UserTwoIdentity, KEventLogger.INFORMATION);
                                        m_objEventLogger.fnLog("User 1: " + objUserOneIdentity.m_strEmailId + ", User 2: " + objUserTwoIdentity.m_strEmailId, KEventLogger.INFORMATION);

                                        // Keys and mail ids are passed in user one, user two
                                        // order, each pair from the same identity.
                                        strConfiguration = uboDBMgr.fnGetSecureConfigrations(objUserOneIdentity.m_strKey, objUserTwoIdentity.m_strKey,objUserOneIdentity.m_strEmailId, objUserTwoIdentity.m_strEmailId);
                                    }
                                }
                                else
                                {
                                    strConfiguration = objConfig.SecureConfig;
                                }

                                // Either the stored SecureConfig or the one just fetched from the
                                // database. An empty result skips securing for this round, and the
                                // loop retries on the next one.
                                if (!string.IsNullOrEmpty(strConfiguration))
                                {
                                    m_objEventLogger.fnLog("Securing record. User 1: " + objConfig.UserOneIdentity + ", User 2: " + objConfig.UserTwoIdentity, KEventLogger.INFORMATION);
                                    //Start securing data
                                    fnSecureFunction(objConfigMgr.strSFKey);
                                }
                                else
                                {
                                    m_objEventLogger.fnLog("Failed to get secured configurations. Error : " + uboDBMgr.Error, KEventLogger.ERROR);
                                }
                            }
                            else
                            {
                                m_objEventLogger.fnLog("Failed to get configurations, please make sure configurations are in place and restart. Error : " + uboDBMgr.Error, KEventLogger.ERROR);
                            }
                        }

                        DateTime dtDailyReport;
                        // The report time comes from the settings file first, then from the
                        // "scheduled_time_daily_report" app setting, and otherwise falls back to
                        // the current time. A time-only value such as "18:00" parses to today's
                        // date at that hour.
                        try
                        {
                            dtDailyReport = DateTime.Parse(objConfigMgr.strDailyReportTime);
                        }
                        catch (Exception)
                        {
                            try
                            {
                                string dailyReportTime = ConfigurationManager.AppSettings["scheduled_time_daily_report"];
                                dtDailyReport = DateTime.Parse(dailyReportTime);
                            }
                            catch (Exception)
                            {
                                dtDailyReport = DateTime.Now;
                            }
                        }

                        // Turns the start time into the daily report time. scheduledTime starts at
                        // the service start time, so the first pass, in the same minute as the
                        // start, replaces it with today's report time. Example: started 09:15 with
                        // report time 18:00, scheduledTime becomes 18:00 today, and nothing is
                        // sent until a pass after 18:00.
                        if (DateTime.Now.Hour.Equals(scheduledTime.Hour))
                        {
                            if (DateTime.Now.Minute.Equals(scheduledTime.Minute))
                            {
                                scheduledTime = dtDailyReport;
                            }
                        }

                        // Once the report time has passed, the report goes out and the next one is
                        // set for the same time tomorrow. Example: a pass at 18:03 sends it and
                        // sets 18:00 the next day. In that minute the next day, the check above
                        // sets it to that day's 18:00 again, so it is sent once a day.
                        if (DateTime.Now > scheduledTime)
                        {
                            fnSendDailyReport();
                            scheduledTime = dtDailyReport.AddDays(1);
                        }
                        // Seconds to milliseconds: the default 300 waits 300000 ms, or 5 minutes.
                        // The wait ends early when OnStop sets m_evtStop, so stopping is not held
                        // up for a full round. nFrequency must be at least 1 and at most 2147483.
                        // Zero runs the loop with no pause, and any larger value overflows the
                        // int. A negative value makes WaitOne throw, and the second throw from the
                        // catch below ends the worker.
                        m_evtStop.WaitOne(objConfigMgr.nFrequency * 1000);
                    }
                    catch (Exception ex)
                    {
                        m_objEventLogger.fnLog("Exception in thread loop, exception : " + ex.Message, KEventLogger.INFORMATION);
                        // The same pause after a failed round, so a repeating exception does not
                        // spin the loop.
                        m_evtStop.WaitOne(objConfigMgr.nFrequency * 1000);
                    }
                }
            }
            catch (Exception)
            {
                //the worker has ended: stop the service rather than show it running and doing nothing
                Stop();
            }
        }

        void fnSendDailyReport()
        {
            Dictionary<string, string> dictReport = new Dictionary<string, string>();
            try
            {
                VaultServiceConfig objConfigMgr = new VaultServiceConfig();
                // The load result is not checked. If loading fails, the mail goes out with the
                // default settings.
                objConfigMgr.LoadConfigurations();

                string strDailyXml = uboDBMgr.fnGetCountForDailyReport();

                string strTotalRecords = "0";
                string strErrorRecords = "0";
                string strProcessedRecords = "0";
                string strInsertedRecords = "0";

                // Empty XML from the database still sends a report, with every count at "0".
                if (!string.IsNullOrEmpty(strDailyXml))
                {
                    System.Xml.XmlDocument xmlDaily = new System.Xml.XmlDocument();
                    xmlDaily.LoadXml(strDailyXml);
                    var nodeParamArr = xmlDaily.SelectNodes("//parameters");
                    if (nodeParamArr != null && nodeParamArr.Count > 0)
                    {
                        // Every parameters node is read in turn, and a later node overwrites the
                        // values of an earlier one. A count missing from all nodes stays "0".
                        for (var i = 0; i < nodeParamArr.Count; i++)
                        {
                            System.Xml.XmlNode nodeParam = nodeParamArr[i];
                            if (nodeParam != null)
                            {
                                System.Xml.XmlNode nodeTotal = nodeParam.SelectSingleNode("total_records");
                                if (nodeTotal != null)
                                {
                                    strTotalRecords = nodeTotal.InnerText;
                                }
                                System.Xml.XmlNode nodeError = nodeParam.SelectSingleNode("error_records");
                                if (nodeError != null)
                                {
                                    strErrorRecords = nodeError.InnerText;
                                }
                                System.Xml.XmlNode nodeProcessed = nodeParam.SelectSingleNode("processed_records");
                                if (nodeProcessed != null)
                                {
                                    strProcessedRecords = nodeProcessed.InnerText;
                                }
                                System.Xml.XmlNode nodeInserted = nodeParam.SelectSingleNode("inserted_records");
                                if (nodeInserted != null)
                                {
                                    strInsertedRecords = nodeInserted.InnerText;
                                }
                            }
                            else
                            {
                                m_objEventLogger.fnLog("No record for daily report found in xml node.", KEventLogger.INFORMATION);
                            }
                        }
                    }
                    else
                    {
                        m_objEventLogger.fnLog("No record found for daily report in list.", KEventLogger.INFORMATION);
                    }
                }
                else
                {
                    m_objEventLogger.fnLog("No record found for daily report in database.", KEventLogger.INFORMATION);
                }
                dictReport.Add("Total Records", strTotalRecords);
                dictReport.Add("Error Records", strErrorRecords);
                dictReport.Add("Processed Records", strProcessedRecords);
                dictReport.Add("Inserted Records", strInsertedRecords);

                string strEmailTemplate = Utility.fnGetEmailTemplate("NOTIFICATION");
                string strReportTable = "<table width=\"100%\" style=\"border:1px #202777 solid;cellpadding=0\">";
                strReportTable += "<tr>";
                strReportTable += "<td style=\"color:#FFFFFF;background-color:#202777;text-align:center;\">RECORD TYPE</td>";
                strReportTable += "<td style=\"color:#FFFFFF;background-color:#202777;text-align:center;\">COUNT</td>";
                strReportTable += "</tr><tbody>";
                foreach (KeyValuePair<string, string> dictParams in dictReport)
                {
                    strReportTable += "<tr><td style=\"text-align:center;\">";
                    strReportTable += dictParams.Key;
                    strReportTable += "</td><td style=\"text-align:center;\">";
                    strReportTable += dictParams.Value;
                    strReportTable += "</td></tr>";
                }
                strReportTable += "</tbody> </table>";

                StringBuilder strEmail = new StringBuilder("Hello , <br><br> Here is the daily UBO report : ");
                strEmail = strEmail.Append(strReportTable);

                // With a template, the body replaces its $MSG$ placeholder. Without one, the plain
                // body is sent as it is.
                if (!string.IsNullOrEmpty(strEmailTemplate))
                {
                    strEmail = new StringBuilder(strEmailTemplate.Replace("$MSG$", strEmail.ToString()));
                }
                Utility.SendEmail(objConfigMgr, strEmail.ToString(), objConfigMgr.strNotificationEmail, "UBO Daily report");

            }
            catch (Exception ex)
            {
                m_objEventLogger.fnLog("Exception in sending report, exception : " + ex.Message, KEventLogger.ERROR);
            }
        }

        bool fnSecureFunction(string strSFKey)
        {
            bool bStatus = true;
            try
            {

                List<UBODataManager.UBOSFRecord> lstRecords = uboDBMgr.fnGetUnprocessedRecrods(strSFKey);

                Dictionary<string, string> dictNoOfFailedToImportRecords = new Dictionary<string, string>();   //NoOfFailedToImportRecords

                // An empty list with an error set means the fetch failed. An empty list with no
                // error means there is nothing to process.
                if (lstRecords.Count > 0)
                {
                    m_objEventLogger.fnLog("Got " + lstRecords.Count + " records to process.", KEventLogger.INFORMATION);
                    Dictionary<UBODataManager.UBOSecuredData, UBODataManager.UBOSFRecord> mapSecuredRecord = new Dictionary<UBODataManager.UBOSecuredData, UBODataManager.UBOSFRecord>();

                    for (int i = 0; i < lstRecords.Count; i++)
                    {
                        UBODataManager.UBOSFRecord objRecord = lstRecords[i];

                        UBODataManager.UBOSecuredData objDataToInsert = null;

                        // Records already marked "Error" are not secured again. Every record,
                        // secured or not, still goes to fnUpdateSecuredRecordsInDB, with null data
                        // when nothing was secured.
                        if (string.IsNullOrEmpty(objRecord.strGalaxkeyStatus) || !objRecord.strGalaxkeyStatus.Equals("Error"))
                        {
                            string strSecuredData = uboDBMgr.fnSecureRecord(lstRecords[i]);

                            if (!string.IsNullOrEmpty(strSecuredData))
                            {
                                objDataToInsert = new UBODataManager.UBOSecuredData();
                                // Each secured row gets a new GUID as its id.
                                objDataToInsert.GalaxkeyID = Guid.NewGuid().ToString();
                                objDataToInsert.Name = objRecord.strGivenName + " " + objRecord.strFamilyName;
                                objDataToInsert.SFID = objRecord.strSFID;
                                objDataToInsert.SecuredData = strSecuredData;

                                mapSecuredRecord.Add(objDataToInsert, objRecord);
                            }
                            else
                            {
                                // Keyed by SFID: a repeated SFID keeps only its first error, so
                                // the count in the mail is of distinct SFIDs.
                                if (!dictNoOfFailedToImportRecords.ContainsKey(objRecord.strSFID))
                                {
                                    dictNoOfFailedToImportRecords.Add(objRecord.strSFID, uboDBMgr.Error);
                                }
                                m_objEventLogger.fnLog("Failed to secure data.Error : " + uboDBMgr.Error, KEventLogger.ERROR);
                            }
                        }
                        m_objEventLogger.fnLog("Updating records in DB.", KEventLogger.INFORMATION);
                        //Insert secured data in secured table, this will also update status in source record 
                        uboDBMgr.fnUpdateSecuredRecordsInDB(objDataToInsert, objRecord);
                    }

                    // Only rounds with at least one failed record send the failure mail.
                    if (dictNoOfFailedToImportRecords.Count > 0)
                    {
                        VaultServiceConfig objConfigMgr = new VaultServiceConfig();
                        objConfigMgr.LoadConfigurations();

                        string strEmailTemplate = Utility.fnGetEmailTemplate("NOTIFICATION");

                        UBODataManager.UBOconfigurations objUBOconfigurations = uboDBMgr.fnGetUBOConfugrations();

                        string TableOfrecordsFaileSecuringData = "<table width=\"100%\" style=\"border:1px #202777 solid;cellpadding=0\">";
                        TableOfrecordsFaileSecuringData += "<tr>";
                        TableOfrecordsFaileSecuringData += "<td style=\"color:#FFFFFF;background-color:#202777;text-align:center;\">SFID</td>";
                        TableOfrecordsFaileSecuringData += "<td style=\"color:#FFFFFF;background-color:#202777;text-align:center;\">Error</td>";
                        TableOfrecordsFaileSecuringData += "</tr><tbody>";
                        foreach (KeyValuePair<string, string> dictParams in dictNoOfFailedToImportRecords)
                        {
                            TableOfrecordsFaileSecuringData += "<tr><td style=\"text-align:center;\">";
                            TableOfrecordsFaileSecuringData += dictParams.Key;
                            TableOfrecordsFaileSecuringData += "</td><td style=\"text-align:center;\">";
                            TableOfrecordsFaileSecuringData += dictParams.Value;
                            TableOfrecordsFaileSecuringData += "</td></tr>";
                        }
                        TableOfrecordsFaileSecuringData += "</tbody> </table>";
                        StringBuilder strEmail = new StringBuilder("Hello , <br><br> Count of records failed to import : ");
                        strEmail = strEmail.Append(dictNoOfFailedToImportRecords.Count).Append("<br/>Following is the list of records failed to import with associated error.<br/><br/>").Append(TableOfrecordsFaileSecuringData);

                        if (!string.IsNullOrEmpty(strEmailTemplate))
                        {
                            strEmail = new StringBuilder(strEmailTemplate.Replace("$MSG$", strEmail.ToString() ));
                            // The failure mail has no link, so the placeholder is blanked rather
                            // than left in the text.
                            strEmail = strEmail.Replace("$WEBURL$", "");
                        }

                        // The mail is sent only when the configuration could be read again from
                        // the database.
                        if (objUBOconfigurations != null)
                        {
                            Utility.SendEmail(objConfigMgr, strEmail.ToString(), objConfigMgr.strNotificationEmail, "Record list Failed while securing data.");
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(uboDBMgr.Error))
                {
                    m_objEventLogger.fnLog("Failed to get records from DB, Error : " + uboDBMgr.Error, KEventLogger.ERROR);
                }
            }
            catch (Exception ex)
            {
                bStatus = false;
                m_objEventLogger.fnLog("Exception in securing records, exception : " + ex.Message, KEventLogger.ERROR);
            }
            return bStatus;
        }

        /// <summary>
        /// Loads the public keys for user one, user two and the admin identity. Returns false when
        /// any could not be loaded or an exception was thrown, and logs only the first case.
        /// </summary>
        bool fnLoadPublicKeys(UBODataManager.UBOconfigurations config)
        {
            bool status = true;
            try
            {
                string[] strIdentities = new string[3];
                strIdentities[0] = config.UserOneIdentity;
                strIdentities[1] = config.UserTwoIdentity;
                strIdentities[2] = config.UBOAdminIdentity;

                string strLoadedIdentity = "";
                string strErrorIdentity = "";

                status = idMgr.fnSeperateRecipients(strIdentities, ref strLoadedIdentity, ref strErrorIdentity);

                if (!status)
                {
                    m_objEventLogger.fnLog("Failed to get public keys for configured identities.", KEventLogger.INFORMATION);
                }
            }
            catch (Exception)
            {
                status = false;
            }
            return status;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            //
            // EvreLor
            //
            this.ServiceName = "EvreLor";
        }
    }

    /// <summary>
    /// Service settings, stored as XML encrypted in EvreLor.dat under the application base path.
    /// Fields keep their defaults until SetXML or LoadConfigurations sets them.
    /// </summary>
    public class VaultServiceConfig
    {

        public string strSourceServer = "";
        public string strSourceDB = "";
        public string strSourceUsername = "";
        public string strSourcePassword = "";

        public string strDestServer = "";
        public string strDestDB = "";
        public string strDestUsername = "";
        public string strDestPassword = "";

        public string strSFKey = "";
        public int nFrequency = 300; //This is in seconds

        public string strSMTPServer = "";
        public int nSMTPPort = 587;
        public string strSMTPUsername = "";
        public string strSMTPPassword = "";
        public bool bUseSSL = true;
        public string strSenderEmail = "";
        public string strSenderName = "";
        public string strNotificationEmail = "";

        public string strDailyReportTime = "";

        #region MEMBER FUNCTIONS
        /// <summary>
        /// Element names here must match the cases in SetXML, or a saved value is not read back.
        /// Returns an empty string on failure, and SaveConfigurations then writes nothing.
        /// </summary>
        public string fnGetXML()
        {
            string strXML = "";
            try
            {
                strXML = new System.Xml.Linq.XElement("config",
                    new System.Xml.Linq.XElement("source_server", this.strSourceServer),
                    new System.Xml.Linq.XElement("source_db", this.strSourceDB),
                    new System.Xml.Linq.XElement("source_username", this.strSourceUsername),
                    new System.Xml.Linq.XElement("source_password", this.strSourcePassword),

                    new System.Xml.Linq.XElement("dest_server", this.strDestServer),
                    new System.Xml.Linq.XElement("dest_db", this.strDestDB),
                    new System.Xml.Linq.XElement("dest_username", this.strDestUsername),
                    new System.Xml.Linq.XElement("dest_password", this.strDestPassword),

                    new System.Xml.Linq.XElement("sfkey", this.strSFKey),
                    new System.Xml.Linq.XElement("nfreq", nFrequency.ToString()),

                    new System.Xml.Linq.XElement("smtp_server", this.strSMTPServer),
                    new System.Xml.Linq.XElement("smtp_port", this.nSMTPPort.ToString()),
                    new System.Xml.Linq.XElement("smtp_user", this.strSMTPUsername),
                    new System.Xml.Linq.XElement("smtp_password", this.strSMTPPassword),
                    new System.Xml.Linq.XElement("use_ssl", this.bUseSSL.ToString()),
                    new System.Xml.Linq.XElement("smtp_senderEmail", this.strSenderEmail),
                    new System.Xml.Linq.XElement("smtp_senderName", this.strSenderName.ToString()),
                    new System.Xml.Linq.XElement("smtp_notificationEmail", this.strNotificationEmail),

                    new System.Xml.Linq.XElement("daily_report_time", this.strDailyReportTime)
                    ).ToString();
            }
            catch (Exception)
            {
                strXML = "";
            }
            return strXML;
        }

        /// <summary>
        /// Returns false only when the text is not well-formed XML. Bad numbers or booleans fall
        /// back to the values above without failing.
        /// </summary>
        public bool SetXML(string strXML)
        {
            bool status = true;
            try
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml(strXML);

                // Unknown elements are ignored, and elements not present leave the current field
                // values, so a partial file only overrides what it names.
                for (int i = 0; i < doc.DocumentElement.ChildNodes.Count; i++)
                {
                    System.Xml.XmlNode node = doc.DocumentElement.ChildNodes[i];
                    string strName = node.Name;
                    string strValue = node.InnerText;

                    switch (strName)
                    {
                        case "source_server":
                            this.strSourceServer = strValue;
                            break;
                        case "source_db":
                            this.strSourceDB = strValue;
                            break;
                        case "source_username":
                            this.strSourceUsername = strValue;
                            break;
                        case "source_password":
                            this.strSourcePassword = strValue;
                            break;

                        case "dest_server":
                            this.strDestServer = strValue;
                            break;
                        case "dest_db":
                            this.strDestDB = strValue;
                            break;
                        case "dest_username":
                            this.strDestUsername = strValue;
                            break;
                        case "dest_password":
                            this.strDestPassword = strValue;
                            break;

                        case "sfkey":
                            this.strSFKey = strValue;
                            break;
                        case "nfreq":
                            // A non-numeric value falls back to 300 seconds.
                            int nFreq = 300;
                            try
                            {
                                nFreq = Convert.ToInt32(strValue);
                            }
                            catch (Exception) { }
                            nFrequency = nFreq;
                            break;

                        case "smtp_server":
                            this.strSMTPServer = strValue;
                            break;
                        case "smtp_port":
                            // A non-numeric port falls back to 25, not to the field default of
                            // 587.
                            int nPort = 25;
                            try
                            {
                                nPort = Convert.ToInt32(strValue);
                            }
                            catch (Exception) { }
                            this.nSMTPPort = nPort;
                            break;
                        case "smtp_user":
                            this.strSMTPUsername = strValue;
                            break;
                        case "smtp_password":
                            this.strSMTPPassword = strValue;
                            break;
                        case "use_ssl":
                            // An unparseable value turns SSL off, although the field default is
                            // on.
                            bool bToUseSSl = false;
                            try
                            {
                                bToUseSSl = Convert.ToBoolean(strValue);
                            }
                            catch (Exception) { }
                            this.bUseSSL = bToUseSSl;
                            break;


                        case "smtp_senderEmail":
                            this.strSenderEmail = strValue;
                            break;
                        case "smtp_senderName":
                            this.strSenderName = strValue;
                            break;
                        case "smtp_notificationEmail":
                            this.strNotificationEmail = strValue;
                            break;
                        case "daily_report_time":
                            this.strDailyReportTime = strValue;
                            break;
                    }
                }
            }
            catch (Exception) { status = false; }
            return status;
        }

        /// <summary>
        /// Returns false when the file is missing, empty, does not decrypt to text, or is not XML.
        /// In those cases the fields keep their defaults.
        /// </summary>
        public bool LoadConfigurations()
        {
            bool bStatus = false;
            try
            {
                // TrimEnd avoids a doubled backslash when the base path already ends in one.
                string strFileName = Utility.fnGetAppBasePath().TrimEnd('\\') + "\\EvreLor.dat";
                if (System.IO.File.Exists(strFileName))
                {
                    //Open File
                    string strFileData = System.IO.File.ReadAllText(strFileName);
                    if (!string.IsNullOrEmpty(strFileData))
                    {
                        //Decrypt
                        string strOutput = "";
                        SymmIOS.Decrypt(strFileData, KSecure.Constants.PASS, ref strOutput);
                        if (!string.IsNullOrEmpty(strOutput))
                        {
                            //Set configurations
                            bStatus = SetXML(strOutput);
                        }
                    }
                }
            }
            catch (Exception)
            {
                bStatus = false;
            }
            return bStatus;
        }

        public bool SaveConfigurations()
        {
            bool bStatus = true;
            try
            {
                // The directory is created first so the write does not fail on a new install.
                Utility.fnCheckDirectory(Utility.fnGetAppBasePath());
                string strFileName = Utility.fnGetAppBasePath().TrimEnd('\\') + "\\EvreLor.dat";
                string strXML = "";
                strXML = fnGetXML();
                if (!string.IsNullOrEmpty(strXML))
                {
                    //Encrypt
                    string strOutput = SymmIOS.Encrypt(strXML, KSecure.Constants.PASS);

                    //Write to file if output is there
                    if (!string.IsNullOrEmpty(strOutput))
                    {
                        System.IO.File.WriteAllText(strFileName, strOutput);
                    }
                }
            }
            catch (Exception) { bStatus = false; }
            return bStatus;
        }

        #endregion
    }
}
