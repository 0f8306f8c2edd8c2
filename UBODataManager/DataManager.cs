/*
 * Reads UBO rows from a source SQL table, secures them, and manages the keys that protect them.
 * fnGetUnprocessedRecrods reads rows marked 'Inserted' from ubo_data and decrypts most text
 * columns with a shared AES key. fnSecureRecord turns a record's XML into a Base64 buffer secured
 * in two GXK layers. fnUpdateSecuredRecordsInDB stores that buffer in ubo_secured_data and writes
 * the outcome back to the source row. The read side restores records through fnRestoreRecord,
 * which first unwraps the two private keys held in the secure_config XML cached in
 * m_strSecureConfig. Most failures come back as return values plus the shared Error and Log text,
 * but fnGetFidoConfig, fnSetFidoConfig, fnRemoveConfiguration, checkRequesterRecord,
 * SecureConfigBkup and UpdateSecureConfig rethrow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace UBODataManager
{
    /// <summary>
    /// An instance holds two connection strings and a cached secure configuration for its whole
    /// life, and nearly every method reads or writes the shared m_strError and m_strLog strings.
    /// Concurrent calls on one instance would therefore overwrite each other's messages, and the
    /// cached configuration lets a setter change what later restores and writes use.
    /// </summary>
    public class DataManager
    {

        #region Properties

        /// <summary>
        /// Holds the last error message. Many methods clear it on entry, and several steps test it
        /// right after a call, for example after each fnDecryptSFString. It therefore describes the
        /// most recent step, not the whole operation. A caller reading it after a list method sees
        /// only what the last record or query left behind.
        /// </summary>
        string m_strError = "";
        /// <summary>
        /// Exposes m_strError to callers. Setting it to empty lets a caller clear a stale message
        /// before a method that does not clear it on entry, such as fnGetEncryptedRecordCount or
        /// fnGetCountForDailyReport. Without that, an old text could be mistaken for a new failure.
        /// </summary>
        public string Error
        {
            get
            {
                return m_strError;
            }
            set
            {
                m_strError = value;
            }
        }

        /// <summary>
        /// Holds trace text that the restore, filter, FIDO and configuration paths append to. Only
        /// fnGetDecryptedList resets it, so on a long-lived instance it keeps growing across calls
        /// until that method runs again.
        /// </summary>
        string m_strLog = "";
        /// <summary>
        /// Exposes m_strLog. The numbered entries appended by fnRestoreRecord and
        /// fnSetUBOConfigurations_Brameza show which step of a multi-step operation stopped.
        /// </summary>
        public string Log
        {
            get
            {
                return m_strLog;
            }
            set
            {
                m_strLog = value;
            }
        }

        #endregion


        #region Private members

        /// <summary>
        /// Connection string for the database holding ubo_data. fnGetUnprocessedRecrods and
        /// fnGetCountForDailyReport read that table with it, and fnUpdateSecuredRecordsInDB uses it
        /// to write the status back to the source row.
        /// </summary>
        string m_strSourceConnectionString = "";
        /// <summary>
        /// Connection string for the database holding ubo_secured_data, ubo_config, fido_config and
        /// ubo_audit. Most methods in the class use this one.
        /// </summary>
        string m_strSecuredDBConnectionString = "";
        /// <summary>
        /// Base64 of the UTF-8 secure_config XML, with pvt_user1, pvt_user2, public_user1,
        /// public_user2 and sometimes bkup. It starts empty. It is filled by fnGetUBOConfugrations,
        /// fnGetSecureConfigrations, fnRestoreRecord on first use, and the configuration setters.
        /// fnSecureRecord only reads it, so one of those must have run first, or nothing gets
        /// secured.
        /// </summary>
        string m_strSecureConfig = "";

        #endregion

        /// <summary>
        /// When false, fnDecryptSFString returns its input unchanged, so fnGetUnprocessedRecrods
        /// copies every source column exactly as stored and no decrypt failure can mark a record as
        /// 'Error'.
        /// </summary>
        public bool bDecryptSource = true;

        #region Constructors

        /// <summary>
        /// Only stores the two connection strings; no connection is opened here, so a bad string
        /// shows up later as an error from the first method that uses it.
        /// </summary>
        public DataManager(string strSourceConnectionString, string strSecuredDBconnectionstring)
        {
            try
            {
                m_strSourceConnectionString = strSourceConnectionString;
                m_strSecuredDBConnectionString = strSecuredDBconnectionstring;
            }
            catch (Exception ex)
            {
            }
        }

        #endregion

        #region Public Methods


        /// <summary>
        /// Returns one UBOSFRecord per ubo_data row whose galaxystatus matches 'Inserted',
        /// decrypting sensitive columns with strSFKey. A row whose decryption fails stays in the
        /// list with strGalaxkeyStatus 'Error' and a remark naming the column. A row that throws
        /// before it is added is dropped. The result is null when the connection or query fails and
        /// an empty list when no row matches.
        /// </summary>
        public List<UBOSFRecord> fnGetUnprocessedRecrods(string strSFKey)
        {
            // Cleared so a message left by an earlier call on this instance is not read as a
            // failure of this one.
            m_strError = "";
            List<UBOSFRecord> lstRecords = null;

            try
            {
                string strConnectionString = "";

                strConnectionString = this.m_strSourceConnectionString;

                // Only records the message and does not return. SqlConnection accepts an empty
                // string, but Open then throws, and the outer catch replaces this text with that
                // exception's message.
                if (strConnectionString == null || strConnectionString.Length == 0)
                {
                    m_strError = "No connection string provided.";
                }

                // The connection, command and reader sit in using blocks, so they are closed when
                // the loop ends or when anything in it throws out to the outer catch.
                using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                {
                    connection.Open();
                    // No wildcard is used, so only rows whose status reads 'Inserted' under the
                    // column's collation are returned. fnUpdateSecuredRecordsInDB moves a row out
                    // of this state by writing 'Processed' or 'Error', so the row is not read
                    // again.
                    using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand("select * from ubo_data where galaxystatus like 'Inserted'", connection))
                    {
                        using (System.Data.SqlClient.SqlDataReader objReader = objCommand.ExecuteReader())
                        {
                            if (objReader != null)
                            {
                                // The list is created only after the query has run. A failure
                                // before this point therefore returns null, while a query with
                                // zero matching rows returns an empty list.
                                lstRecords = new List<UBOSFRecord>();
                                while (objReader.Read())
                                {
                                    // Each row has its own try, so a bad row costs only that row.
                                    // Its exception message goes to m_strError and the loop moves
                                    // on to the next row.
                                    try
                                    {
                                        UBOSFRecord sfRecord = new UBOSFRecord();
                                        if (objReader["Id"] != System.DBNull.Value)
                                        {
                                            // strId stays text here; fnUpdateSecuredRecordsInDB
                                            // later converts it with Convert.ToInt64 to find this
                                            // row again, so the column must hold a whole number.
                                            sfRecord.strId = objReader["Id"].ToString();
                                        }
                                        // DateTime.Parse on the value's ToString round-trips
                                        // through the current culture. Unlike the SR_* dates
                                        // further down, this parse has no try of its own, so an
                                        // unreadable value throws to the row catch before the
                                        // record is added and the row is dropped.
                                        if (objReader["Inserted_Datetime"] != System.DBNull.Value)
                                        {
                                            sfRecord.dtCreatedOn = DateTime.Parse(objReader["Inserted_Datetime"].ToString());
                                        }
                                        if (objReader["Last_Modified_Datetime"] != System.DBNull.Value)
                                        {
                                            // Becomes dtModifiedOn. Records restored from secured
                                            // storage get this property replaced by the secured
                                            // row's LastModified, so the source value is not what
                                            // later lists show.
                                            sfRecord.dtModifiedOn = DateTime.Parse(objReader["Last_Modified_Datetime"].ToString());
                                        }
                                        // The record is added before any column is decrypted.
                                        // Every continue below therefore still leaves it in the
                                        // result, marked 'Error' and with the columns after the
                                        // failing one left unset.
                                        lstRecords.Add(sfRecord);


                                        // Every encrypted column follows the same steps: skip
                                        // DBNull, skip empty text, decrypt, then test m_strError,
                                        // which fnDecryptSFString clears on entry and sets only on
                                        // failure. On failure the record gets status 'Error' and a
                                        // remark naming the column. continue then jumps to the
                                        // next row, so no later column of this row is read.
                                        if (objReader["Title"] != System.DBNull.Value)
                                        {
                                            sfRecord.strTitle = objReader["Title"].ToString();
                                            // Empty text is kept as it is. Decoding an empty
                                            // Base64 string yields zero bytes, which is too short
                                            // for the 16-byte IV, so decrypting it would always
                                            // fail.
                                            if (!string.IsNullOrEmpty(sfRecord.strTitle))
                                            {
                                                sfRecord.strTitle = fnDecryptSFString(strSFKey, sfRecord.strTitle);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    // The status and remark set here are what
                                                    // fnUpdateSecuredRecordsInDB writes back to
                                                    // galaxystatus and galaxyremarks for this row.
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Title', Error : " + m_strError;
                                                    // Title is the first decrypted column, so a failure
                                                    // here leaves every later column of the record at
                                                    // its default.
                                                    continue;
                                                }
                                            }
                                        }
                                        // Gender is later compared in fnMatchRecord by
                                        // whole-value, case-insensitive equality, not by the
                                        // substring test used for the other filter fields. The
                                        // decrypted text therefore has to match a filter value
                                        // exactly.
                                        if (objReader["Gender"] != System.DBNull.Value)
                                        {
                                            sfRecord.strGender = objReader["Gender"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strGender))
                                            {
                                                sfRecord.strGender = fnDecryptSFString(strSFKey, sfRecord.strGender);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Gender', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        // The decrypted given and family names are what
                                        // fnSecureRecord secures and what the GivenName and
                                        // FamilyName filters in fnMatchRecord search after a
                                        // restore.
                                        if (objReader["GivenName"] != System.DBNull.Value)
                                        {
                                            sfRecord.strGivenName = objReader["GivenName"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strGivenName))
                                            {
                                                sfRecord.strGivenName = fnDecryptSFString(strSFKey, sfRecord.strGivenName);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'GivenName', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        if (objReader["Family_name"] != System.DBNull.Value)
                                        {
                                            sfRecord.strFamilyName = objReader["Family_name"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strFamilyName))
                                            {
                                                sfRecord.strFamilyName = fnDecryptSFString(strSFKey, sfRecord.strFamilyName);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Family_name', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        // DOB stays a string after decryption; no date parsing is
                                        // applied, so any text format stored in the source passes
                                        // through unchanged.
                                        if (objReader["DOB"] != System.DBNull.Value)
                                        {
                                            sfRecord.strDOB = objReader["DOB"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strDOB))
                                            {
                                                sfRecord.strDOB = fnDecryptSFString(strSFKey, sfRecord.strDOB);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'DOB', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        // Place_of_birth, like the other decrypted columns, keeps
                                        // its source text after decryption; no trimming or
                                        // normalising is done.
                                        if (objReader["Place_of_birth"] != System.DBNull.Value)
                                        {
                                            sfRecord.strPlaceOfBirth = objReader["Place_of_birth"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strPlaceOfBirth))
                                            {
                                                sfRecord.strPlaceOfBirth = fnDecryptSFString(strSFKey, sfRecord.strPlaceOfBirth);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Place_of_birth', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        // The decrypted passport number is what the Passport
                                        // filter in fnMatchRecord searches by substring.
                                        if (objReader["Passport_no"] != System.DBNull.Value)
                                        {
                                            sfRecord.strPassportNo = objReader["Passport_no"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strPassportNo))
                                            {
                                                sfRecord.strPassportNo = fnDecryptSFString(strSFKey, sfRecord.strPassportNo);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Passport_no', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        // The passport expiry date is held as text and decrypted,
                                        // not parsed; only the columns read with DateTime.Parse
                                        // become DateTime values.
                                        if (objReader["Passport_expiry_date"] != System.DBNull.Value)
                                        {
                                            sfRecord.strPassportExpiryDate = objReader["Passport_expiry_date"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strPassportExpiryDate))
                                            {
                                                sfRecord.strPassportExpiryDate = fnDecryptSFString(strSFKey, sfRecord.strPassportExpiryDate);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Passport_expiry_date', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        // The decrypted nationality feeds the Nationality filter
                                        // in fnMatchRecord.
                                        if (objReader["Nationality"] != System.DBNull.Value)
                                        {
                                            sfRecord.strNationality = objReader["Nationality"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strNationality))
                                            {
                                                sfRecord.strNationality = fnDecryptSFString(strSFKey, sfRecord.strNationality);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Nationality', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        // The decrypted phone number feeds the PhoneNumber filter,
                                        // which matches any part of it ignoring case.
                                        if (objReader["Phone"] != System.DBNull.Value)
                                        {
                                            sfRecord.strPhone = objReader["Phone"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strPhone))
                                            {
                                                sfRecord.strPhone = fnDecryptSFString(strSFKey, sfRecord.strPhone);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Phone', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        // The decrypted address feeds the filter whose key is
                                        // written 'EmailAddreess' in fnMatchRecord.
                                        if (objReader["Email_address"] != System.DBNull.Value)
                                        {
                                            sfRecord.strEmailAddress = objReader["Email_address"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strEmailAddress))
                                            {
                                                sfRecord.strEmailAddress = fnDecryptSFString(strSFKey, sfRecord.strEmailAddress);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Email_address', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        // Date_of_registration is decrypted as text, like DOB,
                                        // rather than parsed.
                                        if (objReader["Date_of_registration"] != System.DBNull.Value)
                                        {
                                            sfRecord.strDateOfRegistration = objReader["Date_of_registration"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strDateOfRegistration))
                                            {
                                                sfRecord.strDateOfRegistration = fnDecryptSFString(strSFKey, sfRecord.strDateOfRegistration);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Date_of_registration', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        // The decrypted place of registration feeds the
                                        // PlaceOfRegistration filter.
                                        if (objReader["Place_of_registration"] != System.DBNull.Value)
                                        {
                                            sfRecord.strPlaceOfRegistration = objReader["Place_of_registration"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strPlaceOfRegistration))
                                            {
                                                sfRecord.strPlaceOfRegistration = fnDecryptSFString(strSFKey, sfRecord.strPlaceOfRegistration);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Place_of_registration', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        // The address columns from apt through PO_Postcode are
                                        // decrypted one after another. A failure in an earlier one
                                        // leaves all later address fields unset.
                                        if (objReader["apt"] != System.DBNull.Value)
                                        {
                                            sfRecord.strApartmentOrVillaNumber = objReader["apt"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strApartmentOrVillaNumber))
                                            {
                                                sfRecord.strApartmentOrVillaNumber = fnDecryptSFString(strSFKey, sfRecord.strApartmentOrVillaNumber);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'apt', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        if (objReader["buildingname"] != System.DBNull.Value)
                                        {
                                            sfRecord.strBuildingName = objReader["buildingname"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strBuildingName))
                                            {
                                                sfRecord.strBuildingName = fnDecryptSFString(strSFKey, sfRecord.strBuildingName);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'buildingname', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        if (objReader["streetaddress"] != System.DBNull.Value)
                                        {
                                            sfRecord.strStreetAddress = objReader["streetaddress"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strStreetAddress))
                                            {
                                                sfRecord.strStreetAddress = fnDecryptSFString(strSFKey, sfRecord.strStreetAddress);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'streetaddress', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        // city and emirate feed the City and Emirates filters,
                                        // which search strCityTown and strEmiratesStateProvince.
                                        if (objReader["city"] != System.DBNull.Value)
                                        {
                                            sfRecord.strCityTown = objReader["city"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strCityTown))
                                            {
                                                sfRecord.strCityTown = fnDecryptSFString(strSFKey, sfRecord.strCityTown);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'city', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        if (objReader["emirate"] != System.DBNull.Value)
                                        {
                                            sfRecord.strEmiratesStateProvince = objReader["emirate"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strEmiratesStateProvince))
                                            {
                                                sfRecord.strEmiratesStateProvince = fnDecryptSFString(strSFKey, sfRecord.strEmiratesStateProvince);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'emirate', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        // The decrypted postcode feeds the Postcode filter.
                                        if (objReader["PO_Postcode"] != System.DBNull.Value)
                                        {
                                            sfRecord.strPostCode = objReader["PO_Postcode"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strPostCode))
                                            {
                                                sfRecord.strPostCode = fnDecryptSFString(strSFKey, sfRecord.strPostCode);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'PO_Postcode', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        // Amendment is copied as stored, without the AES step, so
                                        // whatever the source holds reaches the secured record
                                        // unchanged.
                                        if (objReader["Amendment"] != System.DBNull.Value)
                                        {
                                            sfRecord.strAmendment = objReader["Amendment"].ToString();
                                        }
                                        // shareholder_benefit is decrypted again after the plain
                                        // Amendment column, so the decrypt check resumes here.
                                        if (objReader["shareholder_benefit"] != System.DBNull.Value)
                                        {
                                            sfRecord.strBenefits = objReader["shareholder_benefit"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strBenefits))
                                            {
                                                sfRecord.strBenefits = fnDecryptSFString(strSFKey, sfRecord.strBenefits);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'shareholder_benefit', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        // The shareholder name is decrypted; it is not one of the
                                        // fields fnMatchRecord can filter on.
                                        if (objReader["shareholdername"] != System.DBNull.Value)
                                        {
                                            sfRecord.strShareholderName = objReader["shareholdername"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strShareholderName))
                                            {
                                                sfRecord.strShareholderName = fnDecryptSFString(strSFKey, sfRecord.strShareholderName);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'shareholdername', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        // SR_no, BPnumber and ROCno are copied without decryption.
                                        // SR_no becomes strServiceRequestNo, which the
                                        // ServiceRequestNumber filter searches.
                                        if (objReader["SR_no"] != System.DBNull.Value)
                                        {
                                            sfRecord.strServiceRequestNo = objReader["SR_no"].ToString();
                                        }
                                        // strCompanyBP is what the EntityBPNumber filter searches.
                                        if (objReader["BPnumber"] != System.DBNull.Value)
                                        {
                                            sfRecord.strCompanyBP = objReader["BPnumber"].ToString();
                                        }
                                        // strCompanyRegistrationNo is searched by the
                                        // RegistrationNumber filter. fnGetDecryptedList also uses
                                        // it to keep 'RemoveAll' records that share a registration
                                        // number with a matched record.
                                        if (objReader["ROCno"] != System.DBNull.Value)
                                        {
                                            sfRecord.strCompanyRegistrationNo = objReader["ROCno"].ToString();
                                        }

                                        // middlename and formername are decrypted like the main
                                        // name columns, but no filter in fnMatchRecord reads them.
                                        if (objReader["middlename"] != System.DBNull.Value)
                                        {
                                            sfRecord.strMiddlename = objReader["middlename"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strMiddlename))
                                            {
                                                sfRecord.strMiddlename = fnDecryptSFString(strSFKey, sfRecord.strMiddlename);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'middlename', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }

                                        if (objReader["formername"] != System.DBNull.Value)
                                        {
                                            sfRecord.strFormername = objReader["formername"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strFormername))
                                            {
                                                sfRecord.strFormername = fnDecryptSFString(strSFKey, sfRecord.strFormername);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'formername', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }

                                        // The passport issue date is text to decrypt, not a value
                                        // to parse.
                                        if (objReader["Passport_date_of_Issuance"] != System.DBNull.Value)
                                        {
                                            sfRecord.strPassport_date_of_Issuance = objReader["Passport_date_of_Issuance"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strPassport_date_of_Issuance))
                                            {
                                                sfRecord.strPassport_date_of_Issuance = fnDecryptSFString(strSFKey, sfRecord.strPassport_date_of_Issuance);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Passport_date_of_Issuance', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        if (objReader["Place_of_issuance"] != System.DBNull.Value)
                                        {
                                            sfRecord.strPlace_of_issuance = objReader["Place_of_issuance"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strPlace_of_issuance))
                                            {
                                                sfRecord.strPlace_of_issuance = fnDecryptSFString(strSFKey, sfRecord.strPlace_of_issuance);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Place_of_issuance', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        // date_of_becoming_UBO is decrypted and kept as text.
                                        if (objReader["date_of_becoming_UBO"] != System.DBNull.Value)
                                        {
                                            sfRecord.strDate_of_becoming_UBO = objReader["date_of_becoming_UBO"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strDate_of_becoming_UBO))
                                            {
                                                sfRecord.strDate_of_becoming_UBO = fnDecryptSFString(strSFKey, sfRecord.strDate_of_becoming_UBO);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'date_of_becoming_UBO', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        // Income_source and Wealth_Source_country are decrypted in
                                        // turn; a failure in the first leaves the second unread.
                                        if (objReader["Income_source"] != System.DBNull.Value)
                                        {
                                            sfRecord.strIncome_source = objReader["Income_source"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strIncome_source))
                                            {
                                                sfRecord.strIncome_source = fnDecryptSFString(strSFKey, sfRecord.strIncome_source);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Income_source', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        if (objReader["Wealth_Source_country"] != System.DBNull.Value)
                                        {
                                            sfRecord.strWealth_Source_country = objReader["Wealth_Source_country"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strWealth_Source_country))
                                            {
                                                sfRecord.strWealth_Source_country = fnDecryptSFString(strSFKey, sfRecord.strWealth_Source_country);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Wealth_Source_country', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        // Entity_type is copied without decryption, like
                                        // IS_SYVETIA_Entity and entity_name below. These feed the
                                        // EntityType and EntityName filters.
                                        if (objReader["Entity_type"] != System.DBNull.Value)
                                        {
                                            sfRecord.strEntity_type = objReader["Entity_type"].ToString();
                                        }
                                        // Regulator_name is decrypted even though the entity
                                        // columns around it are plain.
                                        if (objReader["Regulator_name"] != System.DBNull.Value)
                                        {
                                            sfRecord.strRegulator_name = objReader["Regulator_name"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strRegulator_name))
                                            {
                                                sfRecord.strRegulator_name = fnDecryptSFString(strSFKey, sfRecord.strRegulator_name);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Regulator_name', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        // Copied as stored, with no decryption step.
                                        if (objReader["IS_SYVETIA_Entity"] != System.DBNull.Value)
                                        {
                                            sfRecord.strIS_SYVETIA_Entity = objReader["IS_SYVETIA_Entity"].ToString();
                                        }
                                        if (objReader["entity_name"] != System.DBNull.Value)
                                        {
                                            sfRecord.strEntity_Name = objReader["entity_name"].ToString();
                                        }
                                        // fund_orgin and Fund_orgin_country are decrypted.
                                        if (objReader["fund_orgin"] != System.DBNull.Value)
                                        {
                                            sfRecord.strFund_orgin = objReader["fund_orgin"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strFund_orgin))
                                            {
                                                sfRecord.strFund_orgin = fnDecryptSFString(strSFKey, sfRecord.strFund_orgin);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'fund_orgin', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        if (objReader["Fund_orgin_country"] != System.DBNull.Value)
                                        {
                                            sfRecord.strFund_orgin_country = objReader["Fund_orgin_country"].ToString();
                                            if (!string.IsNullOrEmpty(sfRecord.strFund_orgin_country))
                                            {
                                                sfRecord.strFund_orgin_country = fnDecryptSFString(strSFKey, sfRecord.strFund_orgin_country);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'fund_orgin', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        // Type becomes strType, which the UBOType filter searches.
                                        if (objReader["Type"] != System.DBNull.Value)
                                        {
                                            sfRecord.strType = objReader["Type"].ToString();
                                        }
                                        // UBO_BPnumber is copied without decryption.
                                        if (objReader["UBO_BPnumber"] != System.DBNull.Value)
                                        {
                                            sfRecord.strUBOBPNumber = objReader["UBO_BPnumber"].ToString();
                                        }
                                        // The inner try only guards a string assignment. strSFID
                                        // later identifies the record in the trace line
                                        // fnMatchRecord writes for each filter term.
                                        if (objReader["SF_Id"] != System.DBNull.Value)
                                        {
                                            string strSFID = objReader["SF_Id"].ToString();
                                            try
                                            {
                                                sfRecord.strSFID = strSFID;
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                        }
                                        // Inserted_By and Last_Modified_By are copied as stored.
                                        if (objReader["Inserted_By"] != System.DBNull.Value)
                                        {
                                            sfRecord.strInserted_By = objReader["Inserted_By"].ToString();
                                        }
                                        if (objReader["Last_Modified_By"] != System.DBNull.Value)
                                        {
                                            sfRecord.strLast_Modified_By = objReader["Last_Modified_By"].ToString();
                                        }
                                        
                                        // BC_Entity is copied without decryption and feeds the
                                        // BCEntity filter.
                                        if (objReader["BC_Entity"] != System.DBNull.Value)
                                        {
                                            sfRecord.strBCEntity = objReader["BC_Entity"].ToString();
                                        }
                                        
                                        // From here on each date is parsed inside its own try. A
                                        // value DateTime.Parse rejects leaves the property at its
                                        // default, and the record is neither dropped nor marked
                                        // 'Error'.
                                        if (objReader["SR_Creation_Date"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.SR_Creation_Date = DateTime.Parse(objReader["SR_Creation_Date"].ToString());
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                        }
                                        if (objReader["SR_Last_Modified"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.SR_LastModified = DateTime.Parse(objReader["SR_Last_Modified"].ToString());
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                        }
                                        if (objReader["SR_Submitted_Date"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.SR_SubmittedDate = DateTime.Parse(objReader["SR_Submitted_Date"].ToString());
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                        }
                                        // strUBOStatus is what fnGetDecryptedList compares, with
                                        // spaces removed, against 'RemoveAll' when deciding
                                        // whether to set a filtered-out record aside.
                                        if (objReader["UBO_Status"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.strUBOStatus = objReader["UBO_Status"].ToString();
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                        }
                                        // UBO_Creation_Date is parsed like the SR_* dates; a bad
                                        // value leaves the default.
                                        if (objReader["UBO_Creation_Date"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.UBO_Creation_Date = DateTime.Parse(objReader["UBO_Creation_Date"].ToString());
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                        }
                                        // UBO_Exempt_Reason is copied as stored.
                                        if (objReader["UBO_Exempt_Reason"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.strUBO_ExemptReason = objReader["UBO_Exempt_Reason"].ToString();
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                        }
                                        // Unlike the plain columns around it, UBO_Country is
                                        // copied first and then goes through the decrypt step, so
                                        // a decrypt failure here still skips the rest of the row.
                                        if (objReader["UBO_Country"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.strUBO_Country = objReader["UBO_Country"].ToString();
                                            }
                                            catch (Exception ex)
                                            {
                                            }

                                            if (!string.IsNullOrEmpty(sfRecord.strUBO_Country))
                                            {
                                                sfRecord.strUBO_Country = fnDecryptSFString(strSFKey, sfRecord.strUBO_Country);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'fund_orgin', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        // UBO_ChangeHistory and UBO_direct_indirect are copied
                                        // without decryption.
                                        if (objReader["UBO_ChangeHistory"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.strUBO_ChangeHistory = objReader["UBO_ChangeHistory"].ToString();
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                        }

                                        if (objReader["UBO_direct_indirect"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.strUBO_direct_indirect = objReader["UBO_direct_indirect"].ToString();
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                        }
                                        // Cessation_Date is held as a string and decrypted, not
                                        // parsed as a date like SR_Creation_Date.
                                        if (objReader["Cessation_Date"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Cessation_Date = objReader["Cessation_Date"].ToString();
                                            }
                                            catch (Exception ex)
                                            {
                                            }

                                            if (!string.IsNullOrEmpty(sfRecord.Cessation_Date))
                                            {
                                                sfRecord.Cessation_Date = fnDecryptSFString(strSFKey, sfRecord.Cessation_Date);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Cessation Date', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        // The Old_* columns are decrypted the same way as the
                                        // current values they sit beside, and each one can end the
                                        // row on failure.
                                        if (objReader["Old_GivenName"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Old_GivenName = objReader["Old_GivenName"].ToString();
                                            }
                                            catch (Exception ex)
                                            {
                                            }

                                            if (!string.IsNullOrEmpty(sfRecord.Old_GivenName))
                                            {
                                                sfRecord.Old_GivenName = fnDecryptSFString(strSFKey, sfRecord.Old_GivenName);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Old_GivenName', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        if (objReader["Old_Family_name"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Old_Family_name = objReader["Old_Family_name"].ToString();
                                            }
                                            catch (Exception ex)
                                            {
                                            }

                                            if (!string.IsNullOrEmpty(sfRecord.Old_Family_name))
                                            {
                                                sfRecord.Old_Family_name = fnDecryptSFString(strSFKey, sfRecord.Old_Family_name);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Old_Family_name', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        if (objReader["Old_Nationality"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Old_Nationality = objReader["Old_Nationality"].ToString();
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Old_Nationality))
                                            {
                                                sfRecord.Old_Nationality = fnDecryptSFString(strSFKey, sfRecord.Old_Nationality);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Old_Nationality', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        if (objReader["Old_Passport_no"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Old_Passport_no = objReader["Old_Passport_no"].ToString();
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Old_Passport_no))
                                            {
                                                sfRecord.Old_Passport_no = fnDecryptSFString(strSFKey, sfRecord.Old_Passport_no);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Old_Passport_no', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        if (objReader["Old_DOB"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Old_DOB = objReader["Old_DOB"].ToString();
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Old_DOB))
                                            {
                                                sfRecord.Old_DOB = fnDecryptSFString(strSFKey, sfRecord.Old_DOB);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Old_DOB', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }
                                        if (objReader["Old_Email"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Old_Email = objReader["Old_Email"].ToString();
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Old_Email))
                                            {
                                                sfRecord.Old_Email = fnDecryptSFString(strSFKey, sfRecord.Old_Email);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Old_Email', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }


                                        // Additional_Field_1 to Additional_Field_23 are decrypted
                                        // text columns, while Additional_Date_1 to
                                        // Additional_Date_3 are parsed as dates without
                                        // decryption.
                                        if (objReader["Additional_Field_1"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Field_1 = objReader["Additional_Field_1"].ToString();

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Additional_Field_1))
                                            {
                                                sfRecord.Additional_Field_1 = fnDecryptSFString(strSFKey, sfRecord.Additional_Field_1);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Additional_Field_1', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }

                                        if (objReader["Additional_Field_2"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Field_2 = objReader["Additional_Field_2"].ToString();

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Additional_Field_2))
                                            {
                                                sfRecord.Additional_Field_2 = fnDecryptSFString(strSFKey, sfRecord.Additional_Field_2);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Additional_Field_2', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }

                                        if (objReader["Additional_Field_3"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Field_3 = objReader["Additional_Field_3"].ToString();

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Additional_Field_3))
                                            {
                                                sfRecord.Additional_Field_3 = fnDecryptSFString(strSFKey, sfRecord.Additional_Field_3);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Additional_Field_3', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }

                                        // Parsed like the SR_* dates: a value that does not parse
                                        // leaves the default and does not mark the record.
                                        if (objReader["Additional_Date_1"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Date_1 = DateTime.Parse(objReader["Additional_Date_1"].ToString());

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                        }

                                        if (objReader["Additional_Date_2"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Date_2 = DateTime.Parse(objReader["Additional_Date_2"].ToString());

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                        }

                                        if (objReader["Additional_Date_3"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Date_3 = DateTime.Parse(objReader["Additional_Date_3"].ToString());

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                        }

                                        // The additional text columns resume here after the three
                                        // dates and run through Additional_Field_23.
                                        if (objReader["Additional_Field_4"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Field_4 = objReader["Additional_Field_4"].ToString();

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Additional_Field_4))
                                            {
                                                sfRecord.Additional_Field_4 = fnDecryptSFString(strSFKey, sfRecord.Additional_Field_4);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Additional_Field_4', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }

                                        if (objReader["Additional_Field_5"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Field_5 = objReader["Additional_Field_5"].ToString();

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Additional_Field_5))
                                            {
                                                sfRecord.Additional_Field_5 = fnDecryptSFString(strSFKey, sfRecord.Additional_Field_5);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Additional_Field_5', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }

                                        if (objReader["Additional_Field_6"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Field_6 = objReader["Additional_Field_6"].ToString();

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Additional_Field_6))
                                            {
                                                sfRecord.Additional_Field_6 = fnDecryptSFString(strSFKey, sfRecord.Additional_Field_6);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Additional_Field_6', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }

                                        if (objReader["Additional_Field_7"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Field_7 = objReader["Additional_Field_7"].ToString();

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Additional_Field_7))
                                            {
                                                sfRecord.Additional_Field_7 = fnDecryptSFString(strSFKey, sfRecord.Additional_Field_7);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Additional_Field_7', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }

                                        if (objReader["Additional_Field_8"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Field_8 = objReader["Additional_Field_8"].ToString();

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Additional_Field_8))
                                            {
                                                sfRecord.Additional_Field_8 = fnDecryptSFString(strSFKey, sfRecord.Additional_Field_8);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Additional_Field_8', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }

                                        if (objReader["Additional_Field_9"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Field_9 = objReader["Additional_Field_9"].ToString();

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Additional_Field_9))
                                            {
                                                sfRecord.Additional_Field_9 = fnDecryptSFString(strSFKey, sfRecord.Additional_Field_9);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Additional_Field_9', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }

                                        if (objReader["Additional_Field_10"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Field_10 = objReader["Additional_Field_10"].ToString();

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Additional_Field_10))
                                            {
                                                sfRecord.Additional_Field_10 = fnDecryptSFString(strSFKey, sfRecord.Additional_Field_10);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Additional_Field_10', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }

                                        if (objReader["Additional_Field_11"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Field_11 = objReader["Additional_Field_11"].ToString();

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Additional_Field_11))
                                            {
                                                sfRecord.Additional_Field_11 = fnDecryptSFString(strSFKey, sfRecord.Additional_Field_11);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Additional_Field_11', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }

                                        if (objReader["Additional_Field_12"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Field_12 = objReader["Additional_Field_12"].ToString();

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Additional_Field_12))
                                            {
                                                sfRecord.Additional_Field_12 = fnDecryptSFString(strSFKey, sfRecord.Additional_Field_12);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Additional_Field_12', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }

                                        if (objReader["Additional_Field_13"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Field_13 = objReader["Additional_Field_13"].ToString();

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Additional_Field_13))
                                            {
                                                sfRecord.Additional_Field_13 = fnDecryptSFString(strSFKey, sfRecord.Additional_Field_13);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Additional_Field_13', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }

                                        if (objReader["Additional_Field_14"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Field_14 = objReader["Additional_Field_14"].ToString();

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Additional_Field_14))
                                            {
                                                sfRecord.Additional_Field_14 = fnDecryptSFString(strSFKey, sfRecord.Additional_Field_14);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Additional_Field_14', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }

                                        if (objReader["Additional_Field_15"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Field_15 = objReader["Additional_Field_15"].ToString();

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Additional_Field_15))
                                            {
                                                sfRecord.Additional_Field_15 = fnDecryptSFString(strSFKey, sfRecord.Additional_Field_15);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Additional_Field_15', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }

                                        if (objReader["Additional_Field_16"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Field_16 = objReader["Additional_Field_16"].ToString();

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Additional_Field_16))
                                            {
                                                sfRecord.Additional_Field_16 = fnDecryptSFString(strSFKey, sfRecord.Additional_Field_16);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Additional_Field_16', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }

                                        if (objReader["Additional_Field_17"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Field_17 = objReader["Additional_Field_17"].ToString();

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Additional_Field_17))
                                            {
                                                sfRecord.Additional_Field_17 = fnDecryptSFString(strSFKey, sfRecord.Additional_Field_17);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Additional_Field_17', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }

                                        if (objReader["Additional_Field_18"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Field_18 = objReader["Additional_Field_18"].ToString();

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Additional_Field_18))
                                            {
                                                sfRecord.Additional_Field_18 = fnDecryptSFString(strSFKey, sfRecord.Additional_Field_18);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Additional_Field_18', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }

                                        if (objReader["Additional_Field_19"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Field_19 = objReader["Additional_Field_19"].ToString();

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Additional_Field_19))
                                            {
                                                sfRecord.Additional_Field_19 = fnDecryptSFString(strSFKey, sfRecord.Additional_Field_19);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Additional_Field_19', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }

                                        if (objReader["Additional_Field_20"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Field_20 = objReader["Additional_Field_20"].ToString();
                                            
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Additional_Field_20))
                                            {
                                                sfRecord.Additional_Field_20 = fnDecryptSFString(strSFKey, sfRecord.Additional_Field_20);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Additional_Field_20', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }

                                        if (objReader["Additional_Field_21"] != System.DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Field_21 = objReader["Additional_Field_21"].ToString();

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Additional_Field_21))
                                            {
                                                sfRecord.Additional_Field_21 = fnDecryptSFString(strSFKey, sfRecord.Additional_Field_21);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Additional_Field_21', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }

                                        if (objReader["Additional_Field_22"] != DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Field_22 = objReader["Additional_Field_22"].ToString();

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Additional_Field_22))
                                            {
                                                sfRecord.Additional_Field_22 = fnDecryptSFString(strSFKey, sfRecord.Additional_Field_22);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Additional_Field_22', Error : " + m_strError;
                                                    continue;
                                                }
                                            }
                                        }

                                        // As the last column there is nothing left to skip. The
                                        // failure branch only marks the record, and the loop then
                                        // reads the next row.
                                        if (objReader["Additional_Field_23"] != DBNull.Value)
                                        {
                                            try
                                            {
                                                sfRecord.Additional_Field_23 = objReader["Additional_Field_23"].ToString();

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            if (!string.IsNullOrEmpty(sfRecord.Additional_Field_23))
                                            {
                                                sfRecord.Additional_Field_23 = fnDecryptSFString(strSFKey, sfRecord.Additional_Field_23);
                                                if (!string.IsNullOrEmpty(m_strError))
                                                {
                                                    sfRecord.strGalaxkeyStatus = "Error";
                                                    sfRecord.strGalaxkeyRemarks = "Failed to decrypt 'Additional_Field_23', Error : " + m_strError;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Records the row's exception and carries on. The row is
                                        // in the list if the exception came after the record was
                                        // added, and missing if it came before.
                                        m_strError = ex.Message;
                                    }

                                }//end while
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure outside the row loop, such as the connection, query or reader, lands
                // here. lstRecords keeps what it held: null if the failure came before the query
                // ran, otherwise the rows read so far.
                m_strError = ex.Message;
            }

            // A non-null list can still come with a message in Error left by its last row or last
            // decrypt call.
            return lstRecords;
        }

        /// <summary>
        /// Turns a record's XML into a Base64 buffer secured in two layers, first to the User1
        /// public key and then to the User2 public key, both taken from the cached secure
        /// configuration. It needs m_strSecureConfig to be filled by an earlier call. When the
        /// configuration, the XML or either key is missing, or any step throws, it returns an empty
        /// string and sets Error.
        /// </summary>
        public string fnSecureRecord(UBOSFRecord uboRecord)
        {
            string strResult = "";

            try
            {
                // getXML is the counterpart of the setXML call in fnRestoreRecord, so what is
                // secured here is exactly what a later restore rebuilds.
                string strXML = uboRecord.getXML();
                if (!string.IsNullOrEmpty(m_strSecureConfig) && !string.IsNullOrEmpty(strXML))
                {
                    // The cached configuration is Base64 of UTF-8 XML. Invalid Base64 throws a
                    // FormatException, and the catch turns it into an error message with an empty
                    // result.
                    byte[] bytes = Convert.FromBase64String(m_strSecureConfig);
                    string strConfigXml = Encoding.UTF8.GetString(bytes);

                    if (!string.IsNullOrEmpty(strConfigXml))
                    {
                        System.Xml.XmlDocument configDoc = new System.Xml.XmlDocument();
                        configDoc.LoadXml(strConfigXml);

                        string strPublicKeyUser1 = "";
                        string strPublicKeyUser2 = "";

                        System.Xml.XmlNode pusNodeOne = configDoc.SelectSingleNode("//public_user1");
                        if (pusNodeOne != null)
                        {
                            // Public keys are stored encrypted with the fixed CONFIG_AES key,
                            // while private keys are wrapped for configured users. Decrypt hands
                            // back the plain key through its ref argument.
                            KSecure.SymmIOS.Decrypt(pusNodeOne.InnerText, Constants.CONFIG_AES, ref strPublicKeyUser1);
                        }
                        System.Xml.XmlNode pusNodeTwo = configDoc.SelectSingleNode("//public_user2");
                        if (pusNodeTwo != null)
                        {
                            KSecure.SymmIOS.Decrypt(pusNodeTwo.InnerText, Constants.CONFIG_AES, ref strPublicKeyUser2);
                        }

                        // Both keys are required because fnSecureString always builds both layers.
                        // For example, with only public_user1 present the record is not secured
                        // and the result stays empty.
                        if (!string.IsNullOrEmpty(strPublicKeyUser1) && !string.IsNullOrEmpty(strPublicKeyUser2))
                        {
                            // 'User1', 'User2' and 'UBODATA' are literals. fnRestoreRecord
                            // restores record data with the same 'User1' and 'User2' identities,
                            // so changing them here would stop existing secured rows from
                            // restoring.
                            strResult = fnSecureString(strPublicKeyUser1, strPublicKeyUser2, strXML, "User1", "User2", "UBODATA");
                        }
                        else
                        {
                            m_strError = "Could not get encryption keys for users.";
                        }
                    }
                    else
                    {
                        m_strError = "Failed to get secure configuration.";
                    }
                }
                else
                {
                    // Tells apart the two reasons the first check failed, so Error names the input
                    // that was missing.
                    if (string.IsNullOrEmpty(m_strSecureConfig))
                    {
                        m_strError = "Secure configuration not set.";
                    }
                    else
                    {
                        m_strError = "Failed to get xml of the record";
                    }
                }
            }
            catch (Exception ex)
            {
                strResult = "";
                m_strError = ex.Message;
            }
            return strResult;
        }


        /// <summary>
        /// Secures strData for two identities by nesting. The UTF-8 bytes are secured to user one,
        /// and that output is secured again to user two, so a restore must unwrap user two first.
        /// Each GXK step returns 0 on success; on any failure the result is an empty string and
        /// Error names the level that failed. The same helper wraps private keys for the secure
        /// configuration.
        /// </summary>
        string fnSecureString(string strPublicKeyUser1, string strPublicKeyUser2, string strData, string strUserOneIdentity, string strUserTwoIdentity, string strName)
        {
            m_strError = "";

            string strSecuredBuffer = "";

            try
            {
                GXK.GXKFile objFile = new GXK.GXKFile();
                GXK.GalaxkeyUser userInfoOne = new GXK.GalaxkeyUser();
                userInfoOne.AsymmKey = strPublicKeyUser1;
                userInfoOne.EmailId = strUserOneIdentity;
                // Each layer here has exactly one user, and that user is also marked as owner.
                userInfoOne.Owner = true;

                objFile.fnAddUser(userInfoOne);

                GXK.SecuredDocument docInfo = new GXK.SecuredDocument();
                docInfo.Name = strName;
                objFile.fnAddDocument(docInfo);

                byte[] arrBytes = System.Text.Encoding.UTF8.GetBytes(strData);
                objFile.InputData = arrBytes;
                // A non-zero return is failure, and the text for Error then comes from the file
                // object's own Error property.
                if (objFile.fnSecureBuffer() == 0)
                {
                    GXK.GXKFile objFileTwo = new GXK.GXKFile();
                    GXK.GalaxkeyUser userInfoTwo = new GXK.GalaxkeyUser();
                    userInfoTwo.AsymmKey = strPublicKeyUser2;
                    userInfoTwo.EmailId = strUserTwoIdentity;
                    userInfoTwo.Owner = true;

                    objFileTwo.fnAddUser(userInfoTwo);

                    GXK.SecuredDocument docInfoTwo = new GXK.SecuredDocument();
                    docInfoTwo.Name = strName;

                    // The first layer's OutputData becomes the second layer's input, which is what
                    // makes the result two nested GXK buffers rather than one buffer with two
                    // users.
                    objFileTwo.InputData = objFile.OutputData;
                    objFileTwo.fnAddDocument(docInfoTwo);
                    if (objFileTwo.fnSecureBuffer() == 0)
                    {
                        // Base64 lets the binary buffer be stored in NVarChar columns and inside
                        // the secure_config XML.
                        strSecuredBuffer = System.Convert.ToBase64String(objFileTwo.OutputData);
                    }
                    else
                    {
                        strSecuredBuffer = "";
                        m_strError = "Failed to secure data in second level. Error : " + objFileTwo.Error;
                    }
                }
                else
                {
                    strSecuredBuffer = "";
                    m_strError = "Failed to secure data in first level. Error : " + objFile.Error;
                }

            }
            catch (Exception ex)
            {
                strSecuredBuffer = "";
                m_strError = ex.Message;
            }
            return strSecuredBuffer;
        }

        /// <summary>
        /// Uses the same two-layer scheme as fnSecureString, but for many users. The inner layer
        /// lists every configured requester and the outer layer every approver, each with the
        /// public key found under their email in dictPublicKeys. An email missing from the
        /// dictionary is skipped without error; one present with an empty key sets Error and stops
        /// the securing. fnSetUBOConfigurations_Brameza uses it to rewrap the two configuration
        /// private keys.
        /// </summary>
        string fnSecureStringForConfig(UBOconfigurations uboConfigs, Dictionary<string, string> dictPublicKeys, string strData, string strName)
        {
            m_strError = "";

            string strSecuredBuffer = "";

            try
            {
                GXK.GXKFile objFile = new GXK.GXKFile();

                for (int i = 0; i < uboConfigs.lstUBOConfig.Count; i++)
                {
                    string strEmail = uboConfigs.lstUBOConfig[i].clsObjRequester.RequesterEmail;

                    // A requester missing from the dictionary is left out silently, so that person
                    // will not be able to open the inner layer of what is secured here.
                    if (dictPublicKeys.ContainsKey(strEmail))
                    {
                        GXK.GalaxkeyUser userInfoOne = new GXK.GalaxkeyUser();
                        userInfoOne.AsymmKey = dictPublicKeys[strEmail];

                        if (!string.IsNullOrEmpty(userInfoOne.AsymmKey))
                        {
                            userInfoOne.EmailId = strEmail;
                            // Only the requester of entry 0 is flagged as owner; the other
                            // requesters are ordinary users of the same layer.
                            if (i == 0)
                            {
                                userInfoOne.Owner = true;
                            }

                            objFile.fnAddUser(userInfoOne);
                        }
                        else
                        {
                            strSecuredBuffer = "";
                            m_strError = "Could not get public key for :" + strEmail;
                        }
                    }
                }

                // Error was cleared on entry, so any text here comes from an empty key met in the
                // requester loop.
                if (string.IsNullOrEmpty(m_strError))
                {
                    GXK.SecuredDocument docInfo = new GXK.SecuredDocument();
                    docInfo.Name = strName;
                    objFile.fnAddDocument(docInfo);

                    byte[] arrBytes = System.Text.Encoding.UTF8.GetBytes(strData);
                    objFile.InputData = arrBytes;
                    if (objFile.fnSecureBuffer() == 0)
                    {
                        GXK.GXKFile objFileTwo = new GXK.GXKFile();

                        // Approvers are collected from every entry. For example, two entries with
                        // approvers {a} and {b, c} give an outer layer for a, b and c, and only a
                        // is flagged owner because it belongs to entry 0.
                        for (int k = 0; k < uboConfigs.lstUBOConfig.Count; k++)
                        {
                            UBOConfig uboConfig = uboConfigs.lstUBOConfig[k];
                            for (int j = 0; j < uboConfig.objApprover.Count; j++)
                            {
                                string strEmailTwo = uboConfig.objApprover[j].ApproverEmail;

                                // An approver email that appears in several entries is added once
                                // for each entry it appears in.
                                if (dictPublicKeys.ContainsKey(strEmailTwo))
                                {
                                    GXK.GalaxkeyUser userInfoTwo = new GXK.GalaxkeyUser();
                                    userInfoTwo.AsymmKey = dictPublicKeys[strEmailTwo];

                                    if (!string.IsNullOrEmpty(userInfoTwo.AsymmKey))
                                    {
                                        userInfoTwo.EmailId = strEmailTwo;
                                        if (k == 0)
                                        {
                                            userInfoTwo.Owner = true;
                                        }

                                        objFileTwo.fnAddUser(userInfoTwo);
                                    }
                                    else
                                    {
                                        strSecuredBuffer = "";
                                        m_strError = "Could not get public key for :" + strEmailTwo;
                                    }
                                }
                            }

                        }

                        // Checked again because an empty approver key sets Error inside the loop
                        // without stopping it.
                        if (string.IsNullOrEmpty(m_strError))
                        {
                            GXK.SecuredDocument docInfoTwo = new GXK.SecuredDocument();
                            docInfoTwo.Name = strName;

                            objFileTwo.InputData = objFile.OutputData;
                            objFileTwo.fnAddDocument(docInfoTwo);
                            if (objFileTwo.fnSecureBuffer() == 0)
                            {
                                strSecuredBuffer = System.Convert.ToBase64String(objFileTwo.OutputData);
                            }
                            else
                            {
                                strSecuredBuffer = "";
                                m_strError = "Failed to secure data in second level. Error : " + objFileTwo.Error;
                            }
                        }
                    }
                    else
                    {
                        strSecuredBuffer = "";
                        m_strError = "Failed to secure data in first level. Error : " + objFile.Error;
                    }
                }
            }
            catch (Exception ex)
            {
                strSecuredBuffer = "";
                m_strError = ex.Message;
            }
            return strSecuredBuffer;
        }

        /// <summary>
        /// Rebuilds a UBOSFRecord from a Base64 buffer made by fnSecureRecord. It first restores
        /// the configuration's two private keys from pvt_user1 and pvt_user2 with the caller's keys
        /// and identities. It then restores the record data with those keys under the fixed 'User1'
        /// and 'User2' identities. Any failure returns null and appends a numbered message to Log.
        /// </summary>
        public UBOSFRecord fnRestoreRecord(string strPrivateKeyUser1, string strPrivateKeyUser2, string strData, string strUserOneIdentity, string strUserTwoIdentity)
        {
            UBOSFRecord sfRecord = null;

            try
            {

                // The configuration is loaded only on first use; later calls reuse the cached
                // string. If no configuration row exists, confg is null, the property access
                // throws, and the method ends with the '14:' message.
                if (string.IsNullOrEmpty(m_strSecureConfig))
                {
                    UBOconfigurations confg = this.fnGetUBOConfugrations();
                    m_strSecureConfig = confg.SecureConfig;
                }


                // Every call restores both configuration keys again. fnGetDecryptedList calls this
                // once per row, so a list of n rows costs 3n two-layer restores.
                if (!string.IsNullOrEmpty(this.m_strSecureConfig))
                {
                    string strPrivateKeyUserOne = "";
                    string strPrivateKeyUserTwo = "";

                    byte[] bytes = Convert.FromBase64String(this.m_strSecureConfig);
                    string strConfigXml = Encoding.UTF8.GetString(bytes);

                    if (!string.IsNullOrEmpty(strConfigXml))
                    {
                        System.Xml.XmlDocument configDoc = new System.Xml.XmlDocument();
                        configDoc.LoadXml(strConfigXml);


                        System.Xml.XmlNode puNodeOne = configDoc.SelectSingleNode("//pvt_user1");
                        if (puNodeOne != null)
                        {
                            string strValue = puNodeOne.InnerText;
                            // The caller's two keys unlock pvt_user1. Each configuration private
                            // key is itself a two-layer buffer, so the same fnRestoreString serves
                            // for keys and for record data.
                            strPrivateKeyUserOne = this.fnRestoreString(strPrivateKeyUser1, strPrivateKeyUser2, strValue, strUserOneIdentity, strUserTwoIdentity);
                        }
                        System.Xml.XmlNode puNodeTwo = configDoc.SelectSingleNode("//pvt_user2");
                        if (puNodeTwo != null)
                        {
                            string strValue = puNodeTwo.InnerText;
                            strPrivateKeyUserTwo = this.fnRestoreString(strPrivateKeyUser1, strPrivateKeyUser2, strValue, strUserOneIdentity, strUserTwoIdentity);
                        }

                        // The restored configuration keys open the record under the literal
                        // identities fnSecureRecord used. If either key restore failed, its empty
                        // string reaches here and this restore fails as well.
                        string strXML = this.fnRestoreString(strPrivateKeyUserOne, strPrivateKeyUserTwo, strData, "User1", "User2");

                        if (!string.IsNullOrEmpty(strXML))
                        {
                            sfRecord = new UBOSFRecord();
                            sfRecord.setXML(strXML);
                        }
                        else
                        {
                            // Error here is the message from the last fnRestoreString, which
                            // clears it on entry. The numeric prefix lets the Log trace show which
                            // step stopped.
                            this.m_strError = "11: Failed to restore data, error : " + m_strError;
                            this.m_strLog += " " + m_strError;
                        }
                    }
                    else
                    {
                        this.m_strError = "12: Failed to get keys xml.";
                        this.m_strLog += " " + m_strError;

                    }
                }
                else
                {
                    this.m_strError = "13: Failed to get secure configuration.";
                    this.m_strLog += " " + m_strError;
                }
            }
            catch (Exception ex)
            {
                m_strError = "14: Exception in restoring record. Excp : " + ex.Message;
                this.m_strLog += " " + m_strError;

            }
            return sfRecord;
        }

        /// <summary>
        /// Reverses fnSecureString. The outer buffer is loaded, its user list is scanned for either
        /// identity ignoring case to choose the matching private key, and the buffer is restored.
        /// The output is then loaded and restored the same way, and the inner bytes are decoded as
        /// UTF-8. An empty string with Error set means a level could not be loaded or restored, or
        /// no listed user matched.
        /// </summary>
        string fnRestoreString(string strPrivateKeyUser1, string strPrivateKeyUser2, string strData, string strUserOneIdentity, string strUserTwoIdentity)
        {
            m_strError = "";
            string strRestoredData = "";
            try
            {
                GXK.GXKFile objFile = new GXK.GXKFile();
                // strData must be Base64; anything else throws a FormatException, which the catch
                // turns into an empty result.
                byte[] arrData = System.Convert.FromBase64String(strData);
                objFile.InputData = arrData;

                if (objFile.fnLoadGXKFromBuffer() == 0)
                {
                    string strPrivKey = "";
                    string strIdentity = "";
                    // When both identities are listed, the later user in the list decides which
                    // key is used. Layers built by fnSecureString list a single user each.
                    for (int i = 0; i < objFile.Users.Count; i++)
                    {
                        GXK.GalaxkeyUser user = objFile.Users[i] as GXK.GalaxkeyUser;
                        if (user.EmailId.Equals(strUserOneIdentity, StringComparison.OrdinalIgnoreCase))
                        {
                            strPrivKey = strPrivateKeyUser1;
                            strIdentity = strUserOneIdentity;
                        }
                        else if (user.EmailId.Equals(strUserTwoIdentity, StringComparison.OrdinalIgnoreCase))
                        {
                            strPrivKey = strPrivateKeyUser2;
                            strIdentity = strUserTwoIdentity;
                        }
                    }
                    if (!string.IsNullOrEmpty(strPrivKey) && !string.IsNullOrEmpty(strIdentity))
                    {
                        if (objFile.fnRestoreFromBuffer(strIdentity, strPrivKey) == 0)
                        {

                            GXK.GXKFile objFileTwo = new GXK.GXKFile();
                            objFileTwo.InputData = objFile.OutputData;
                            // The first restore yields the inner GXK buffer, not the data, so that
                            // buffer has to be loaded and restored again.
                            if (objFileTwo.fnLoadGXKFromBuffer() == 0)
                            {
                                strPrivKey = "";
                                strIdentity = "";
                                // The inner layer is matched separately, so the outer and inner
                                // layers may belong to either identity in either order.
                                for (int i = 0; i < objFileTwo.Users.Count; i++)
                                {
                                    GXK.GalaxkeyUser user = objFileTwo.Users[i] as GXK.GalaxkeyUser;
                                    if (user.EmailId.Equals(strUserOneIdentity, StringComparison.OrdinalIgnoreCase))
                                    {
                                        strPrivKey = strPrivateKeyUser1;
                                        strIdentity = strUserOneIdentity;
                                    }
                                    else if (user.EmailId.Equals(strUserTwoIdentity, StringComparison.OrdinalIgnoreCase))
                                    {
                                        strPrivKey = strPrivateKeyUser2;
                                        strIdentity = strUserTwoIdentity;
                                    }
                                }
                                if (objFileTwo.fnRestoreFromBuffer(strIdentity, strPrivKey) == 0)
                                {
                                    strRestoredData = System.Text.Encoding.UTF8.GetString(objFileTwo.OutputData);

                                }
                                else
                                {
                                    strRestoredData = "";
                                    m_strError = "Failed to restore data inner, error : " + objFileTwo.Error;
                                }
                            }
                        }
                        else
                        {
                            strRestoredData = "";
                            m_strError = "Failed to restore data, error : " + objFile.Error;
                        }
                    }
                    else
                    {
                        strRestoredData = "";
                        m_strError = "No private key or identity found for decrypting.";
                    }
                }
                else
                {
                    strRestoredData = "";
                    m_strError = "Failed to restore data, error : " + objFile.Error;
                }
            }
            catch (Exception ex)
            {
                strRestoredData = "";
                m_strError = ex.Message;
            }

            return strRestoredData;
        }
        /// <summary>
        /// Variant of fnRestoreString for several user-two candidates. strUserTwoIdentity is a
        /// comma-separated list and strPrivateKeyUser2 a list of keys, and every key is tried with
        /// every identity until both layers restore, at which point the text is returned at once.
        /// Only the first user listed in each layer is compared. If nothing works, the result is
        /// empty and Error keeps the message from the last attempt.
        /// </summary>
        string fnRestoreString_New(string strPrivateKeyUser1, List<string> strPrivateKeyUser2, string strData, string strUserOneIdentity, string strUserTwoIdentity)
        {
            m_strError = "";
            string strRestoredData = "";
            try
            {
                GXK.GXKFile objFile = new GXK.GXKFile();
                byte[] arrData = System.Convert.FromBase64String(strData);
                objFile.InputData = arrData;

                if (objFile.fnLoadGXKFromBuffer() == 0)
                {
                    string strPrivKey = "";
                    string strIdentity = "";
                    GXK.GalaxkeyUser user = objFile.Users[0] as GXK.GalaxkeyUser;
                    // For example, two keys and identities 'a,b' give four attempts in this order:
                    // key one with a, key one with b, key two with a, key two with b.
                    foreach (var key in strPrivateKeyUser2)
                    {
                        // The parts are not trimmed, so 'a, b' yields ' b' with a leading space,
                        // which does not equal a stored 'b'.
                        string[] strUserTwoIdentityArray = strUserTwoIdentity.Split(',');
                        foreach (string itemTwo in strUserTwoIdentityArray)
                        {
                            strPrivKey = key;
                            // A match on user one replaces the candidate key with
                            // strPrivateKeyUser1; a match on the candidate identity keeps the
                            // candidate key.
                            if (user.EmailId.Equals(strUserOneIdentity, StringComparison.OrdinalIgnoreCase))
                            {
                                strPrivKey = strPrivateKeyUser1;
                                strIdentity = strUserOneIdentity;
                            }
                            else if (user.EmailId.Equals(itemTwo, StringComparison.OrdinalIgnoreCase))
                            {
                                strIdentity = itemTwo;
                            }
                            if (strPrivateKeyUser2 != null && !string.IsNullOrEmpty(strIdentity))
                            {
                                if (objFile.fnRestoreFromBuffer(strIdentity, strPrivKey) == 0)
                                {
                                    GXK.GXKFile objFileTwo = new GXK.GXKFile();
                                    objFileTwo.InputData = objFile.OutputData;
                                    if (objFileTwo.fnLoadGXKFromBuffer() == 0)
                                    {
                                        strPrivKey = "";
                                        strIdentity = "";
                                        user = objFileTwo.Users[0] as GXK.GalaxkeyUser;
                                        if (user.EmailId.Equals(strUserOneIdentity, StringComparison.OrdinalIgnoreCase))
                                        {
                                            strPrivKey = strPrivateKeyUser1;
                                            strIdentity = strUserOneIdentity;
                                        }
                                        else if (user.EmailId.Equals(itemTwo, StringComparison.OrdinalIgnoreCase))
                                        {
                                            strIdentity = itemTwo;
                                        }
                                        if (objFileTwo.fnRestoreFromBuffer(strIdentity, strPrivKey) == 0)
                                        {
                                            strRestoredData = System.Text.Encoding.UTF8.GetString(objFileTwo.OutputData);
                                            // Returns from inside both loops on the first
                                            // combination that restores both layers.
                                            return strRestoredData;
                                        }
                                        else
                                        {
                                            strRestoredData = "";
                                            m_strError = "Failed to restore data inner, error : " + objFileTwo.Error;
                                        }
                                    }
                                }
                                else
                                {
                                    strRestoredData = "";
                                    m_strError = "Failed to restore data, error : " + objFile.Error;
                                }
                            }
                            else
                            {
                                strRestoredData = "";
                                m_strError = "No private key or identity found for decrypting.";
                            }
                        }
                    }
                }
                else
                {
                    strRestoredData = "";
                    m_strError = "Failed to restore data, error : " + objFile.Error;
                }
            }
            catch (Exception ex)
            {
                strRestoredData = "";
                m_strError = ex.Message;
            }

            return strRestoredData;
        }



        /// <summary>
        /// Finishes one record. When secData carries an id and a secured buffer, it is inserted
        /// into ubo_secured_data and uboData is marked 'Processed', or 'Error' with the exception
        /// text if the insert throws. The source row in ubo_data is then updated by Id with
        /// uboData's status and remarks, plus Galax_key_id when secData is given. The result is
        /// false only when the source update, or something outside the insert, throws.
        /// </summary>
        public bool fnUpdateSecuredRecordsInDB(UBOSecuredData secData, UBOSFRecord uboData)
        {
            m_strError = "";
            bool bResult = true;
            try
            {
                string strConnectionString = "";

                // A null secData skips the insert, so a record already marked 'Error' by
                // fnGetUnprocessedRecrods only has its status and remark written back.
                if (secData != null)
                {
                    strConnectionString = this.m_strSecuredDBConnectionString;

                    if (strConnectionString == null || strConnectionString.Length == 0)
                    {
                        m_strError = "No connection string provided.";
                    }
                    try
                    {
                        // With an empty id or buffer nothing is inserted and uboData's status is
                        // left as it came in, which the source update below then writes.
                        if (!string.IsNullOrEmpty(secData.GalaxkeyID) && !string.IsNullOrEmpty(secData.SecuredData))
                        {
                            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                            {
                                connection.Open();
                                using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand())
                                {
                                    string strQuery = "insert into ubo_secured_data (Name,GalaxkeyID,SFID,SecuredData,LastModified) values(@name,@galaxkeyid,@sfid,@secureddata,@lm)";
                                    objCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar).Value = secData.Name;
                                    objCommand.Parameters.Add("@galaxkeyid", System.Data.SqlDbType.NVarChar).Value = secData.GalaxkeyID;
                                    objCommand.Parameters.Add("@sfid", System.Data.SqlDbType.NVarChar).Value = secData.SFID;
                                    objCommand.Parameters.Add("@secureddata", System.Data.SqlDbType.NVarChar).Value = secData.SecuredData;
                                    // LastModified is local server time from DateTime.Now, while
                                    // fnAddAudit stamps ubo_audit with UTC.
                                    objCommand.Parameters.Add("@lm", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                                    objCommand.CommandText = strQuery;
                                    objCommand.Connection = connection;
                                    objCommand.ExecuteNonQuery();

                                    // Set only after ExecuteNonQuery returns, so 'Processed' means
                                    // the insert completed.
                                    uboData.strGalaxkeyRemarks = "";
                                    uboData.strGalaxkeyStatus = "Processed";
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed insert does not make the method return false. The error reaches
                        // the source row through the status and remarks written below.
                        uboData.strGalaxkeyRemarks = ex.Message;
                        uboData.strGalaxkeyStatus = "Error";
                    }
                }


                string strConnectionStringTwo = "";


                strConnectionStringTwo = this.m_strSourceConnectionString;

                if (strConnectionStringTwo == null || strConnectionStringTwo.Length == 0)
                {
                    m_strError = "No connection string provided.";
                }
                try
                {
                    using (System.Data.SqlClient.SqlConnection connectionTwo = new System.Data.SqlClient.SqlConnection(strConnectionStringTwo))
                    {
                        connectionTwo.Open();
                        using (System.Data.SqlClient.SqlCommand objCommandTwo = new System.Data.SqlClient.SqlCommand())
                        {

                            // strId comes from the Id column read in fnGetUnprocessedRecrods. A
                            // non-numeric value throws here, so the source row is not updated and
                            // the method returns false.
                            long nId = Convert.ToInt64(uboData.strId);

                            string strQueryTwo = "UPDATE ubo_data SET Galax_key_id = @galaxkeyid, galaxyremarks = @remark , galaxystatus = @status,Last_modified_datetime = @lm,last_modified_by = 'Galaxkey' Where Id = @id";
                            // There are two forms of the UPDATE, and the @galaxkeyid parameter is
                            // added only when the form that uses it is chosen.
                            if (secData == null)
                            {
                                strQueryTwo = "UPDATE ubo_data SET galaxyremarks = @remark , galaxystatus = @status,Last_modified_datetime = @lm,last_modified_by = 'Galaxkey' Where Id = @id";
                            }
                            else
                            {
                                objCommandTwo.Parameters.Add("@galaxkeyid", System.Data.SqlDbType.NVarChar).Value = secData.GalaxkeyID;
                            }

                            objCommandTwo.Parameters.Add("@remark", System.Data.SqlDbType.NVarChar).Value = uboData.strGalaxkeyRemarks;
                            objCommandTwo.Parameters.Add("@status", System.Data.SqlDbType.NVarChar).Value = uboData.strGalaxkeyStatus;
                            objCommandTwo.Parameters.Add("@id", System.Data.SqlDbType.BigInt).Value = nId;
                            objCommandTwo.Parameters.Add("@lm", System.Data.SqlDbType.DateTime).Value = DateTime.Now;

                            objCommandTwo.CommandText = strQueryTwo;
                            objCommandTwo.Connection = connectionTwo;
                            objCommandTwo.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception ex)
                {
                    bResult = false;
                    m_strError = ex.Message;
                }
            }
            catch (Exception ex)
            {
                bResult = false;
                m_strError = ex.Message;
            }
            return bResult;
        }


        /// <summary>
        /// Counts the rows in ubo_secured_data and returns 0 with Error set when the query fails.
        /// Error is not cleared on entry, so a caller has to clear it to tell a genuine zero from a
        /// failure.
        /// </summary>
        public int fnGetEncryptedRecordCount()
        {
            int nCount = 0;
            try
            {
                string strConnectionString = "";
                strConnectionString = this.m_strSecuredDBConnectionString;

                if (strConnectionString == null || strConnectionString.Length == 0)
                {
                    m_strError = "No connection string provided.";
                }

                using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                {
                    connection.Open();

                    string strQuery = "";
                    using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand())
                    {
                        strQuery = "select Count(*) from ubo_secured_data";
                        objCommand.CommandText = strQuery;
                        objCommand.Connection = connection;

                        using (System.Data.SqlClient.SqlDataReader objReader = objCommand.ExecuteReader())
                        {
                            if (objReader != null)
                            {
                                if (objReader.Read())
                                {
                                    // COUNT(*) comes back as a SQL int, which is why the direct
                                    // cast to int works here.
                                    nCount = (int)objReader[0];
                                }
                            }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                m_strError = ex.Message;
            }

            return nCount;
        }

        /// <summary>
        /// Builds an XML snippet with today's counts from ubo_data, where 'today' compares the date
        /// part of SR_Last_Modified with the database server's current date. Returns an empty
        /// string on failure.
        /// </summary>
        public string fnGetCountForDailyReport()
        {
            string strDailyXml = string.Empty;
            try
            {
                string strConnectionString = "";
                strConnectionString = this.m_strSourceConnectionString;

                if (strConnectionString == null || strConnectionString.Length == 0)
                {
                    m_strError = "No connection string provided.";
                }

                using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                {
                    connection.Open();

                    // The counts start as '0', so a NULL column still puts a number in the XML.
                    string ProcessedRecords = "0";
                    string AllRecords = "0";
                    string ErrorRecords = "0";
                    string InsertedRecords = "0";
                    // Style 102 renders a date as yyyy.mm.dd and varchar(10) keeps exactly those
                    // ten characters, so the time part is dropped and any two times on the same
                    // day compare equal. Rows with a NULL SR_Last_Modified are never counted.
                    using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand("select count(*) as total_records, "
                                                                                                           + "(SELECT Count(*) FROM UBO_data WHERE galaxystatus = 'Error' and convert(varchar(10), SR_Last_Modified, 102) = (Convert(varchar(10), GetDate(), 102))) as error_records, "
                                                                                                           + "(SELECT Count(*) FROM UBO_data WHERE galaxystatus = 'Processed' and convert(varchar(10), SR_Last_Modified, 102) = (Convert(varchar(10), GetDate(), 102))) as processed_records, "
                                                                                                           + "(SELECT Count(*) FROM UBO_data WHERE galaxystatus = 'Inserted' and convert(varchar(10), SR_Last_Modified, 102) = (Convert(varchar(10), GetDate(), 102))) as inserted_records "
                                                                                                           + "FROM UBO_data "
                                                                                                           + "WHERE convert(varchar(10), SR_Last_Modified, 102) = (Convert(varchar(10), GetDate(), 102))", connection))
                    {
                        using (System.Data.SqlClient.SqlDataReader objReader = objCommand.ExecuteReader())
                        {
                            if (objReader != null)
                            {
                                if (objReader.Read())
                                {
                                    if (objReader["total_records"] != System.DBNull.Value)
                                    {
                                        AllRecords = objReader["total_records"].ToString();
                                    }
                                    if (objReader["error_records"] != System.DBNull.Value)
                                    {
                                        ErrorRecords = objReader["error_records"].ToString();
                                    }
                                    if (objReader["processed_records"] != System.DBNull.Value)
                                    {
                                        ProcessedRecords = objReader["processed_records"].ToString();
                                    }
                                    if (objReader["inserted_records"] != System.DBNull.Value)
                                    {
                                        InsertedRecords = objReader["inserted_records"].ToString();
                                    }

                                }

                                // An aggregate query always returns one row. For example, 7 rows
                                // today, of which 2 are errors and 5 processed, give
                                // <gwp><parameters><total_records>7</total_records><error_records>2</error_records><processed_records>5</processed_records><inserted_records>0</inserted_records></parameters></gwp>.
                                strDailyXml = "<gwp><parameters>" + "<total_records>" + AllRecords + "</total_records>"
                                                                   + "<error_records>" + ErrorRecords + "</error_records>"
                                                                   + "<processed_records>" + ProcessedRecords + "</processed_records>"
                                                                   + "<inserted_records>" + InsertedRecords + "</inserted_records>"
                                                                   + "</parameters></gwp>";
                            }
                            else
                            {
                                strDailyXml = "";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_strError = ex.Message;
                strDailyXml = "";
            }

            return strDailyXml;
        }

        /// <summary>
        /// Restores every row of ubo_secured_data, newest Id first, and returns those that pass the
        /// optional Base64 JSON filter, along with a comma-separated list of their secured-row Ids.
        /// nTotalRecordCount is the table's row count, or the number returned when bFilterProvided
        /// is true. Rows that fail to restore are left out.
        /// </summary>
        public List<UBOSFRecord> fnGetDecryptedList(string strPrivateKeyUser1, string strPrivateKeyUser2, string strUserOneIdentity, string strUserTwoIdentity, string strLength, int nStartLength, int nNumRecords, bool bFilterProvided, out int nTotalRecordCount, out string strEncRecordIDs, string strFilterJSON = "")
        {
            List<UBOSFRecord> lstRecords = new List<UBOSFRecord>();
            List<UBOSFRecord> lstAdminRecodrsRemoved = new List<UBOSFRecord>();
            string strEncIDs = ""; //this contains ID of the encrypted data records in the database which correspond to the records in lstRecords
            nTotalRecordCount = 0;

            try
            {
                // Log is reset here and then receives a line per record, per filter check and per
                // field compared.
                m_strLog = "";

                string strConnectionString = "";
                strConnectionString = this.m_strSecuredDBConnectionString;

                if (strConnectionString == null || strConnectionString.Length == 0)
                {
                    m_strError = "No connection string provided.";
                }

                using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                {
                    connection.Open();

                    string strQuery = "";
                    m_strLog = "Connecting to DB ";
                    using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand())
                    {
                        // The count is taken before the rows are read, so it includes rows that
                        // later fail to restore.
                        strQuery = "select count(id) from ubo_secured_data;";
                        objCommand.CommandText = strQuery;
                        objCommand.Connection = connection;
                        using (System.Data.SqlClient.SqlDataReader objReader = objCommand.ExecuteReader())
                        {
                            if (objReader != null)
                            {
                                while (objReader.Read())
                                {
                                    nTotalRecordCount = Convert.ToInt32(objReader[0]);
                                }
                            }
                        }

                        // Every row is read and restored; the query has no paging, so the cost
                        // grows with the table.
                        strQuery = "select * from ubo_secured_data order by Id desc";

                        objCommand.CommandText = strQuery;
                        objCommand.Connection = connection;
                        m_strLog += "\r\nExecuting query : " + strQuery;
                        using (System.Data.SqlClient.SqlDataReader objReader = objCommand.ExecuteReader())
                        {
                            if (objReader != null)
                            {
                                while (objReader.Read())
                                {
                                    m_strLog += "\r\nReading record";
                                    UBOSecuredData uboSecData = new UBOSecuredData();
                                    uboSecData.Name = objReader["Name"].ToString();
                                    uboSecData.GalaxkeyID = objReader["GalaxkeyID"].ToString();
                                    uboSecData.SFID = objReader["SFID"].ToString();
                                    // ToString turns NULL text columns into empty strings. The Id
                                    // cast needs a bigint column, and both it and GetDateTime
                                    // throw on NULL, which ends the whole read in the outer catch
                                    // with the records gathered so far.
                                    uboSecData.Id = (long)objReader["Id"];
                                    uboSecData.SecuredData = objReader["SecuredData"].ToString();
                                    uboSecData.LastModified = objReader.GetDateTime(objReader.GetOrdinal("LastModified"));

                                    m_strLog += "\r\nDecrypting record, Id = " + uboSecData.Id.ToString();
                                    // The first call may load the configuration; later calls reuse
                                    // the cached secure configuration.
                                    UBOSFRecord uboRecord = this.fnRestoreRecord(strPrivateKeyUser1, strPrivateKeyUser2, uboSecData.SecuredData, strUserOneIdentity, strUserTwoIdentity);
                                    if (uboRecord != null)
                                    {
                                        m_strLog += "\r\nRecord decrypted, Id = " + uboSecData.Id.ToString();
                                        uboRecord.strGalaxkeyID = uboSecData.GalaxkeyID;
                                        uboRecord.strEncryptedRecordID = uboSecData.Id.ToString();
                                        // The restored record's modified date is replaced by the
                                        // secured row's LastModified. The row Id is kept so the
                                        // same rows can be requested again through
                                        // fnGetDecryptedListForExport.
                                        uboRecord.dtModifiedOn = uboSecData.LastModified;

                                        m_strLog += "\r\nApplying filter";
                                        if (string.IsNullOrEmpty(strFilterJSON))
                                        {
                                            if (!string.IsNullOrEmpty(uboRecord.strEncryptedRecordID))
                                            {
                                                // Ids are appended in the same order records are
                                                // added, so strEncRecordIDs lines up with the
                                                // returned list.
                                                strEncIDs = strEncIDs + uboRecord.strEncryptedRecordID + ",";
                                            }
                                            lstRecords.Add(uboRecord);
                                        }
                                        else
                                        {
                                            bool bAdded = false;
                                            if (fnCheckRecordForFilter(uboRecord, strFilterJSON))
                                            {
                                                if (!string.IsNullOrEmpty(uboRecord.strEncryptedRecordID))
                                                {
                                                    strEncIDs = strEncIDs + uboRecord.strEncryptedRecordID + ",";
                                                }
                                                lstRecords.Add(uboRecord);
                                                bAdded = true;
                                            }

                                            // A record whose status reads 'RemoveAll' once spaces
                                            // are removed (ignoring case), and which the filter
                                            // rejected, is set aside rather than dropped.
                                            if (uboRecord.strUBOStatus.Replace(" ", "").Equals("RemoveAll", StringComparison.OrdinalIgnoreCase)
                                                    && !bAdded)
                                            {
                                                lstAdminRecodrsRemoved.Add(uboRecord);
                                            }
                                        }
                                    }

                                }

                                // A set-aside record is added back when a kept record shares its
                                // non-empty registration number. For example, if the filter keeps
                                // a record with number 'R1', a 'RemoveAll' record with number 'R1'
                                // is returned too, appended after the matched ones.
                                foreach (UBOSFRecord uboSFRecord in lstAdminRecodrsRemoved)
                                {
                                    int recordRemain = lstRecords.Where(x => x.strCompanyRegistrationNo == uboSFRecord.strCompanyRegistrationNo).Count();
                                    if (recordRemain > 0 && !string.IsNullOrEmpty(uboSFRecord.strCompanyRegistrationNo))
                                    {
                                        if (!string.IsNullOrEmpty(uboSFRecord.strEncryptedRecordID))
                                        {
                                            strEncIDs = strEncIDs + uboSFRecord.strEncryptedRecordID + ",";
                                        }
                                        lstRecords.Add(uboSFRecord);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_strError = "Exception in fnGetDecryptedList :" + ex.Message;
            }

            // With a filter, the total becomes the number of records returned rather than the
            // table count.
            if (bFilterProvided)
            {
                nTotalRecordCount = lstRecords.Count;
            }

            // For example, Ids 12 and 9 give '12,9,' during the loop, which becomes '12,9'.
            strEncIDs = strEncIDs.TrimEnd(',');
            strEncRecordIDs = strEncIDs;
            return lstRecords;
        }

        /// <summary>
        /// Decides whether a restored record passes a Base64-encoded JSON filter shaped as shown
        /// below. Terms are read left to right: an 'AND' term that fails, or that follows a failed
        /// term, rejects the record at once, while an 'OR' term can only make the result true. An
        /// empty searchdata array passes every record. A missing or non-array searchdata, bad
        /// Base64 or bad JSON rejects it.
        /// </summary>
        bool fnCheckRecordForFilter(UBOSFRecord sfRecord, string strFilterJSON)
        {
            bool bResult = false;
            try
            {
                //json obj should be like  { "searchdata" : [ {"bool": "AND", "field": "GivenName" , "data" : "asdasdas" } , {"bool": "OR", "field": "FamilyName" ,"data" : "asdasd" }]}
                string strJSON = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(strFilterJSON));
                if (!string.IsNullOrEmpty(strJSON))
                {
                    m_strLog = m_strLog + "\r\nChecking if filter is satisfied by this record, filter = " + strJSON;
                    Newtonsoft.Json.Linq.JToken json = Newtonsoft.Json.Linq.JObject.Parse(strJSON);
                    if (json != null && json["searchdata"] != null)
                    {
                        Newtonsoft.Json.Linq.JArray arr = json["searchdata"] as Newtonsoft.Json.Linq.JArray;
                        if (arr != null)
                        {
                            if (arr.Count > 0)
                            {
                                // bResOfTree starts false and only becomes true on a match; a
                                // later failed 'OR' term leaves it true.
                                bool bResOfTree = false;

                                // For example, [AND GivenName 'ann', OR FamilyName 'lee'] on a
                                // record whose given name contains 'ann' and whose family name
                                // lacks 'lee': term 0 matches and sets true, term 1 fails but is
                                // OR, so the record passes. If term 0 fails, being AND it rejects
                                // at once.
                                for (int i = 0; i < arr.Count; i++)
                                {
                                    Newtonsoft.Json.Linq.JToken tempTokenOne = arr[i];
                                    string strOperator = "";
                                    string strField = "";
                                    string strValue = "";

                                    if (tempTokenOne != null)
                                    {
                                        if (tempTokenOne["bool"] != null)
                                        {
                                            strOperator = tempTokenOne["bool"].ToString();
                                        }
                                        if (tempTokenOne["field"] != null)
                                        {
                                            strField = tempTokenOne["field"].ToString();
                                            strField = strField.Trim();
                                        }
                                        if (tempTokenOne["data"] != null)
                                        {
                                            strValue = tempTokenOne["data"].ToString();
                                            strValue = strValue.Trim();
                                        }
                                        if (!string.IsNullOrEmpty(strOperator))
                                        {
                                            if (strOperator.Equals("AND", StringComparison.OrdinalIgnoreCase))
                                            {
                                                // An 'AND' after a failed term stops at once. At
                                                // index 0 this check is skipped because no term has
                                                // been tested yet.
                                                if (!bResOfTree && i > 0)
                                                {
                                                    bResOfTree = false;
                                                    bResult = false;
                                                    break;
                                                }
                                            }
                                            else if (strOperator.Equals("OR", StringComparison.OrdinalIgnoreCase))
                                            {
                                            }
                                        }

                                        // A term without a 'bool' key still runs its match. It
                                        // cannot reject the record, only set the result to true.
                                        bool bResofRecord = this.fnMatchRecord(sfRecord, strField, strValue);
                                        if (bResofRecord)
                                        {
                                            bResOfTree = bResofRecord;
                                        }
                                        else
                                        {
                                            if (!string.IsNullOrEmpty(strOperator))
                                            {
                                                if (strOperator.Equals("AND", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    bResOfTree = false;
                                                    bResult = false;
                                                    break;
                                                }
                                                else if (strOperator.Equals("OR", StringComparison.OrdinalIgnoreCase))
                                                {
                                                }
                                            }
                                        }

                                    }
                                }
                                bResult = bResOfTree;
                            }
                            else
                            {
                                bResult = true;
                            }
                        }
                    }
                    else
                    {
                        m_strLog += "\r\nFailed to parse Json";
                    }
                }
            }
            catch (Exception ex)
            {
                m_strError = "Exception in checkrecordForFilter :" + ex.Message;
            }
            return bResult;
        }

        /// <summary>
        /// Tests one filter term. The field name picks a record property by exact, case-sensitive
        /// name, and the value matches when it occurs anywhere in that property, ignoring case;
        /// Gender alone needs the whole value to be equal. An empty value matches any non-null
        /// property, because IndexOf finds the empty string at position 0. An unknown field never
        /// matches, and a null property throws, counting as no match with Error set.
        /// </summary>
        bool fnMatchRecord(UBOSFRecord sfRecord, string strField, string strValue)
        {
            bool bResult = false;
            try
            {
                switch (strField)
                {
                    case "GivenName":
                        if (sfRecord.strGivenName.IndexOf(strValue, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            bResult = true;
                        }
                        break;
                    case "FamilyName":
                        if (sfRecord.strFamilyName.IndexOf(strValue, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            bResult = true;
                        }
                        break;
                    case "EntityName":
                        if (sfRecord.strEntity_Name.IndexOf(strValue, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            bResult = true;
                        }
                        break;
                    case "EntityBPNumber":
                        if (sfRecord.strCompanyBP.IndexOf(strValue, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            bResult = true;
                        }
                        break;
                    case "BCEntity":
                        if (sfRecord.strBCEntity.IndexOf(strValue, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            bResult = true;
                        }
                        break;
                    // The key to send in the filter JSON is 'EmailAddreess' exactly as written
                    // here; any other spelling falls to the default case.
                    case "EmailAddreess":
                        if (sfRecord.strEmailAddress.IndexOf(strValue, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            bResult = true;
                        }
                        break;
                    case "EntityType":
                        if (sfRecord.strEntity_type.IndexOf(strValue, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            bResult = true;
                        }
                        break;
                    case "RegistrationNumber":
                        if (sfRecord.strCompanyRegistrationNo.IndexOf(strValue, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            bResult = true;
                        }
                        break;
                    case "ServiceRequestNumber":
                        if (sfRecord.strServiceRequestNo.IndexOf(strValue, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            bResult = true;
                        }
                        break;
                    case "UBOType":
                        if (sfRecord.strType.IndexOf(strValue, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            bResult = true;
                        }
                        break;
                    case "Gender":
                        // strValue is the receiver here, so a null record gender is passed as the
                        // argument rather than dereferenced, and it simply fails to match.
                        if (strValue.Equals(sfRecord.strGender, StringComparison.OrdinalIgnoreCase))
                        {
                            bResult = true;
                        }
                        break;

                    case "PlaceOfRegistration":
                        if (sfRecord.strPlaceOfRegistration.IndexOf(strValue, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            bResult = true;
                        }
                        break;
                    case "Passport":
                        if (sfRecord.strPassportNo.IndexOf(strValue, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            bResult = true;
                        }
                        break;
                    case "Nationality":
                        if (sfRecord.strNationality.IndexOf(strValue, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            bResult = true;
                        }
                        break;
                    case "PhoneNumber":
                        if (sfRecord.strPhone.IndexOf(strValue, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            bResult = true;
                        }
                        break;
                    case "Postcode":
                        if (sfRecord.strPostCode.IndexOf(strValue, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            bResult = true;
                        }
                        break;
                    case "Emirates":
                        if (sfRecord.strEmiratesStateProvince.IndexOf(strValue, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            bResult = true;
                        }
                        break;
                    case "City":
                        if (sfRecord.strCityTown.IndexOf(strValue, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            bResult = true;
                        }
                        break;
                    // Field names are not trimmed of case differences: 'givenname' in lower case
                    // lands here and never matches.
                    default:
                        bResult = false;
                        break;

                }


            }
            catch (Exception ex)
            {
                m_strError = "Exception in fnMatchREcord :" + ex.Message + ", Field : " + strField + ", Value : " + strValue + ", Record SFId: " + sfRecord.strSFID;
            }
            finally
            {
                // Runs whether or not the comparison threw, so every term tested leaves one trace
                // line in Log with the record's SFID and the outcome.
                m_strLog = m_strLog + "\r\nField : " + strField + ", Value : " + strValue + ", Record SFId: " + sfRecord.strSFID + " Result : " + bResult.ToString();
            }
            return bResult;
        }

        /// <summary>
        /// Restores the secured rows whose Ids are listed in strIds, the comma-separated form
        /// fnGetDecryptedList produces, or every row when strIds is empty, newest first. Each Id
        /// becomes its own BigInt parameter. A non-numeric Id, or any database or restore
        /// exception, ends the read with whatever was collected, and this method adds no message of
        /// its own.
        /// </summary>
        public List<UBOSFRecord> fnGetDecryptedListForExport(string strPrivateKeyUser1, string strPrivateKeyUser2, string strUserOneIdentity, string strUserTwoIdentity, string strIds)
        {
            List<UBOSFRecord> lstRecords = new List<UBOSFRecord>();

            try
            {
                string strConnectionString = "";
                strConnectionString = this.m_strSecuredDBConnectionString;

                if (strConnectionString == null || strConnectionString.Length == 0)
                {
                    m_strError = "No connection string provided.";
                }

                using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                {
                    connection.Open();

                    string strQuery = "";
                    using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand())
                    {

                        if (!string.IsNullOrEmpty(strIds))
                        {
                            // For example, '12,9,' becomes '12,9', giving the text 'Id in
                            // (@id0,@id1)' with @id0 = 12 and @id1 = 9.
                            strIds = strIds.TrimEnd(',');
                            string[] arrIds = strIds.Split(',');
                            List<string> lstIdParams = new List<string>();
                            for (int i = 0; i < arrIds.Length; i++)
                            {
                                string strParamName = "@id" + i.ToString();
                                lstIdParams.Add(strParamName);
                                // Trim allows spaces after commas. A value Convert.ToInt64 cannot
                                // parse throws before the query runs, so nothing is returned.
                                objCommand.Parameters.Add(strParamName, System.Data.SqlDbType.BigInt).Value = Convert.ToInt64(arrIds[i].Trim());
                            }
                            strQuery = "select  * from ubo_secured_data where Id in (" + string.Join(",", lstIdParams) + ") order by Id desc";
                        }
                        else
                        {
                            strQuery = "select  * from ubo_secured_data order by Id desc";
                        }

                        objCommand.CommandText = strQuery;
                        objCommand.Connection = connection;
                        using (System.Data.SqlClient.SqlDataReader objReader = objCommand.ExecuteReader())
                        {
                            if (objReader != null)
                            {
                                while (objReader.Read())
                                {
                                    UBOSecuredData uboSecData = new UBOSecuredData();
                                    uboSecData.Name = objReader["Name"].ToString();
                                    uboSecData.GalaxkeyID = objReader["GalaxkeyID"].ToString();
                                    uboSecData.SFID = objReader["SFID"].ToString();
                                    uboSecData.Id = (long)objReader["Id"];
                                    uboSecData.SecuredData = objReader["SecuredData"].ToString();
                                    uboSecData.LastModified = objReader.GetDateTime(objReader.GetOrdinal("LastModified"));

                                    UBOSFRecord uboRecord = this.fnRestoreRecord(strPrivateKeyUser1, strPrivateKeyUser2, uboSecData.SecuredData, strUserOneIdentity, strUserTwoIdentity);
                                    if (uboRecord != null)
                                    {
                                        uboRecord.strGalaxkeyID = uboSecData.GalaxkeyID;
                                        uboRecord.strEncryptedRecordID = uboSecData.Id.ToString();
                                        uboRecord.dtModifiedOn = uboSecData.LastModified;
                                        // Only records that restore are added, so the result can
                                        // be shorter than the Id list.
                                        lstRecords.Add(uboRecord);
                                    }

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return lstRecords;


        }

        /// <summary>
        /// Reads secured rows without restoring them, newest Id first. nMax limits the count,
        /// nFromId returns only Ids below it, and -1 turns either off. For example, nMax 50 with
        /// nFromId 1000 returns up to 50 rows from Id 999 downward, and passing the smallest Id
        /// received as the next nFromId walks back through the table. Returns null when nothing is
        /// found or on error.
        /// </summary>
        public List<UBOSecuredData> fnGetSecuredList(int nMax = -1, long nFromId = -1)
        {
            List<UBOSecuredData> lstRecords = null;

            try
            {
                string strConnectionString = "";
                strConnectionString = this.m_strSecuredDBConnectionString;

                if (strConnectionString == null || strConnectionString.Length == 0)
                {
                    m_strError = "No connection string provided.";
                }

                using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                {
                    connection.Open();

                    string strQuery = "";
                    using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand())
                    {
                        // Exactly one of the four combinations applies, and each adds only the
                        // parameters its query text uses.
                        if (nMax != -1 && nFromId != -1)
                        {
                            strQuery = "select top(@max) * from ubo_secured_data where Id < @fromid order by Id desc";
                            objCommand.Parameters.Add("@max", System.Data.SqlDbType.Int).Value = nMax;
                            objCommand.Parameters.Add("@fromid", System.Data.SqlDbType.BigInt).Value = nFromId;
                        }
                        if (nMax == -1 && nFromId != -1)
                        {
                            strQuery = "select * from ubo_secured_data where Id < @fromid order by Id desc";

                            objCommand.Parameters.Add("@fromid", System.Data.SqlDbType.BigInt).Value = nFromId;
                        }
                        if (nMax == -1 && nFromId == -1)
                        {
                            strQuery = "select * from ubo_secured_data order by Id desc";
                        }
                        if (nMax != -1 && nFromId == -1)
                        {
                            strQuery = "select top(@max) * from ubo_secured_data order by Id desc";

                            objCommand.Parameters.Add("@max", System.Data.SqlDbType.Int).Value = nMax;

                        }


                        objCommand.CommandText = strQuery;
                        objCommand.Connection = connection;
                        using (System.Data.SqlClient.SqlDataReader objReader = objCommand.ExecuteReader())
                        {
                            if (objReader != null)
                            {
                                while (objReader.Read())
                                {
                                    UBOSecuredData objSecDbRecord = new UBOSecuredData();
                                    objSecDbRecord.Name = objReader["Name"].ToString();
                                    objSecDbRecord.GalaxkeyID = objReader["GalaxkeyID"].ToString();
                                    objSecDbRecord.SFID = objReader["SFID"].ToString();
                                    objSecDbRecord.Id = (long)objReader["Id"];
                                    objSecDbRecord.SecuredData = objReader["SecuredData"].ToString();
                                    objSecDbRecord.LastModified = objReader.GetDateTime(objReader.GetOrdinal("LastModified"));

                                    // The list is created on the first row, so an empty result
                                    // also returns null rather than an empty list.
                                    if (lstRecords == null)
                                    {
                                        lstRecords = new List<UBOSecuredData>();
                                    }
                                    lstRecords.Add(objSecDbRecord);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_strError = ex.Message;
                lstRecords = null;
            }

            return lstRecords;
        }
        /// <summary>
        /// Clears Error and returns null for any input.
        /// </summary>
        public List<UBOSFRecord> fnGetHistoryForRecord(UBOSFRecord objData)
        {
            m_strError = "";
            return null;
        }
        /// <summary>
        /// Loads the newest ubo_config row. It decrypts the configurations and ubo_admin columns
        /// with CONFIG_AES, parses the configuration in either the single-entry user_one form or
        /// the list form, and sets UserOneIdentity and UserTwoIdentity from the first entry. It
        /// also caches secure_configurations in m_strSecureConfig. Returns null when there is no
        /// row or no connection string, or when anything throws.
        /// </summary>
        public UBOconfigurations fnGetUBOConfugrations()
        {
            m_strError = "";
            UBOconfigurations uboConfig = null;
            try
            {
                string strConnectionString = "";
                strConnectionString = this.m_strSecuredDBConnectionString;

                if (strConnectionString == null || strConnectionString.Length == 0)
                {
                    m_strError = "No connection string provided.";
                }
                else
                {
                    using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                    {
                        connection.Open();

                        // Rows are ordered newest first, so the first row read is the latest
                        // configuration; the loop ends after that row.
                        using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand("SELECT * FROM ubo_config order by config_id desc", connection))
                        {
                            using (System.Data.SqlClient.SqlDataReader objReader = objCommand.ExecuteReader())
                            {
                                if (objReader != null)
                                {
                                    while (objReader.Read())
                                    {
                                        uboConfig = new UBOconfigurations();

                                        string strConfig = objReader["configurations"].ToString();
                                        string strConfigPlain = strConfig;
                                        string strAdmin = objReader["ubo_admin"].ToString();
                                        string strAdminPlain = strAdmin;
                                        // The cast requires config_id to be an int column.
                                        int nConfigID = (int)objReader["config_id"];
                                        // Decrypt writes the plain value through its ref argument;
                                        // the plain variables start out holding the ciphertext.
                                        KSecure.SymmIOS.Decrypt(strConfig, Constants.CONFIG_AES, ref strConfigPlain);
                                        KSecure.SymmIOS.Decrypt(strAdmin, Constants.CONFIG_AES, ref strAdminPlain);

                                        uboConfig.UBOAdminIdentity = strAdminPlain;
                                        uboConfig.Id = nConfigID;

                                        if (!string.IsNullOrEmpty(strConfigPlain))
                                        {
                                            System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                                            xDoc.LoadXml(strConfigPlain);
                                            // A /config/user_one node marks the single-requester
                                            // form. It is turned into one UBOConfig with the
                                            // requester, one approver and one authoriser, so both
                                            // forms end up in lstUBOConfig.
                                            if (xDoc.SelectNodes("/config/user_one").Count > 0)
                                            {
                                                UBOconfigurations tempConfig = new UBOconfigurations();
                                                tempConfig.setXML(strConfigPlain);
                                                UBOConfig objConfig = new UBOConfig();
                                                if (uboConfig.lstUBOConfig == null)
                                                {
                                                    uboConfig.lstUBOConfig = new List<UBOConfig>();
                                                }
                                                objConfig.clsObjRequester = new Requester();
                                                objConfig.clsObjRequester.RequesterEmail = tempConfig.UserOneIdentity;
                                                objConfig.clsObjRequester.RequesterPhone = tempConfig.UserOnePhone;

                                                Approver appObj = new Approver();
                                                appObj.ApproverEmail = tempConfig.UserTwoIdentity;
                                                appObj.ApproverPhone = tempConfig.UserTwoPhone;

                                                objConfig.objApprover = new List<Approver>();
                                                objConfig.objApprover.Add(appObj);

                                                Authoriser authObj = new Authoriser();
                                                authObj.AuthoriserEmail = tempConfig.AuthoriserIdentity;
                                                authObj.AuthoriserPhone = tempConfig.AuthoriserPhone;

                                                objConfig.objAuthoriser = new List<Authoriser>();
                                                objConfig.objAuthoriser.Add(authObj);

                                                uboConfig.lstUBOConfig.Add(objConfig);
                                            }
                                            else
                                            {

                                                // Otherwise the multi-entry form fills lstUBOConfig
                                                // directly from the XML.
                                                uboConfig.setXML_New(strConfigPlain);
                                            }
                                            if (uboConfig.lstUBOConfig.Count > 0)
                                            {
                                                // For example, a first entry with approvers a, b, a
                                                // gives UserTwoIdentity 'a,b'. This joined form is
                                                // what fnRestoreString_New splits on commas.
                                                uboConfig.UserOneIdentity = uboConfig.lstUBOConfig[0].clsObjRequester.RequesterEmail;
                                                uboConfig.UserTwoIdentity = string.Join(",", uboConfig.lstUBOConfig[0].objApprover.Select(x => x.ApproverEmail).Distinct());
                                            }
                                        }

                                        // The reader returns DBNull.Value, not null, for a SQL
                                        // NULL, so this branch runs for the row read, and ToString
                                        // turns a NULL into an empty string. Replacing
                                        // m_strSecureConfig here is how fnRestoreRecord and the
                                        // setters pick up the stored value.
                                        if (objReader["secure_configurations"] != null)
                                        {
                                            m_strSecureConfig = objReader["secure_configurations"].ToString();
                                            uboConfig.SecureConfig = m_strSecureConfig;
                                            break;
                                            //this will get the latest config
                                        }
                                        else
                                        {
                                            this.m_strError = "secure_configurations not found";
                                            this.m_strLog = this.m_strLog + "\nError =  " + m_strError;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.m_strError = ex.Message;
                this.m_strLog = this.m_strLog + " " + ex.Message;
                uboConfig = null;
            }

            return uboConfig;
        }
        /// <summary>
        /// Returns the decrypted configurations XML of the newest ubo_config row. It gives an empty
        /// string when there is no row, when the value decrypts to empty, or on error. Unlike
        /// fnGetUBOConfugrations, it leaves m_strSecureConfig untouched.
        /// </summary>
        public string fnGetExistsConfiguration()
        {
            string strExistingConfig = string.Empty;
            m_strError = "";
            try
            {
                string strConnectionString = "";
                strConnectionString = this.m_strSecuredDBConnectionString;

                if (strConnectionString == null || strConnectionString.Length == 0)
                {
                    m_strError = "No connection string provided.";
                }
                else
                {
                    using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                    {
                        connection.Open();

                        using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand("SELECT * FROM ubo_config order by config_id desc", connection))
                        {
                            using (System.Data.SqlClient.SqlDataReader objReader = objCommand.ExecuteReader())
                            {
                                if (objReader != null)
                                {
                                    while (objReader.Read())
                                    {
                                        string strConfig = objReader["configurations"].ToString();
                                        string strConfigPlain = strConfig;
                                        string strAdmin = objReader["ubo_admin"].ToString();
                                        string strAdminPlain = strAdmin;
                                        int nConfigID = (int)objReader["config_id"];
                                        KSecure.SymmIOS.Decrypt(strConfig, Constants.CONFIG_AES, ref strConfigPlain);
                                        KSecure.SymmIOS.Decrypt(strAdmin, Constants.CONFIG_AES, ref strAdminPlain);

                                        // Both branches break, so only the newest row is ever
                                        // looked at.
                                        if (string.IsNullOrEmpty(strConfigPlain))
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            strExistingConfig = strConfigPlain;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_strError = ex.Message;
            }
            return strExistingConfig;
        }

        /// <summary>
        /// Looks up the key data stored for one email in fido_config. With no row, the returned
        /// FidoConfig has its properties unset and Log gets a note. Exceptions are rethrown to the
        /// caller rather than stored in Error.
        /// </summary>
        public FidoConfig fnGetFidoConfig(string email)
        {
            FidoConfig objFidoConfig = new FidoConfig();
            m_strError = "";
            try
            {
                string strConnectionString = "";
                strConnectionString = this.m_strSecuredDBConnectionString;

                if (strConnectionString == null || strConnectionString.Length == 0)
                {
                    m_strError = "No connection string provided.";
                }
                else
                {
                    System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString);
                    connection.Open();

                    System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand("SELECT * FROM fido_config where email=@email", connection);
                    objCommand.Parameters.Add("@email", System.Data.SqlDbType.NVarChar).Value = email;
                    System.Data.SqlClient.SqlDataReader objReader = objCommand.ExecuteReader();
                    // Only the first matching row is read if the table holds several for the
                    // email.
                    if (objReader.Read())
                    {
                        objFidoConfig.Email = objReader["email"].ToString();
                        objFidoConfig.FidoKey = objReader["fidokey"].ToString();
                        objFidoConfig.CredentialKeyX = objReader["credentialpkx"].ToString();
                        objFidoConfig.CredentialKeyY = objReader["credentialpky"].ToString();
                    }
                    else
                    {
                        m_strLog = m_strLog +"This identity "+email+" is not registered with yubico key.";
                    }
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return objFidoConfig;
        }

        /// <summary>
        /// Inserts a fido_config row and returns true only when email and publickey are both
        /// non-empty and the insert ran. It only inserts and never updates an existing row for the
        /// same email; exceptions are rethrown.
        /// </summary>
        public bool fnSetFidoConfig(string email, string publickey, string credentialkeyx, string credentialkeyy)
        {
            bool bResult = false;
            try
            {
                string strConnectionString = "";
                strConnectionString = this.m_strSecuredDBConnectionString;

                if (strConnectionString == null || strConnectionString.Length == 0)
                {
                    m_strError = "No connection string provided.";
                }
                else
                {
                    using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                    {
                        connection.Open();
                        using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand())
                        {
                            string strQuery = "";
                            if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(publickey))
                            {
                                strQuery = "insert into fido_config (email,fidokey,credentialpkx,credentialpky) values(@email,@fidokey,@credentialpkx,@credentialpky)";
                                objCommand.Parameters.Add("@email", System.Data.SqlDbType.NVarChar).Value = email;
                                objCommand.Parameters.Add("@fidokey", System.Data.SqlDbType.NVarChar).Value = publickey;
                                objCommand.Parameters.Add("@credentialpkx", System.Data.SqlDbType.NVarChar).Value = credentialkeyx;
                                objCommand.Parameters.Add("@credentialpky", System.Data.SqlDbType.NVarChar).Value = credentialkeyy;
                                objCommand.CommandText = strQuery;
                                objCommand.Connection = connection;
                                objCommand.ExecuteNonQuery();
                                bResult = true;
                            }
                        }
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        /// <summary>
        /// Deletes every fido_config row for the email. Returns true once the DELETE has run, even
        /// if no row matched, and false for an empty email, a missing connection string or any
        /// exception; no message goes to Error for the exception.
        /// </summary>
        public bool fnDeleteFidoConfig(string strEmailAddress)
        {
            bool bResult = false;
            try
            {
                if(!string.IsNullOrEmpty(strEmailAddress))
                {
                    string strConnectionString = "";
                    strConnectionString = this.m_strSecuredDBConnectionString;
                    if (strConnectionString == null || strConnectionString.Length == 0)
                    {
                        m_strError = "No connection string provided.";
                    }
                    else
                    {
                        using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                        {
                            connection.Open();
                            using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand())
                            {
                                string strQuery = "";
                                if (!string.IsNullOrEmpty(strEmailAddress))
                                {
                                    strQuery = "DELETE FROM fido_config where email=@email";
                                    objCommand.Parameters.Add("@email", System.Data.SqlDbType.NVarChar).Value = strEmailAddress;
                               
                                    objCommand.CommandText = strQuery;
                                    objCommand.Connection = connection;
                                    objCommand.ExecuteNonQuery();
                                    bResult = true;
                                }
                            }
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                bResult = false;
            }
            return bResult;
        }


        /// <summary>
        /// Returns all registered emails joined by commas; for example, rows a and b give 'a,b'. An
        /// empty table or any error gives an empty string.
        /// </summary>
        public string fnGetAllFidoConfigIdentities()
        {
            string strResult = string.Empty;
            try
            {
                string strConnectionString = "";
                strConnectionString = this.m_strSecuredDBConnectionString;

                if (strConnectionString == null || strConnectionString.Length == 0)
                {
                    m_strError = "No connection string provided.";
                }
                else
                {
                    System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString);
                    connection.Open();

                    System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand("SELECT email FROM fido_config", connection);

                    using (System.Data.SqlClient.SqlDataReader objReader = objCommand.ExecuteReader())
                    {
                        if (objReader != null)
                        {
                            while (objReader.Read())
                            {
                                // The trailing comma left by the last row is removed by the
                                // TrimEnd on return.
                                strResult = strResult + objReader["email"].ToString() + ",";
                            }
                        }
                        else
                        {
                            m_strLog += "There is no record is present in fido_config.";
                        }
                    }
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                strResult = string.Empty;
            }
            return strResult.TrimEnd(',');
        }

        /// <summary>
        /// Rewrites the stored configuration. Every config entry whose requester email equals
        /// strRequesterEmail is removed, uboConfig's entries are appended, and the result is
        /// encrypted and written to the row with uboConfig.Id. secure_configurations is written
        /// from m_strSecureConfig as currently held, so that cache has to be loaded beforehand or
        /// the column gets an empty value. Returns true after the write; exceptions are rethrown.
        /// </summary>
        public bool fnRemoveConfiguration(UBOconfigurations uboConfig, string strRequesterEmail)
        {
            bool bResult = false;
            string strXML = string.Empty;
            try
            {

                if(!string.IsNullOrEmpty(strRequesterEmail))
                { 
                    string strCurrentConfig = this.fnGetExistsConfiguration();
                    if (!string.IsNullOrEmpty(strCurrentConfig))
                    {
                        System.Xml.XmlDocument xmlConfig = new System.Xml.XmlDocument();
                        xmlConfig.LoadXml(strCurrentConfig);

                        System.Xml.XmlNode configNode = xmlConfig.SelectSingleNode("/configuration");
                        System.Xml.XmlNodeList singleConfigs = xmlConfig.SelectNodes("/configuration/config");
                        if (singleConfigs.Count > 0)
                        {
                            foreach (System.Xml.XmlNode conNode in singleConfigs)
                            {
                                // Compares the text of the first child's requesteremail exactly
                                // and case-sensitively. An entry without those nodes throws a
                                // NullReferenceException, which reaches the caller.
                                if (conNode.FirstChild.SelectSingleNode("requesteremail").FirstChild.Value == strRequesterEmail)
                                {
                                    configNode.RemoveChild(conNode);
                                }
                            }
                            // getXML_New(true) is used where the output is appended inside the
                            // existing configuration element; getXML_New(false) is used where the
                            // output becomes the whole stored XML.
                            strXML = uboConfig.getXML_New(true);

                            configNode.InnerXml = configNode.InnerXml + strXML;
                            System.Xml.XmlNode nodeTwo = xmlConfig.SelectSingleNode("/configuration");
                            xmlConfig.ReplaceChild(nodeTwo, configNode);
                            strXML = xmlConfig.InnerXml;

                            // The configuration and admin identity are stored encrypted with
                            // CONFIG_AES, the key fnGetUBOConfugrations decrypts them with.
                            string strEncryptedConfig = KSecure.SymmIOS.Encrypt(strXML, Constants.CONFIG_AES);
                            string strEncryptedAdmin = "";
                            if (!string.IsNullOrEmpty(uboConfig.UBOAdminIdentity))
                            {
                                strEncryptedAdmin = KSecure.SymmIOS.Encrypt(uboConfig.UBOAdminIdentity, Constants.CONFIG_AES);
                            }

                            string strConnectionString = "";
                            strConnectionString = this.m_strSecuredDBConnectionString;

                            if (strConnectionString == null || strConnectionString.Length == 0)
                            {
                                m_strError = "Connection string not set.";
                            }


                            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                            {
                                connection.Open();
                                using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand())
                                {
                                    string strQuery = "";
                                    // The UPDATE sets only the columns that have a value. strXML
                                    // is never empty on this path, so one of the first two forms
                                    // is chosen, depending on whether an admin identity is
                                    // present.
                                    if (!string.IsNullOrEmpty(strXML) && !string.IsNullOrEmpty(strEncryptedAdmin))
                                    {
                                        strQuery = "UPDATE ubo_config SET configurations = @config, ubo_admin = @ubo_admin, secure_configurations = @sec_config Where config_id = @id";
                                        objCommand.Parameters.Add("@config", System.Data.SqlDbType.NVarChar).Value = strEncryptedConfig;
                                        objCommand.Parameters.Add("@ubo_admin", System.Data.SqlDbType.NVarChar).Value = strEncryptedAdmin;
                                        objCommand.Parameters.Add("@sec_config", System.Data.SqlDbType.NVarChar).Value = m_strSecureConfig;
                                        objCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = uboConfig.Id;
                                    }
                                    else if (!string.IsNullOrEmpty(strXML) && string.IsNullOrEmpty(strEncryptedAdmin))
                                    {
                                        strQuery = "UPDATE ubo_config SET configurations = @config, secure_configurations = @sec_config Where config_id = @id";
                                        objCommand.Parameters.Add("@config", System.Data.SqlDbType.NVarChar).Value = strEncryptedConfig;
                                        objCommand.Parameters.Add("@sec_config", System.Data.SqlDbType.NVarChar).Value = m_strSecureConfig;
                                        objCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = uboConfig.Id;
                                    }
                                    else if (string.IsNullOrEmpty(strXML) && !string.IsNullOrEmpty(strEncryptedAdmin))
                                    {
                                        strQuery = "UPDATE ubo_config SET ubo_admin = @ubo_admin, secure_configurations = @sec_config Where config_id = @id";
                                        objCommand.Parameters.Add("@ubo_admin", System.Data.SqlDbType.NVarChar).Value = strEncryptedAdmin;
                                        objCommand.Parameters.Add("@sec_config", System.Data.SqlDbType.NVarChar).Value = m_strSecureConfig;
                                        objCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = uboConfig.Id;
                                    }


                                    objCommand.CommandText = strQuery;
                                    objCommand.Connection = connection;
                                    objCommand.ExecuteNonQuery();
                                }
                            }

                            bResult = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        /// <summary>
        /// Stores the admin identity encrypted with CONFIG_AES. It updates the row with nConfigId
        /// when fnGetUBOConfugrations finds a configuration and inserts a new row otherwise. An
        /// empty strUBOAdmin leaves CommandText empty, so ExecuteNonQuery throws and the method
        /// returns false with Error set.
        /// </summary>
        public bool fnSetUBOAdmin(string strUBOAdmin, int nConfigId)
        {
            bool bResult = true;
            m_strError = "";
            try
            {
                string strEncryptedAdmin = "";
                if(!string.IsNullOrEmpty(strUBOAdmin))
                {
                    strEncryptedAdmin = KSecure.SymmIOS.Encrypt(strUBOAdmin, Constants.CONFIG_AES);
                }
           
                string strConnectionString = "";
                strConnectionString = this.m_strSecuredDBConnectionString;

                if (strConnectionString == null || strConnectionString.Length == 0)
                {
                    m_strError = "Connection string not set.";
                }
                else
                {
                    // Called only to learn whether a row exists; it also clears Error and reloads
                    // m_strSecureConfig as a side effect.
                    UBOconfigurations tempConfig = this.fnGetUBOConfugrations();
                    if (tempConfig != null)
                    {
                        using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                        {
                            connection.Open();
                            using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand())
                            {
                                string strQuery = "";
                                if (!string.IsNullOrEmpty(strEncryptedAdmin))
                                {
                                    strQuery = "UPDATE ubo_config SET ubo_admin = @ubo_admin Where config_id = @id";
                                    objCommand.Parameters.Add("@ubo_admin", System.Data.SqlDbType.NVarChar).Value = strEncryptedAdmin;
                                    objCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = nConfigId;
                                }
                                objCommand.CommandText = strQuery;
                                objCommand.Connection = connection;
                                objCommand.ExecuteNonQuery();
                            }
                        }
                    }
                    else
                    {
                        using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                        {
                            connection.Open();
                            using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand())
                            {
                                string strQuery = "";
                                if (!string.IsNullOrEmpty(strEncryptedAdmin))
                                {
                                    strQuery = "insert into ubo_config (ubo_admin) values(@ubo_admin)";
                                    objCommand.Parameters.Add("@ubo_admin", System.Data.SqlDbType.NVarChar).Value = strEncryptedAdmin;
                                }
                                objCommand.CommandText = strQuery;
                                objCommand.Connection = connection;
                                objCommand.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                bResult = false;
                m_strError = ex.Message;
            }
            return bResult;
        }

        /// <summary>
        /// Saves a two-user configuration. When the stored user one or user two identity differs
        /// from uboConfig's and a secure configuration exists, the two configuration private keys
        /// are restored with the old users' keys, rewrapped for the new users' public keys, and
        /// secure_configurations is rebuilt. If that cannot be done, the method returns false and
        /// writes nothing. When no row exists yet, the configuration is inserted without
        /// secure_configurations.
        /// </summary>
        public bool fnSetUBOConfigurations(UBOconfigurations uboConfig, string strUBOAdmin, string strOldUserOnePrivateKey, string strOldUserTwoPrivateKey, string strNewUserOnePublicKey, string strNewUserTwoPublicKey)
        {
            bool bResult = true;
            m_strError = "";
            try
            {
                string strXML = "";

                if (uboConfig != null)
                {
                    strXML = uboConfig.getXML_New(false);
                }

                // strXML is empty when uboConfig is null. It is still encrypted, but only used if
                // the UPDATE or INSERT form that needs it is chosen.
                string strEncryptedConfig = KSecure.SymmIOS.Encrypt(strXML, Constants.CONFIG_AES);
                string strEncryptedAdmin = "";
                if (!string.IsNullOrEmpty(strUBOAdmin))
                {
                    strEncryptedAdmin = KSecure.SymmIOS.Encrypt(strUBOAdmin, Constants.CONFIG_AES);
                }

                string strConnectionString = "";
                strConnectionString = this.m_strSecuredDBConnectionString;

                if (strConnectionString == null || strConnectionString.Length == 0)
                {
                    m_strError = "Connection string not set.";
                }
                else
                {
                    // This call also reloads m_strSecureConfig from the stored row, so when the
                    // identities are unchanged the UPDATE below writes the same secure
                    // configuration back.
                    UBOconfigurations tempConfig = this.fnGetUBOConfugrations();

                    if (tempConfig != null)
                    {
                        bool bAllFine = true;
                        // User one is compared ignoring case but user two case-sensitively. For
                        // example, 'Ab' against 'ab' as user two counts as a change and triggers
                        // rewrapping.
                        if ((!uboConfig.UserOneIdentity.Equals(tempConfig.UserOneIdentity, StringComparison.OrdinalIgnoreCase)
                            || !uboConfig.UserTwoIdentity.Equals(tempConfig.UserTwoIdentity)))
                        {
                            if (!string.IsNullOrEmpty(tempConfig.SecureConfig))
                            {
                                bAllFine = false;

                                byte[] bytes = Convert.FromBase64String(tempConfig.SecureConfig);
                                string strConfigXml = Encoding.UTF8.GetString(bytes);

                                if (!string.IsNullOrEmpty(strConfigXml))
                                {
                                    System.Xml.XmlDocument configDoc = new System.Xml.XmlDocument();
                                    configDoc.LoadXml(strConfigXml);

                                    string strPrivateKeyUserOne = "";
                                    string strPrivateKeyUserTwo = "";

                                    string strSecureKeyUser1 = "";
                                    string strSecureKeyUser2 = "";


                                    System.Xml.XmlNode puNodeOne = configDoc.SelectSingleNode("//pvt_user1");
                                    if (puNodeOne != null)
                                    {
                                        string strValue = puNodeOne.InnerText;
                                        // The old keys open pvt_user1 and pvt_user2 under the
                                        // identities stored before the change.
                                        strPrivateKeyUserOne = this.fnRestoreString(strOldUserOnePrivateKey, strOldUserTwoPrivateKey, strValue, tempConfig.UserOneIdentity, tempConfig.UserTwoIdentity);
                                    }
                                    System.Xml.XmlNode puNodeTwo = configDoc.SelectSingleNode("//pvt_user2");
                                    if (puNodeTwo != null)
                                    {
                                        string strValue = puNodeTwo.InnerText;
                                        strPrivateKeyUserTwo = this.fnRestoreString(strOldUserOnePrivateKey, strOldUserTwoPrivateKey, strValue, tempConfig.UserOneIdentity, tempConfig.UserTwoIdentity);
                                    }

                                    if (!string.IsNullOrEmpty(strPrivateKeyUserOne) && !string.IsNullOrEmpty(strPrivateKeyUserTwo))
                                    {
                                        KSecure.Asymm objAsymm = new KSecure.Asymm();

                                        if (!string.IsNullOrEmpty(strNewUserOnePublicKey) && !string.IsNullOrEmpty(strNewUserTwoPublicKey))
                                        {
                                            // Both private keys are wrapped for the new users
                                            // under the document name 'User1'; fnRestoreString
                                            // matches on user identities, not on that name.
                                            string strNewSecureKeyUser1 = this.fnSecureString(strNewUserOnePublicKey, strNewUserTwoPublicKey, strPrivateKeyUserOne, uboConfig.UserOneIdentity, uboConfig.UserTwoIdentity, "User1");
                                            string strNewSecureKeyUser2 = this.fnSecureString(strNewUserOnePublicKey, strNewUserTwoPublicKey, strPrivateKeyUserTwo, uboConfig.UserOneIdentity, uboConfig.UserTwoIdentity, "User1");

                                            // The public keys are derived again from the restored
                                            // private keys rather than copied, then encrypted with
                                            // CONFIG_AES, the form fnSecureRecord decrypts.
                                            strSecureKeyUser1 = objAsymm.fnExtractPublicKey(strPrivateKeyUserOne);
                                            strSecureKeyUser2 = objAsymm.fnExtractPublicKey(strPrivateKeyUserTwo);

                                            strSecureKeyUser1 = KSecure.SymmIOS.Encrypt(strSecureKeyUser1, Constants.CONFIG_AES);
                                            strSecureKeyUser2 = KSecure.SymmIOS.Encrypt(strSecureKeyUser2, Constants.CONFIG_AES);

                                            // The rebuilt secure_config holds the four key
                                            // elements and no bkup element.
                                            string strSecureConfig = new System.Xml.Linq.XElement("secure_config",
                                                                                    new System.Xml.Linq.XElement("pvt_user1", strNewSecureKeyUser1),
                                                                                    new System.Xml.Linq.XElement("pvt_user2", strNewSecureKeyUser2),
                                                                                    new System.Xml.Linq.XElement("public_user1", strSecureKeyUser1),
                                                                                    new System.Xml.Linq.XElement("public_user2", strSecureKeyUser2)).ToString();

                                            strSecureConfig = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(strSecureConfig));

                                            // Only success sets bAllFine back to true, so a failed
                                            // restore or a missing new public key skips the
                                            // database write.
                                            bAllFine = true;
                                            m_strSecureConfig = strSecureConfig;
                                        }
                                    }
                                }
                            }
                        }

                        if (bAllFine)
                        {
                            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                            {
                                connection.Open();
                                using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand())
                                {
                                    string strQuery = "";
                                    if (!string.IsNullOrEmpty(strXML) && !string.IsNullOrEmpty(strEncryptedAdmin))
                                    {
                                        strQuery = "UPDATE ubo_config SET configurations = @config, ubo_admin = @ubo_admin, secure_configurations = @sec_config Where config_id = @id";
                                        objCommand.Parameters.Add("@config", System.Data.SqlDbType.NVarChar).Value = strEncryptedConfig;
                                        objCommand.Parameters.Add("@ubo_admin", System.Data.SqlDbType.NVarChar).Value = strEncryptedAdmin;
                                        objCommand.Parameters.Add("@sec_config", System.Data.SqlDbType.NVarChar).Value = m_strSecureConfig;
                                        objCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = uboConfig.Id;
                                    }
                                    else if (!string.IsNullOrEmpty(strXML) && string.IsNullOrEmpty(strEncryptedAdmin))
                                    {
                                        strQuery = "UPDATE ubo_config SET configurations = @config, secure_configurations = @sec_config Where config_id = @id";
                                        objCommand.Parameters.Add("@config", System.Data.SqlDbType.NVarChar).Value = strEncryptedConfig;
                                        objCommand.Parameters.Add("@sec_config", System.Data.SqlDbType.NVarChar).Value = m_strSecureConfig;
                                        objCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = uboConfig.Id;
                                    }
                                    else if (string.IsNullOrEmpty(strXML) && !string.IsNullOrEmpty(strEncryptedAdmin))
                                    {
                                        strQuery = "UPDATE ubo_config SET ubo_admin = @ubo_admin, secure_configurations = @sec_config Where config_id = @id";
                                        objCommand.Parameters.Add("@ubo_admin", System.Data.SqlDbType.NVarChar).Value = strEncryptedAdmin;
                                        objCommand.Parameters.Add("@sec_config", System.Data.SqlDbType.NVarChar).Value = m_strSecureConfig;
                                        objCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = uboConfig.Id;
                                    }


                                    objCommand.CommandText = strQuery;
                                    objCommand.Connection = connection;
                                    objCommand.ExecuteNonQuery();
                                }
                            }
                        }
                        else
                        {
                            bResult = false;
                        }
                    }
                    else
                    {
                        // With no stored configuration, the row is inserted with whichever of the
                        // configuration and admin values are present, and secure_configurations
                        // stays unset until fnGetSecureConfigrations fills it.
                        using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                        {
                            connection.Open();
                            using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand())
                            {
                                string strQuery = "";
                                if (!string.IsNullOrEmpty(strXML) && !string.IsNullOrEmpty(strEncryptedAdmin))
                                {
                                    strQuery = "insert into ubo_config (configurations,ubo_admin) values(@config,@ubo_admin)";
                                    objCommand.Parameters.Add("@config", System.Data.SqlDbType.NVarChar).Value = strEncryptedConfig;
                                    objCommand.Parameters.Add("@ubo_admin", System.Data.SqlDbType.NVarChar).Value = strEncryptedAdmin;
                                }
                                else if (!string.IsNullOrEmpty(strXML) && string.IsNullOrEmpty(strEncryptedAdmin))
                                {
                                    strQuery = "insert into ubo_config (configurations) values(@config)";
                                    objCommand.Parameters.Add("@config", System.Data.SqlDbType.NVarChar).Value = strEncryptedConfig;
                                }
                                else if (string.IsNullOrEmpty(strXML) && !string.IsNullOrEmpty(strEncryptedAdmin))
                                {
                                    strQuery = "insert into ubo_config (ubo_admin) values(@ubo_admin)";
                                    objCommand.Parameters.Add("@ubo_admin", System.Data.SqlDbType.NVarChar).Value = strEncryptedAdmin;
                                }

                                objCommand.CommandText = strQuery;
                                objCommand.Connection = connection;
                                objCommand.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                bResult = false;
                m_strError = ex.Message;
            }
            return bResult;
        }


        /// <summary>
        /// Saves one requester's entry into the multi-entry configuration, replacing stored entries
        /// with the same requester email and break-glass flag. When checkRequesterRecord reports a
        /// changed approver or authoriser set and a secure configuration exists, the configuration
        /// private keys are restored with fnRestoreString_New and secure_configurations is rebuilt
        /// with the public keys and the backup value. The method returns false and writes nothing
        /// if that rebuild cannot complete.
        /// </summary>
        public bool fnSetUBOConfigurations_New(UBOconfigurations uboConfig, string strUBOAdmin, string strOldUserOnePrivateKey, List<string> strOldUserTwoPrivateKey, string strNewUserOnePublicKey, List<string> strNewUserTwoPublicKey)
        {
            bool bResult = true;
            m_strError = "";
            // An empty result here, from no row or an error, makes uboConfig's own XML the whole
            // stored configuration.
            var strXMLs = fnGetExistsConfiguration();
            try
            {
                string strXML = "";

                if (uboConfig != null)
                {
                    if (!string.IsNullOrEmpty(strXMLs))
                    {
                        System.Xml.XmlDocument xmlConfig = new System.Xml.XmlDocument();
                        xmlConfig.LoadXml(strXMLs);

                        System.Xml.XmlNode configNode = xmlConfig.SelectSingleNode("/configuration");
                        System.Xml.XmlNodeList singleConfigs = xmlConfig.SelectNodes("/configuration/config");
                        if (singleConfigs.Count > 0)
                        {
                            foreach (System.Xml.XmlNode conNode in singleConfigs)
                            {
                                // Convert.ToString of a bool gives 'True' or 'False', so the
                                // stored breakglass text must use that spelling to match. For
                                // example, requester r with flag 'True' replaces only r's
                                // break-glass entry and leaves r's normal entry in place.
                                if (conNode.FirstChild.SelectSingleNode("requesteremail").FirstChild.Value == uboConfig.clsUBOConfig.clsObjRequester.RequesterEmail
                                    && conNode.SelectSingleNode("breakglass").InnerText == Convert.ToString(uboConfig.clsUBOConfig.bBreakGlass))
                                {
                                    configNode.RemoveChild(conNode);
                                }
                            }
                            strXML = uboConfig.getXML_New(true);

                            configNode.InnerXml = configNode.InnerXml + strXML;
                            System.Xml.XmlNode nodeTwo = xmlConfig.SelectSingleNode("/configuration");
                            xmlConfig.ReplaceChild(nodeTwo, configNode);
                            strXML = xmlConfig.InnerXml;
                        }
                        else
                        {
                            strXML = uboConfig.getXML_New(false);
                        }
                    }
                    else
                    {
                        strXML = uboConfig.getXML_New(false);
                    }
                }
                string strEncryptedConfig = KSecure.SymmIOS.Encrypt(strXML, Constants.CONFIG_AES);
                string strEncryptedAdmin = "";

                if (!string.IsNullOrEmpty(strUBOAdmin))
                {
                    strEncryptedAdmin = KSecure.SymmIOS.Encrypt(strUBOAdmin, Constants.CONFIG_AES);
                }

                string strConnectionString = "";
                strConnectionString = this.m_strSecuredDBConnectionString;

                if (strConnectionString == null || strConnectionString.Length == 0)
                {
                    m_strError = "Connection string not set.";
                }
                else
                {
                    UBOconfigurations tempConfig = this.fnGetUBOConfugrations();

                    if (tempConfig != null)
                    {
                        // tempConfig's identities are overwritten with the new entry's requester
                        // and distinct approvers before the restore below, so fnRestoreString_New
                        // tries the new approver list as user-two candidates.
                        IEnumerable<string> strUserTwoIdentity = from x in uboConfig.clsUBOConfig.objApprover select x.ApproverEmail;
                        strUserTwoIdentity = strUserTwoIdentity.Distinct();
                        string strUserTwoIdentityString = string.Join(",", strUserTwoIdentity);
                        tempConfig.UserTwoIdentity = strUserTwoIdentityString;

                        tempConfig.UserOneIdentity = uboConfig.clsUBOConfig.clsObjRequester.RequesterEmail;

                        bool bAllFine = true;
                        // checkRequesterRecord returns true unless an existing entry for this
                        // requester already has the same approvers and authorisers, so a
                        // first-time requester also triggers the rebuild.
                        if (this.checkRequesterRecord(tempConfig.lstUBOConfig, uboConfig.clsUBOConfig) && !string.IsNullOrEmpty(tempConfig.SecureConfig))
                        {
                            bAllFine = false;
                            string strBackupKP = string.Empty;
                            byte[] bytes = Convert.FromBase64String(tempConfig.SecureConfig);
                            string strConfigXml = Encoding.UTF8.GetString(bytes);
                            if (!string.IsNullOrEmpty(strConfigXml))
                            {
                                System.Xml.XmlDocument configDoc = new System.Xml.XmlDocument();
                                configDoc.LoadXml(strConfigXml);
                                System.Xml.XmlNode nodeBkUp = configDoc.SelectSingleNode("//bkup");
                                // The backup comes from the stored bkup element when present, and
                                // otherwise from the _backup.dat file through
                                // SecureConfigEmergancyBkUp, which gives an empty string if the
                                // file is missing.
                                if (nodeBkUp != null && !string.IsNullOrEmpty(nodeBkUp.InnerText))
                                {
                                    strBackupKP = nodeBkUp.InnerText;
                                }
                                else
                                {
                                    strBackupKP = this.SecureConfigEmergancyBkUp();
                                }

                                string strPrivateKeyUserOne = "";
                                string strPrivateKeyUserTwo = "";

                                string strSecureKeyUser1 = "";
                                string strSecureKeyUser2 = "";


                                System.Xml.XmlNode puNodeOne = configDoc.SelectSingleNode("//pvt_user1");
                                if (puNodeOne != null)
                                {
                                    string strValue = puNodeOne.InnerText;
                                    // Each key is restored by trying every supplied user-two key
                                    // against every approver identity, as fnRestoreString_New
                                    // does.
                                    strPrivateKeyUserOne = this.fnRestoreString_New(strOldUserOnePrivateKey, strOldUserTwoPrivateKey, strValue, tempConfig.UserOneIdentity, tempConfig.UserTwoIdentity);
                                }
                                System.Xml.XmlNode puNodeTwo = configDoc.SelectSingleNode("//pvt_user2");
                                if (puNodeTwo != null)
                                {
                                    string strValue = puNodeTwo.InnerText;
                                    strPrivateKeyUserTwo = this.fnRestoreString_New(strOldUserOnePrivateKey, strOldUserTwoPrivateKey, strValue, tempConfig.UserOneIdentity, tempConfig.UserTwoIdentity);
                                }

                                if (!string.IsNullOrEmpty(strPrivateKeyUserOne) && !string.IsNullOrEmpty(strPrivateKeyUserTwo))
                                {
                                    KSecure.Asymm objAsymm = new KSecure.Asymm();

                                    if (!string.IsNullOrEmpty(strNewUserOnePublicKey) && strNewUserTwoPublicKey != null)
                                    {
                                        strSecureKeyUser1 = objAsymm.fnExtractPublicKey(strPrivateKeyUserOne);
                                        strSecureKeyUser2 = objAsymm.fnExtractPublicKey(strPrivateKeyUserTwo);

                                        strSecureKeyUser1 = KSecure.SymmIOS.Encrypt(strSecureKeyUser1, Constants.CONFIG_AES);
                                        strSecureKeyUser2 = KSecure.SymmIOS.Encrypt(strSecureKeyUser2, Constants.CONFIG_AES);

                                        // The rebuilt secure_config holds public_user1,
                                        // public_user2 and bkup, with no pvt_user1 or pvt_user2
                                        // elements.
                                        string strSecureConfig = new System.Xml.Linq.XElement("secure_config",
                                                                                    new System.Xml.Linq.XElement("public_user1", strSecureKeyUser1),
                                                                                    new System.Xml.Linq.XElement("public_user2", strSecureKeyUser2),
                                                                                     new System.Xml.Linq.XElement("bkup", strBackupKP)
                                                                        ).ToString();
                                        strSecureConfig = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(strSecureConfig));
                                        bAllFine = true;
                                        m_strSecureConfig = strSecureConfig;
                                    }
                                }
                            }
                        }

                        // bAllFine is still true when no rebuild was needed, so the configuration
                        // is written with the m_strSecureConfig loaded by fnGetUBOConfugrations.
                        if (bAllFine)
                        {
                            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                            {
                                connection.Open();
                                using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand())
                                {
                                    string strQuery = "";
                                    if (!string.IsNullOrEmpty(strXML) && !string.IsNullOrEmpty(strEncryptedAdmin))
                                    {
                                        strQuery = "UPDATE ubo_config SET configurations = @config, ubo_admin = @ubo_admin, secure_configurations = @sec_config Where config_id = @id";
                                        objCommand.Parameters.Add("@config", System.Data.SqlDbType.NVarChar).Value = strEncryptedConfig;
                                        objCommand.Parameters.Add("@ubo_admin", System.Data.SqlDbType.NVarChar).Value = strEncryptedAdmin;
                                        objCommand.Parameters.Add("@sec_config", System.Data.SqlDbType.NVarChar).Value = m_strSecureConfig;
                                        objCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = uboConfig.Id;
                                    }
                                    else if (!string.IsNullOrEmpty(strXML) && string.IsNullOrEmpty(strEncryptedAdmin))
                                    {
                                        strQuery = "UPDATE ubo_config SET configurations = @config, secure_configurations = @sec_config Where config_id = @id";
                                        objCommand.Parameters.Add("@config", System.Data.SqlDbType.NVarChar).Value = strEncryptedConfig;
                                        objCommand.Parameters.Add("@sec_config", System.Data.SqlDbType.NVarChar).Value = m_strSecureConfig;
                                        objCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = uboConfig.Id;
                                    }
                                    else if (string.IsNullOrEmpty(strXML) && !string.IsNullOrEmpty(strEncryptedAdmin))
                                    {
                                        strQuery = "UPDATE ubo_config SET ubo_admin = @ubo_admin, secure_configurations = @sec_config Where config_id = @id";
                                        objCommand.Parameters.Add("@ubo_admin", System.Data.SqlDbType.NVarChar).Value = strEncryptedAdmin;
                                        objCommand.Parameters.Add("@sec_config", System.Data.SqlDbType.NVarChar).Value = m_strSecureConfig;
                                        objCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = uboConfig.Id;
                                    }


                                    objCommand.CommandText = strQuery;
                                    objCommand.Connection = connection;
                                    objCommand.ExecuteNonQuery();
                                }
                            }
                        }
                        else
                        {
                            bResult = false;
                        }
                    }
                    else
                    {
                        using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                        {
                            connection.Open();
                            using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand())
                            {
                                string strQuery = "";
                                if (!string.IsNullOrEmpty(strXML) && !string.IsNullOrEmpty(strEncryptedAdmin))
                                {
                                    strQuery = "insert into ubo_config (configurations,ubo_admin) values(@config,@ubo_admin)";
                                    objCommand.Parameters.Add("@config", System.Data.SqlDbType.NVarChar).Value = strEncryptedConfig;
                                    objCommand.Parameters.Add("@ubo_admin", System.Data.SqlDbType.NVarChar).Value = strEncryptedAdmin;
                                }
                                else if (!string.IsNullOrEmpty(strXML) && string.IsNullOrEmpty(strEncryptedAdmin))
                                {
                                    strQuery = "insert into ubo_config (configurations) values(@config)";
                                    objCommand.Parameters.Add("@config", System.Data.SqlDbType.NVarChar).Value = strEncryptedConfig;
                                }
                                else if (string.IsNullOrEmpty(strXML) && !string.IsNullOrEmpty(strEncryptedAdmin))
                                {
                                    strQuery = "insert into ubo_config (ubo_admin) values(@ubo_admin)";
                                    objCommand.Parameters.Add("@ubo_admin", System.Data.SqlDbType.NVarChar).Value = strEncryptedAdmin;
                                }

                                objCommand.CommandText = strQuery;
                                objCommand.Connection = connection;
                                objCommand.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }


            catch (Exception ex)
            {
                bResult = false;
                m_strError = ex.Message;

            }
            return bResult;
        }

        /// <summary>
        /// Saves or removes one entry of the multi-entry configuration and rewraps the two
        /// configuration private keys for everyone then configured. Stored entries with the new
        /// entry's requester and break-glass flag are removed, and the new entry is appended unless
        /// bRemove is set. The keys are restored with any requester/approver pair found in
        /// dictEmailtToPvtKeys, wrapped again with fnSecureStringForConfig, and written with the
        /// public keys and backup into secure_configurations. Numbered Log lines trace each step.
        /// </summary>
        public bool fnSetUBOConfigurations_Brameza(UBOconfigurations uboConfigNew, string strUBOAdmin, Dictionary<string, string> dictEmailtToPvtKeys, Dictionary<string, string> dictEmailtToPublicKeys, bool bRemove = false)
        {
            bool bResult = true;
            m_strError = "";
            string strConfigMerged = this.fnGetExistsConfiguration();
            try
            {
                string strXMLOfNew = "";

                if (uboConfigNew != null)
                {
                    if (!string.IsNullOrEmpty(strConfigMerged))
                    {
                        System.Xml.XmlDocument xmlConfig = new System.Xml.XmlDocument();
                        xmlConfig.LoadXml(strConfigMerged);

                        System.Xml.XmlNode configNode = xmlConfig.SelectSingleNode("/configuration");
                        System.Xml.XmlNodeList singleConfigs = xmlConfig.SelectNodes("/configuration/config");
                        if (singleConfigs.Count > 0)
                        {
                            foreach (System.Xml.XmlNode conNode in singleConfigs)
                            {
                                //Removing existing entity when the admin updates an entity.
                                if (conNode.FirstChild.SelectSingleNode("requesteremail").FirstChild.Value == uboConfigNew.clsUBOConfig.clsObjRequester.RequesterEmail
                                    && conNode.SelectSingleNode("breakglass").InnerText == Convert.ToString(uboConfigNew.clsUBOConfig.bBreakGlass))
                                {
                                    configNode.RemoveChild(conNode);
                                }
                            }
                            // With bRemove set, the matching entries are only removed and nothing
                            // is appended.
                            if (!bRemove)
                            {
                                strXMLOfNew = uboConfigNew.getXML_New(true);
                            }

                            configNode.InnerXml = configNode.InnerXml + strXMLOfNew;
                            System.Xml.XmlNode nodeTwo = xmlConfig.SelectSingleNode("/configuration");
                            xmlConfig.ReplaceChild(nodeTwo, configNode);
                            strXMLOfNew = xmlConfig.InnerXml;
                        }
                        else
                        {
                            // With no existing entries, the new entry's XML becomes the whole
                            // configuration, even when bRemove is set.
                            strXMLOfNew = uboConfigNew.getXML_New(false);
                        }
                    }
                    else
                    {
                        strXMLOfNew = uboConfigNew.getXML_New(false);
                    }
                }
                string strEncryptedConfig = KSecure.SymmIOS.Encrypt(strXMLOfNew, Constants.CONFIG_AES);
                string strEncryptedAdmin = "";

                if (!string.IsNullOrEmpty(strUBOAdmin))
                {
                    strEncryptedAdmin = KSecure.SymmIOS.Encrypt(strUBOAdmin, Constants.CONFIG_AES);
                }

                string strConnectionString = "";
                strConnectionString = this.m_strSecuredDBConnectionString;

                if (strConnectionString == null || strConnectionString.Length == 0)
                {
                    m_strError = "Connection string not set.";
                    m_strLog = m_strLog + "\n29: " + m_strError;
                }
                else
                {
                    UBOconfigurations uboConfigTemp = this.fnGetUBOConfugrations();

                    if (uboConfigTemp != null)
                    {
                        bool bAllFine = true;
                        if (!string.IsNullOrEmpty(uboConfigTemp.SecureConfig))
                        {
                            bAllFine = false;
                            string strBackupKP = string.Empty;
                            byte[] bytes = Convert.FromBase64String(uboConfigTemp.SecureConfig);
                            string strConfigXml = Encoding.UTF8.GetString(bytes);
                            bool bNewBackup = false;
                            if (!string.IsNullOrEmpty(strConfigXml))
                            {
                                System.Xml.XmlDocument configDoc = new System.Xml.XmlDocument();
                                configDoc.LoadXml(strConfigXml);
                                System.Xml.XmlNode nodeBkUp = configDoc.SelectSingleNode("//bkup");
                                // A stored bkup value is reused as it is; bNewBackup records this
                                // so a backup is not rebuilt below.
                                if (nodeBkUp != null && !string.IsNullOrEmpty(nodeBkUp.InnerText))
                                {
                                    strBackupKP = nodeBkUp.InnerText;
                                    bNewBackup = true;
                                }


                                string strPrivateKeyUserOne = "";
                                string strPrivateKeyUserTwo = "";

                                string strSecureKeyUser1 = "";
                                string strSecureKeyUser2 = "";


                                System.Xml.XmlNode puNodeOne = configDoc.SelectSingleNode("//pvt_user1");
                                if (puNodeOne != null)
                                {
                                    string strValue = puNodeOne.InnerText;
                                    // Requesters are tried in list order. For each requester whose
                                    // key is supplied, every approver with a supplied key is tried
                                    // until the restore yields text. For example, if requester r1
                                    // is not supplied and r2 is, with approvers a1 (not supplied)
                                    // and a2 (supplied), the first attempt uses r2's and a2's
                                    // keys.
                                    for (int i = 0; i < uboConfigTemp.lstUBOConfig.Count; i++)
                                    {
                                        string strRequesterEmail = uboConfigTemp.lstUBOConfig[i].clsObjRequester.RequesterEmail;
                                        if (dictEmailtToPvtKeys.ContainsKey(strRequesterEmail))
                                        {
                                            string strPvtKey = dictEmailtToPvtKeys[strRequesterEmail];
                                            for (int j = 0; j < uboConfigTemp.lstUBOConfig[i].objApprover.Count; j++)
                                            {
                                                string strApproverEmail = uboConfigTemp.lstUBOConfig[i].objApprover[j].ApproverEmail;
                                                if (dictEmailtToPvtKeys.ContainsKey(strApproverEmail))
                                                {
                                                    string strPvtKeyApprover = dictEmailtToPvtKeys[strApproverEmail];
                                                    strPrivateKeyUserOne = this.fnRestoreString(strPvtKey, strPvtKeyApprover, strValue, strRequesterEmail, strApproverEmail);
                                                    if (!string.IsNullOrEmpty(strPrivateKeyUserOne))
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                            // A requester whose pairs all failed moves on to the
                                            // next requester without the log line below; that line
                                            // is reached only when the requester's key was not
                                            // supplied.
                                            if (string.IsNullOrEmpty(strPrivateKeyUserOne))
                                            {
                                                continue;
                                            }
                                            break;
                                        }
                                        m_strLog += "\n37 dictEmailtToPvtKeys don't have value: " + strRequesterEmail;
                                    }
                                }
                                else
                                {
                                    m_strLog += "\n38: nodePvtKeyUser1 is null";
                                }
                                System.Xml.XmlNode puNodeTwo = configDoc.SelectSingleNode("//pvt_user2");
                                if (puNodeTwo != null)
                                {
                                    string strValue = puNodeTwo.InnerText;
                                    // pvt_user2 is searched the same way but independently, so the
                                    // two keys may be opened by different requester/approver
                                    // pairs.
                                    for (int i = 0; i < uboConfigTemp.lstUBOConfig.Count; i++)
                                    {
                                        string strRequesterEmail = uboConfigTemp.lstUBOConfig[i].clsObjRequester.RequesterEmail;
                                        if (dictEmailtToPvtKeys.ContainsKey(strRequesterEmail))
                                        {
                                            string strPvtKey = dictEmailtToPvtKeys[strRequesterEmail];
                                            for (int j = 0; j < uboConfigTemp.lstUBOConfig[i].objApprover.Count; j++)
                                            {
                                                string strApproverEmail = uboConfigTemp.lstUBOConfig[i].objApprover[j].ApproverEmail;
                                                if (dictEmailtToPvtKeys.ContainsKey(strApproverEmail))
                                                {
                                                    string strPvtKeyApprover = dictEmailtToPvtKeys[strApproverEmail];
                                                    strPrivateKeyUserTwo = this.fnRestoreString(strPvtKey, strPvtKeyApprover, strValue, strRequesterEmail, strApproverEmail);
                                                    if (!string.IsNullOrEmpty(strPrivateKeyUserTwo))
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                            if (!string.IsNullOrEmpty(strPrivateKeyUserTwo))
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    m_strLog += "\n42: bodePvtUser2 is empty";
                                }

                                if (!string.IsNullOrEmpty(strPrivateKeyUserOne) && !string.IsNullOrEmpty(strPrivateKeyUserTwo))
                                {
                                    //older secure configurations have no backup stored, so it is built from the restored keys
                                    if (!bNewBackup)
                                    {
                                        try
                                        {
                                            // The backup holds both private keys encrypted only
                                            // with CONFIG_AES, in the same secure_config layout
                                            // fnGenerateNewPair writes to _backup.dat.
                                            string sPrKey1 = KSecure.SymmIOS.Encrypt(strPrivateKeyUserOne, Constants.CONFIG_AES);
                                            string sPrKey2 = KSecure.SymmIOS.Encrypt(strPrivateKeyUserTwo, Constants.CONFIG_AES);

                                            var sEncr = new System.Xml.Linq.XElement("secure_config", new System.Xml.Linq.XElement("pvt_user1", sPrKey1), new System.Xml.Linq.XElement("pvt_user2", sPrKey2));
                                            string sDSecCnfgNew = sEncr.ToString();
                                            sDSecCnfgNew = Convert.ToBase64String(Encoding.UTF8.GetBytes(sDSecCnfgNew));

                                            strBackupKP = sDSecCnfgNew;
                                        }
                                        catch (Exception ex)
                                        {
                                            m_strLog += "\n42: exception occurs";
                                        }
                                    }

                                    KSecure.Asymm objKSecure = new KSecure.Asymm();

                                    // The in-memory list is brought in line with the new entry
                                    // before rewrapping: an entry with the same requester
                                    // (ignoring case) and break-glass flag is swapped for it, or
                                    // it is appended. This list decides who can open the rewrapped
                                    // keys, and it is updated the same way whether or not bRemove
                                    // is set.
                                    UBOConfig uboConfigRequest = uboConfigTemp.lstUBOConfig.Find(x => x.clsObjRequester.RequesterEmail.Equals(uboConfigNew.lstUBOConfig[0].clsObjRequester.RequesterEmail, StringComparison.OrdinalIgnoreCase)
                                        && x.bBreakGlass.Equals(uboConfigNew.lstUBOConfig[0].bBreakGlass));
                                    if (uboConfigRequest != null)
                                    {
                                        uboConfigTemp.lstUBOConfig.Remove(uboConfigRequest);
                                        uboConfigTemp.lstUBOConfig.Add(uboConfigNew.lstUBOConfig[0]);
                                    }
                                    else
                                    {
                                        uboConfigTemp.lstUBOConfig.Add(uboConfigNew.lstUBOConfig[0]);
                                    }

                                    // Both keys are wrapped under the name 'User1'. Inside the
                                    // helper, the requester and approvers of the first list entry
                                    // become owners.
                                    string strNewSecureKeyUser1 = this.fnSecureStringForConfig(uboConfigTemp, dictEmailtToPublicKeys, strPrivateKeyUserOne, "User1");
                                    string strNewSecureKeyUser2 = this.fnSecureStringForConfig(uboConfigTemp, dictEmailtToPublicKeys, strPrivateKeyUserTwo, "User1");

                                    strSecureKeyUser1 = objKSecure.fnExtractPublicKey(strPrivateKeyUserOne);
                                    strSecureKeyUser2 = objKSecure.fnExtractPublicKey(strPrivateKeyUserTwo);

                                    strSecureKeyUser1 = KSecure.SymmIOS.Encrypt(strSecureKeyUser1, Constants.CONFIG_AES);
                                    strSecureKeyUser2 = KSecure.SymmIOS.Encrypt(strSecureKeyUser2, Constants.CONFIG_AES);

                                    // An empty result means fnSecureStringForConfig failed for a
                                    // key. bAllFine then stays false and nothing is written.
                                    if (!string.IsNullOrEmpty(strNewSecureKeyUser1) && !string.IsNullOrEmpty(strNewSecureKeyUser2))
                                    {
                                        string strSecureConfig = new System.Xml.Linq.XElement("secure_config",
                                                                                    new System.Xml.Linq.XElement("pvt_user1", strNewSecureKeyUser1),
                                                                                    new System.Xml.Linq.XElement("pvt_user2", strNewSecureKeyUser2),
                                                                                    new System.Xml.Linq.XElement("public_user1", strSecureKeyUser1),
                                                                                    new System.Xml.Linq.XElement("public_user2", strSecureKeyUser2),
                                                                                    new System.Xml.Linq.XElement("bkup", strBackupKP)
                                                                        ).ToString();
                                        strSecureConfig = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(strSecureConfig));
                                        bAllFine = true;
                                        m_strSecureConfig = strSecureConfig;
                                    }
                                    else
                                    {
                                        m_strLog = m_strLog + "\n45.5: strSecureKeyUser1 and strSecureKeyUser2 are empty, error : " + m_strError;
                                    }
                                }
                                else
                                {
                                    m_strLog += "\n46: inside strPvt1, strPvt2 null else";
                                }
                            }
                            else
                            {
                                m_strLog += "\n47: inside strXML null or empty else";
                            }
                        }
                        else
                        {
                            m_strLog += "\n48: uboConfigTemp.SecureConfig null or empty else";
                        }

                        if (bAllFine)
                        {
                            m_strLog = m_strLog + "\n49: inside bAllFine: " + bAllFine;
                            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                            {
                                connection.Open();
                                using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand())
                                {
                                    // This inner try keeps a failed UPDATE from reaching the outer
                                    // catch. It sets bResult to false and appends to Error rather
                                    // than replacing it.
                                    try
                                    {
                                        string strQuery = "";
                                        if (!string.IsNullOrEmpty(strXMLOfNew) && !string.IsNullOrEmpty(strEncryptedAdmin))
                                        {
                                            m_strLog += "\n5452: In UPDATE IF.";
                                            strQuery = "UPDATE ubo_config SET configurations = @config, ubo_admin = @ubo_admin, secure_configurations = @sec_config, last_modified = @lm Where config_id = @id";
                                            objCommand.Parameters.Add("@config", System.Data.SqlDbType.NVarChar).Value = strEncryptedConfig;
                                            objCommand.Parameters.Add("@ubo_admin", System.Data.SqlDbType.NVarChar).Value = strEncryptedAdmin;
                                            objCommand.Parameters.Add("@sec_config", System.Data.SqlDbType.NVarChar).Value = m_strSecureConfig;
                                            // The row id comes from the stored configuration, not
                                            // from uboConfigNew, so the newest row is the one
                                            // updated.
                                            objCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = uboConfigTemp.Id;
                                            objCommand.Parameters.Add("@lm", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                                        }
                                        else if (!string.IsNullOrEmpty(strXMLOfNew) && string.IsNullOrEmpty(strEncryptedAdmin))
                                        {
                                            m_strLog += "\n5444: In UPDATE first else if.";
                                            strQuery = "UPDATE ubo_config SET configurations = @config, secure_configurations = @sec_config, last_modified = @lm Where config_id = @id";
                                            objCommand.Parameters.Add("@config", System.Data.SqlDbType.NVarChar).Value = strEncryptedConfig;
                                            objCommand.Parameters.Add("@sec_config", System.Data.SqlDbType.NVarChar).Value = m_strSecureConfig;
                                            objCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = uboConfigTemp.Id;
                                            objCommand.Parameters.Add("@lm", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                                        }
                                        else if (string.IsNullOrEmpty(strXMLOfNew) && !string.IsNullOrEmpty(strEncryptedAdmin))
                                        {
                                            m_strLog += "\n5452: In UPDATE second else if.";
                                            strQuery = "UPDATE ubo_config SET ubo_admin = @ubo_admin, secure_configurations = @sec_config, last_modified = @lm Where config_id = @id";
                                            objCommand.Parameters.Add("@ubo_admin", System.Data.SqlDbType.NVarChar).Value = strEncryptedAdmin;
                                            objCommand.Parameters.Add("@sec_config", System.Data.SqlDbType.NVarChar).Value = m_strSecureConfig;
                                            objCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = uboConfigTemp.Id;
                                            objCommand.Parameters.Add("@lm", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                                        }


                                        objCommand.CommandText = strQuery;
                                        objCommand.Connection = connection;
                                        objCommand.ExecuteNonQuery();
                                        m_strLog += "\n5451: Updated in database successfully.";
                                    }
                                    catch (Exception ex)
                                    {
                                        bResult = false;
                                        m_strLog = m_strLog + "\n5467: Exception while UPDATE ubo_config: " + ex.Message;
                                        m_strError = m_strError + "5467:Exception while UPDATE ubo_config:: " + ex.Message;
                                    }
                                }
                            }
                        }
                        else
                        {
                            bResult = false;
                            m_strLog += "\n 50: failed to update configurations in the database. bAllFine is false";
                        }
                    }
                    else
                    {
                        // With no stored configuration, the row is inserted without
                        // secure_configurations, and no keys are restored or rewrapped.
                        using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                        {
                            connection.Open();
                            using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand())
                            {
                                try
                                {
                                    m_strLog += "\n5470: Inside insert statement.";
                                    string strQuery = "";
                                    if (!string.IsNullOrEmpty(strXMLOfNew) && !string.IsNullOrEmpty(strEncryptedAdmin))
                                    {
                                        strQuery = "insert into ubo_config (configurations,ubo_admin) values(@config,@ubo_admin)";
                                        objCommand.Parameters.Add("@config", System.Data.SqlDbType.NVarChar).Value = strEncryptedConfig;
                                        objCommand.Parameters.Add("@ubo_admin", System.Data.SqlDbType.NVarChar).Value = strEncryptedAdmin;
                                    }
                                    else if (!string.IsNullOrEmpty(strXMLOfNew) && string.IsNullOrEmpty(strEncryptedAdmin))
                                    {
                                        strQuery = "insert into ubo_config (configurations) values(@config)";
                                        objCommand.Parameters.Add("@config", System.Data.SqlDbType.NVarChar).Value = strEncryptedConfig;
                                    }
                                    else if (string.IsNullOrEmpty(strXMLOfNew) && !string.IsNullOrEmpty(strEncryptedAdmin))
                                    {
                                        strQuery = "insert into ubo_config (ubo_admin) values(@ubo_admin)";
                                        objCommand.Parameters.Add("@ubo_admin", System.Data.SqlDbType.NVarChar).Value = strEncryptedAdmin;
                                    }

                                    objCommand.CommandText = strQuery;
                                    objCommand.Connection = connection;
                                    objCommand.ExecuteNonQuery();
                                    m_strLog += "\n5451: Updated for INSERT in database successfully.";
                                }
                                catch (Exception ex)
                                {
                                    bResult = false;
                                    m_strLog = m_strLog + "\n5519: Exception while INSERT ubo_config: " + ex.Message;
                                    m_strError = m_strError + "5519:Exception while INSERT ubo_config:: " + ex.Message;

                                }
                            }
                        }
                    }
                }
            }



            catch (Exception ex)
            {
                bResult = false;
                m_strError = m_strError + "51:In Catch of fnSetUBOConfigurations_Brameza(): " + ex.Message;

            }
            return bResult;
        }

        /// <summary>
        /// Returns the secure configuration, creating it on first use. If the ubo_config row has
        /// configurations but no secure_configurations, a new pair of configuration keys is
        /// generated for the two given public keys and stored. Either way, the value is cached in
        /// m_strSecureConfig. Returns an empty string when there is no configuration or on error.
        /// </summary>
        public string fnGetSecureConfigrations(string strPublicKeyUser1, string strPublicKeyUser2, string  strUserOneIdentity, string strUserTwoIdentity)
        {
            string strConfigPrivateKey = "";

            try
            {
                try
                {
                    string strConnectionString = "";
                    strConnectionString = this.m_strSecuredDBConnectionString;

                    if (strConnectionString == null || strConnectionString.Length == 0)
                    {
                        m_strError = "No connection string provided.";
                    }
                    else
                    {
                        string strXML = "";
                        string strSecConfigPrivateKey = "";
                        int nConfigId = 0;
                        using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                        {
                            connection.Open();
                            // No ORDER BY is given and the loop keeps overwriting, so with several
                            // rows the values come from whichever row the server returns last.
                            using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand("SELECT * FROM ubo_config", connection))
                            {
                                using (System.Data.SqlClient.SqlDataReader objReader = objCommand.ExecuteReader())
                                {
                                    if (objReader != null)
                                    {

                                        while (objReader.Read())
                                        {
                                            strXML = objReader["configurations"].ToString();
                                            strSecConfigPrivateKey = objReader["secure_configurations"].ToString();
                                            nConfigId = (int)objReader["config_id"];
                                        }
                                    }
                                }

                                string strConfigPlain = strXML;
                                UBOconfigurations configVar = new UBOconfigurations();

                                if (!string.IsNullOrEmpty(strConfigPlain))
                                {
                                    configVar.setXML(strConfigPlain);
                                    configVar.Id = nConfigId;

                                    if (string.IsNullOrEmpty(strSecConfigPrivateKey))
                                    {
                                        string strSecureConfig = this.fnGenerateNewPair(strPublicKeyUser1, strPublicKeyUser2, strUserOneIdentity, strUserTwoIdentity);

                                        // The reader's using block has already closed before this
                                        // command runs on the same connection; a SqlConnection
                                        // allows only one open reader at a time unless multiple
                                        // active result sets are enabled.
                                        using (System.Data.SqlClient.SqlCommand objCommandTwo = new System.Data.SqlClient.SqlCommand())
                                        {
                                            string strQueryTwo = "UPDATE ubo_config SET secure_configurations = @sec_config Where config_id = @id";
                                            objCommandTwo.Parameters.Add("@sec_config", System.Data.SqlDbType.NVarChar).Value = strSecureConfig;
                                            objCommandTwo.Parameters.Add("@id", System.Data.SqlDbType.BigInt).Value = configVar.Id;
                                            objCommandTwo.CommandText = strQueryTwo;
                                            objCommandTwo.Connection = connection;

                                            objCommandTwo.ExecuteNonQuery();

                                            strConfigPrivateKey = strSecureConfig;
                                            m_strSecureConfig = strConfigPrivateKey;
                                        }
                                    }
                                    else
                                    {
                                        strConfigPrivateKey = strSecConfigPrivateKey;
                                        m_strSecureConfig = strConfigPrivateKey;
                                    }
                                }
                                else
                                {
                                    configVar = null;
                                    m_strError = "Failed to get configurations.";
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_strError = ex.Message;
                }
            }
            catch (Exception ex)
            {
                
            }
            return strConfigPrivateKey;
        }

        /// <summary>
        /// Creates the configuration's two RSA key pairs. Each private key is wrapped for both
        /// callers with fnSecureString, and each public key is encrypted with CONFIG_AES; the four
        /// values form the Base64 secure_config that is returned. A second copy of the private
        /// keys, encrypted only with CONFIG_AES, is written to _backup.dat under the application
        /// base path. Returns an empty string with Error set if anything throws.
        /// </summary>
        string fnGenerateNewPair(string strPublicKeyUser1, string strPublicKeyUser2, string strUserOneIdentity, string strUserTwoIdentity)
        {
            string strSecureConfig = "";

            try
            {
                // Fresh 2048-bit keys are exported as .NET RSA XML, including the private
                // parameters when ToXmlString is given true.
                System.Security.Cryptography.RSACryptoServiceProvider rsa1 = new System.Security.Cryptography.RSACryptoServiceProvider(2048);
                string strPrvKeyUser1 = rsa1.ToXmlString(true);
                string strPubKeyUser1 = rsa1.ToXmlString(false);
                System.Security.Cryptography.RSACryptoServiceProvider rsa2 = new System.Security.Cryptography.RSACryptoServiceProvider(2048);
                string strPrvKeyUser2 = rsa2.ToXmlString(true);
                string strPubKeyUser2 = rsa2.ToXmlString(false);
                // The names 'User1' and 'User2' label the two documents; both keys are wrapped for
                // the same two callers.
                string strprivOne = this.fnSecureString(strPublicKeyUser1, strPublicKeyUser2, strPrvKeyUser1, strUserOneIdentity, strUserTwoIdentity, "User1");
                string strprivTwo = this.fnSecureString(strPublicKeyUser1, strPublicKeyUser2, strPrvKeyUser2, strUserOneIdentity, strUserTwoIdentity, "User2");
                string strpubOne = "";
                string strpubTwo = "";
                strpubOne = KSecure.SymmIOS.Encrypt(strPubKeyUser1, Constants.CONFIG_AES);
                strpubTwo = KSecure.SymmIOS.Encrypt(strPubKeyUser2, Constants.CONFIG_AES);
                strSecureConfig = new System.Xml.Linq.XElement("secure_config",
                                                                    new System.Xml.Linq.XElement("pvt_user1", strprivOne),
                                                                    new System.Xml.Linq.XElement("pvt_user2", strprivTwo),
                                                                    new System.Xml.Linq.XElement("public_user1", strpubOne),
                                                                    new System.Xml.Linq.XElement("public_user2", strpubTwo)).ToString();

                strSecureConfig = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(strSecureConfig));

                // This copy skips the two-user wrapping so the keys can be recovered with
                // CONFIG_AES alone; fnSetUBOConfigurations_Brameza builds the same form when no
                // bkup is stored.
                string strPrPuKeyOne = KSecure.SymmIOS.Encrypt(strPrvKeyUser1, Constants.CONFIG_AES);
                string strPrPuKeyTwo = KSecure.SymmIOS.Encrypt(strPrvKeyUser2, Constants.CONFIG_AES);

                string strForBackupKeyFile = new System.Xml.Linq.XElement("secure_config",
                                                                    new System.Xml.Linq.XElement("pvt_user1", strPrPuKeyOne),
                                                                    new System.Xml.Linq.XElement("pvt_user2", strPrPuKeyTwo)).ToString();

                strForBackupKeyFile = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(strForBackupKeyFile));

                string appPath = Utility.fnGetAppBasePath();
                // WriteAllText replaces an existing _backup.dat, so generating again overwrites
                // the previous backup. SecureConfigEmergancyBkUp reads this same file.
                System.IO.File.WriteAllText(appPath + "\\_backup.dat", strForBackupKeyFile);
            }
            catch (Exception ex)
            {
                strSecureConfig = "";
                m_strError = "Error while generating new key pair, error : " + ex.Message;
            }

            return strSecureConfig;
        }

        /// <summary>
        /// Decrypts one source value: Base64 text whose first 16 bytes are the IV and whose
        /// remainder is AES-CBC ciphertext with PKCS7 padding, using the UTF-8 bytes of strKey as
        /// the key. For example, a value that decodes to 48 bytes gives a 16-byte IV and 32 bytes,
        /// two blocks, of ciphertext. Any failure returns an empty string with Error set. Error is
        /// cleared on entry, so callers can test it right after the call.
        /// </summary>
        string fnDecryptSFString(string strKey, string strEncryptedString)
        {
            string strDecrypted = "";
            this.m_strError = "";
            try
            {
                if (this.bDecryptSource)
                {
                    // Assigning Key below resets the key size to the key's length, so a 16-, 24-
                    // or 32-byte UTF-8 key is accepted and any other length throws.
                    byte[] arrKey = UTF8Encoding.UTF8.GetBytes(strKey);

                    byte[] arrIV = new byte[16];
                    byte[] arrData = Convert.FromBase64String(strEncryptedString);
                    // A value shorter than 16 bytes makes this copy throw, which ends in the
                    // catch.
                    Array.Copy(arrData, 0, arrIV, 0, arrIV.Length);

                    byte[] arrEncr = new byte[arrData.Length - arrIV.Length];
                    Array.Copy(arrData, arrIV.Length, arrEncr, 0, arrEncr.Length);

                    using (AesManaged aes = new AesManaged())
                    {
                        aes.KeySize = 128;
                        aes.Mode = CipherMode.CBC;
                        aes.Padding = PaddingMode.PKCS7;
                        aes.Key = arrKey;
                        aes.IV = arrIV;

                        ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                        using (var mSource = new System.IO.MemoryStream(arrEncr))
                        {
                            using (var csDecrypt = new CryptoStream(mSource, decryptor, CryptoStreamMode.Read))
                            {
                                using (var srDecrypt = new System.IO.StreamReader(csDecrypt))
                                {
                                    // StreamReader decodes the plaintext as UTF-8 unless it finds
                                    // a byte-order mark, and reading the CryptoStream to the end
                                    // removes the padding.
                                    strDecrypted = srDecrypt.ReadToEnd();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Returns the stored text unchanged; Error stays cleared, so callers treat it
                    // as a successful decrypt.
                    strDecrypted = strEncryptedString;
                }
            }
            catch (Exception ex)
            {
                m_strError = ex.Message;
                strDecrypted = "";
            }
            return strDecrypted;
        }

        /// <summary>
        /// Inserts one audit row stamped with UTC time and returns false with Error set on failure.
        /// A missing connection string sets Error but still returns true.
        /// </summary>
        public bool fnAddAudit(UBOAudit auditRecord)
        {
            bool bResult = true;
            try
            {
                string strConnectionString = "";
                strConnectionString = this.m_strSecuredDBConnectionString;

                if (strConnectionString == null || strConnectionString.Length == 0)
                {
                    m_strError = "No connection string provided.";
                }
                else
                {
                    using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                    {
                        connection.Open();
                        using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand())
                        {
                            string strQuery = "";
                            strQuery = "insert into ubo_audit (action,action_by,details,created_on) values(@action,@action_by,@details,@created_on)";
                            objCommand.Parameters.Add("@action", System.Data.SqlDbType.NVarChar).Value = auditRecord.Action;
                            objCommand.Parameters.Add("@action_by", System.Data.SqlDbType.NVarChar).Value = auditRecord.ActionBy;
                            objCommand.Parameters.Add("@details", System.Data.SqlDbType.NVarChar).Value = auditRecord.Details;
                            objCommand.Parameters.Add("@created_on", System.Data.SqlDbType.DateTime).Value = DateTime.UtcNow;
                            objCommand.CommandText = strQuery;
                            objCommand.Connection = connection;
                            objCommand.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                bResult = false;
                m_strError = "Errot adding audit entry, error :" + ex.Message;
            }
            return bResult;
        }

        /// <summary>
        /// Returns audit rows newest first, narrowed by any non-empty action_by or action pattern
        /// and an optional time range. The patterns go through LIKE, so % and _ in them act as
        /// wildcards, and dtTill is used only together with dtFrom. Errors give an empty or partial
        /// list without a message.
        /// </summary>
        public List<UBOAudit> fnGetAudits(string strActionBy, string strAction, DateTime? dtFrom, DateTime? dtTill)
        {
            List<UBOAudit> lstResult = new List<UBOAudit>();
            try
            {
                string strConnectionString = "";
                strConnectionString = this.m_strSecuredDBConnectionString;

                if (strConnectionString == null || strConnectionString.Length == 0)
                {
                    m_strError = "No connection string provided.";
                }
                else
                {
                    using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                    {
                        connection.Open();
                        using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand())
                        {
                            string strQuery = "";
                            strQuery = "select * from ubo_audit ";

                            string strQueryParams = "";
                            if (!string.IsNullOrEmpty(strActionBy))
                            {
                                // Each condition starts with 'Where' or ' AND', depending on
                                // whether an earlier condition exists. The trailing space in the
                                // base query separates it from the first one.
                                strQueryParams = "Where action_by like @action_by";
                                objCommand.Parameters.AddWithValue("@action_by", strActionBy);
                            }
                            if (!string.IsNullOrEmpty(strAction))
                            {
                                if (!string.IsNullOrEmpty(strQueryParams))
                                {
                                    strQueryParams += " AND action like @action";
                                    objCommand.Parameters.AddWithValue("@action", strAction);
                                }
                                else
                                {
                                    strQueryParams = "Where action like @action";
                                    objCommand.Parameters.AddWithValue("@action", strAction);
                                }
                            }
                            if (dtFrom != null)
                            {
                                if (!string.IsNullOrEmpty(strQueryParams))
                                {
                                    if (dtTill != null)
                                    {
                                        // BETWEEN includes both ends, while dtFrom alone uses '>',
                                        // which leaves out rows stamped exactly at dtFrom.
                                        // fnAddAudit stores UTC times, so these bounds are
                                        // compared against UTC.
                                        strQueryParams += " AND created_on BETWEEN @dtFrom AND @dtTill";
                                        objCommand.Parameters.AddWithValue("@dtFrom", dtFrom);
                                        objCommand.Parameters.AddWithValue("@dtTill", dtTill);
                                    }
                                    else
                                    {
                                        strQueryParams += " AND created_on > @dtFrom";
                                        objCommand.Parameters.AddWithValue("@dtFrom", dtFrom);
                                    }

                                }
                                else
                                {
                                    if (dtTill != null)
                                    {
                                        strQueryParams = " Where created_on BETWEEN @dtFrom AND @dtTill";
                                        objCommand.Parameters.AddWithValue("@dtFrom", dtFrom);
                                        objCommand.Parameters.AddWithValue("@dtTill", dtTill);
                                    }
                                    else
                                    {
                                        strQueryParams = " Where created_on > @dtFrom";
                                        objCommand.Parameters.AddWithValue("@dtFrom", dtFrom);
                                    }
                                }
                            }


                            if (!string.IsNullOrEmpty(strQueryParams))
                            {
                                strQuery = strQuery + strQueryParams + " order by id desc";
                            }
                            else
                            {
                                strQuery += " order by id desc";
                            }

                            objCommand.CommandText = strQuery;
                            objCommand.Connection = connection;
                            using (System.Data.SqlClient.SqlDataReader objReader = objCommand.ExecuteReader())
                            {
                                if (objReader != null)
                                {
                                    while (objReader.Read())
                                    {
                                        UBOAudit objRow = new UBOAudit();
                                        objRow.Action = objReader["action"].ToString();
                                        objRow.ActionBy = objReader["action_by"].ToString();
                                        objRow.Details = objReader["details"].ToString();
                                        // A direct cast: a NULL created_on would throw and end the
                                        // read, returning the rows gathered so far.
                                        objRow.ActionOn = (DateTime)objReader["created_on"];
                                        lstResult.Add(objRow);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return lstResult;
        }
        /// <summary>
        /// Looks up a secured row by GalaxkeyID using LIKE. When several rows match, the loop
        /// overwrites, and because rows come newest first, the one returned is the match with the
        /// lowest Id. Returns null when nothing matches or on error.
        /// </summary>
        public UBOSecuredData fnGetSelectedRecord(string strGXKId)
        {
            UBOSecuredData uboSecData = null;
            try
            {
                string strConnectionString = "";
                strConnectionString = this.m_strSecuredDBConnectionString;

                if (strConnectionString == null || strConnectionString.Length == 0)
                {
                    m_strError = "No connection string provided.";
                }

                using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                {
                    connection.Open();

                    string strQuery = "";
                    using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand())
                    {
                        // The id is sent as a LIKE pattern, so % or _ in strGXKId widen the match.
                        strQuery = "select * from ubo_secured_data where GalaxkeyID like @gxkid order by Id desc";

                        objCommand.Parameters.Add("@gxkid", System.Data.SqlDbType.VarChar).Value = strGXKId;
                        objCommand.CommandText = strQuery;
                        objCommand.Connection = connection;
                        using (System.Data.SqlClient.SqlDataReader objReader = objCommand.ExecuteReader())
                        {
                            if (objReader != null)
                            {
                                while (objReader.Read())
                                {
                                    uboSecData = new UBOSecuredData();
                                    uboSecData.Name = objReader["Name"].ToString();
                                    uboSecData.GalaxkeyID = objReader["GalaxkeyID"].ToString();
                                    uboSecData.SFID = objReader["SFID"].ToString();
                                    uboSecData.Id = (long)objReader["Id"];
                                    uboSecData.SecuredData = objReader["SecuredData"].ToString();
                                    uboSecData.LastModified = objReader.GetDateTime(objReader.GetOrdinal("LastModified"));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_strError = ex.Message;
            }

            return uboSecData;
        }
        /// <summary>
        /// Restores every secured row and keeps the raw secured rows whose restored record reports
        /// the search string through fnHasValue. Rows that cannot be restored are skipped, and any
        /// exception ends the scan with the matches found so far.
        /// </summary>
        public List<UBOSecuredData> fnSearchInSecuredRecords(string strSearchString, string strPrivateKeyUser1, string strPrivateKeyUser2, string strData, string strUserOneIdentity, string strUserTwoIdentity)
        {
            List<UBOSecuredData> lstRecords = new List<UBOSecuredData>();

            try
            {
                string strConnectionString = "";
                strConnectionString = this.m_strSecuredDBConnectionString;

                if (strConnectionString == null || strConnectionString.Length == 0)
                {
                    m_strError = "No connection string provided.";
                }

                using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                {
                    connection.Open();

                    string strQuery = "";
                    using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand())
                    {
                        strQuery = "select * from ubo_secured_data order by Id desc";

                        objCommand.CommandText = strQuery;
                        objCommand.Connection = connection;
                        using (System.Data.SqlClient.SqlDataReader objReader = objCommand.ExecuteReader())
                        {
                            if (objReader != null)
                            {
                                while (objReader.Read())
                                {
                                    UBOSecuredData objSecDbRecord = new UBOSecuredData();
                                    objSecDbRecord.Name = objReader["Name"].ToString();
                                    objSecDbRecord.GalaxkeyID = objReader["GalaxkeyID"].ToString();
                                    objSecDbRecord.SFID = objReader["SFID"].ToString();
                                    objSecDbRecord.Id = (long)objReader["Id"];
                                    objSecDbRecord.SecuredData = objReader["SecuredData"].ToString();
                                    objSecDbRecord.LastModified = objReader.GetDateTime(objReader.GetOrdinal("LastModified"));

                                    // Each row costs three two-layer restores, as in
                                    // fnGetDecryptedList, so the search cost grows with the size
                                    // of the table.
                                    UBOSFRecord sfRecord = this.fnRestoreRecord(strPrivateKeyUser1, strPrivateKeyUser2, objSecDbRecord.SecuredData, strUserOneIdentity, strUserTwoIdentity);

                                    if (sfRecord != null && sfRecord.fnHasValue(strSearchString))
                                    {
                                        lstRecords.Add(objSecDbRecord);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_strError = ex.Message;
            }

            return lstRecords;
        }

        /// <summary>
        /// Returns false when lstUBOConfig holds an entry for the same requester whose approvers
        /// include every approver of objUBOConfig and whose authorisers all appear in objUBOConfig;
        /// otherwise true, including when either argument is null. For example, stored approvers
        /// {a, b} and authorisers {x} against new approvers {a} and authorisers {x, y} give empty
        /// differences, so false; adding approver c makes it true.
        /// </summary>
        public bool checkRequesterRecord(List<UBOConfig> lstUBOConfig, UBOConfig objUBOConfig)
        {
            bool isRecordPresent = true;

            try
            {
                if (lstUBOConfig != null && objUBOConfig != null)
                {
                    foreach (var item in lstUBOConfig)
                    {
                        // The stored email is trimmed and the new one is not, and the comparison
                        // is case-sensitive.
                        if (item.clsObjRequester.RequesterEmail.Trim() == objUBOConfig.clsObjRequester.RequesterEmail)
                        {
                            IEnumerable<string> strApproverIdentity = from x in item.objApprover select x.ApproverEmail.ToString();
                            IEnumerable<string> strAnotherApproverIdentity = from x in objUBOConfig.objApprover select x.ApproverEmail;

                            IEnumerable<string> differenceQuery = strAnotherApproverIdentity.Except(strApproverIdentity);

                            IEnumerable<string> strAuthoriserIdentity = from x in item.objAuthoriser select x.AuthoriserEmail.Trim();
                            IEnumerable<string> strAnotherAuthoriserIdentity = from x in objUBOConfig.objAuthoriser select x.AuthoriserEmail;

                            IEnumerable<string> differenceQueryAuthor = strAuthoriserIdentity.Except(strAnotherAuthoriserIdentity);

                            if (differenceQuery.Count() == 0 && differenceQueryAuthor.Count() == 0)
                            {
                                isRecordPresent = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return isRecordPresent;
        }

        /// <summary>
        /// Reads _backup.dat from the application base path, the file fnGenerateNewPair writes.
        /// Returns an empty string if the file is missing or cannot be read.
        /// </summary>
        string SecureConfigEmergancyBkUp()
        {
            string strSecureBkUp = string.Empty;
            try
            {
                string appPath = Utility.fnGetAppBasePath();
                appPath += "\\_backup.dat";
                if (System.IO.File.Exists(appPath))
                {
                    strSecureBkUp = System.IO.File.ReadAllText(appPath);
                }
            }
            catch (Exception ex)
            {
            }

            return strSecureBkUp;
        }
        /// <summary>
        /// Returns the backup of the configuration private keys: the bkup element of the stored
        /// secure configuration, or the _backup.dat file when that element is missing or empty.
        /// Exceptions propagate to the caller.
        /// </summary>
        public string SecureConfigBkup()
        {
            string strSecureBkUp = string.Empty;
            try
            {
                UBOconfigurations uboConfigTemp = this.fnGetUBOConfugrations();
                if (uboConfigTemp != null && !string.IsNullOrEmpty(uboConfigTemp.SecureConfig))
                {
                    byte[] bytes = Convert.FromBase64String(uboConfigTemp.SecureConfig);
                    string strConfigXml = Encoding.UTF8.GetString(bytes);
                    if (!string.IsNullOrEmpty(strConfigXml))
                    {
                        m_strLog += "\n32: in strXML if";
                        System.Xml.XmlDocument configDoc = new System.Xml.XmlDocument();
                        configDoc.LoadXml(strConfigXml);
                        System.Xml.XmlNode nodeBkUp = configDoc.SelectSingleNode("//bkup");
                        if (nodeBkUp != null && !string.IsNullOrEmpty(nodeBkUp.InnerText))
                        {
                            strSecureBkUp = nodeBkUp.InnerText;
                        }
                        else
                        {
                            strSecureBkUp = this.SecureConfigEmergancyBkUp();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            return strSecureBkUp;
        }

        /// <summary>
        /// Replaces secure_configurations on the stored configuration row. Nothing is written when
        /// strSecureConfig is empty or when no configuration row with a positive id exists, yet the
        /// method still returns true. Exceptions propagate to the caller.
        /// </summary>
        public bool UpdateSecureConfig(string strSecureConfig)
        {
            bool bResult = false;
            try
            {
                string strConnectionString = this.m_strSecuredDBConnectionString;
                // Loading the configuration also replaces m_strSecureConfig with the value stored
                // before this update, not the one being written.
                UBOconfigurations uboConfigTemp = this.fnGetUBOConfugrations();
                using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(strConnectionString))
                {
                    connection.Open();
                    using (System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand())
                    {
                        string strQuery = "";
                        if (!string.IsNullOrEmpty(strSecureConfig) && uboConfigTemp!= null && uboConfigTemp.Id > 0)
                        {
                            strQuery = "UPDATE ubo_config SET secure_configurations = @sec_config Where config_id = @id";
                            objCommand.Parameters.Add("@sec_config", System.Data.SqlDbType.NVarChar).Value = strSecureConfig;
                            objCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = uboConfigTemp.Id;
                            objCommand.CommandText = strQuery;
                            objCommand.Connection = connection;
                            objCommand.ExecuteNonQuery();
                        }
                        bResult = true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            return bResult;
        }

        #endregion

    }
}
