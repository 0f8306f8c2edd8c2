/*
 * Holds one flat record of person, address, company and request details as public text and date
 * fields, and converts it to XML, back from XML, or to a quoted CSV row. getXML writes the fields
 * as children of a root element named ubo, and setXML reads such a document back by matching each
 * child element name in a case-sensitive switch, so the element names in the two methods must stay
 * identical for a value to survive a round trip. getCSV writes an optional header line and one
 * data row whose columns must line up with that header, escaping text through fnCsvValue.
 * fnHasValue runs a case-insensitive substring search over a subset of the text fields. Each
 * public method catches its own exceptions, so callers learn of trouble only through the returned
 * value.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace UBODataManager
{
    public class UBOSFRecord
    {
        /// <summary>
        /// Text fields start as empty strings, so a fresh record writes empty XML elements and
        /// empty quoted CSV cells. fnHasValue calls IndexOf on several of them directly and relies
        /// on none of them being null.
        /// </summary>
        public string strTitle = "";
        public string strGender = "";
        public string strGivenName = "";
        public string strFamilyName = "";
        /// <summary>
        /// Birth, passport and registration dates in this block are plain strings, not DateTime, so
        /// they pass through XML and CSV as text with no format check or conversion.
        /// </summary>
        public string strDOB = "";
        public string strPlaceOfBirth = "";
        public string strPassportNo = "";
        public string strPassportExpiryDate = "";
        public string strNationality = "";
        /// <summary>
        /// strPhone and strPhoneNumber are separate fields with separate XML elements (phone,
        /// phonenumber) and separate CSV columns; setting one does not affect the other.
        /// </summary>
        public string strPhone = "";
        public string strEmailAddress = "";
        public string strCurrentName = "";
        public string strDateOfRegistration = "";
        public string strPlaceOfRegistration = "";
        public string strPhoneNumber = "";
        public string strApartmentOrVillaNumber = "";
        public string strBuildingName = "";
        public string strStreetAddress = "";
        /// <summary>
        /// strPOBox and strPO_Postcode are also distinct: pobox and po_postcode in XML, POBox and
        /// PO_Postcode in CSV.
        /// </summary>
        public string strPOBox = "";
        public string strCityTown = "";
        public string strEmiratesStateProvince = "";
        public string strPostCode = "";
        public string strAmendment = "";
        /// <summary>
        /// The three strGalaxkey fields are written and read under the XML elements quatefenid,
        /// quatefenremarks and quatefenstatus; getCSV has no columns for them, so Benefits follows
        /// Amendment directly in the CSV.
        /// </summary>
        public string strGalaxkeyID = "";
        public string strGalaxkeyRemarks = "";
        public string strGalaxkeyStatus = "";
        public string strBenefits = "";
        public string strShareholderName = "";
        public string strServiceRequestNo = "";
        public string strRelatedAmendment = "";
        public string strCompanyBP = "";
        public string strCompanyRegistrationNo = "";
        /// <summary>
        /// dtCreatedOn and dtModifiedOn appear only in the XML, as createdon and modifiedon, not in
        /// the CSV. As DateTime structs they default to DateTime.MinValue, so an unset date still
        /// writes a formatted date string rather than an empty element.
        /// </summary>
        public DateTime dtCreatedOn;
        public DateTime dtModifiedOn;
        /// <summary>
        /// Written as the XML element id and as the thirtieth CSV column, headed Id, right after
        /// CompanyRegistrationNo.
        /// </summary>
        public string strId = "";
        public string strMiddlename = "";
        public string strFormername = "";
        public string strPassport_date_of_Issuance = "";
        public string strPlace_of_issuance = "";
        public string strDate_of_becoming_UBO = "";
        public string strIncome_source = "";
        public string strWealth_Source_country = "";
        public string strEntity_type = "";
        public string strRegulator_name = "";
        /// <summary>
        /// Stored under the XML element is_difc_entity and the CSV header IS_DIFC_Entity; the field
        /// name matches neither, so trace this value by those two names.
        /// </summary>
        public string strIS_SYVETIA_Entity = "";
        public string strEntity_Name = "";
        public string strPO_Postcode = "";
        public string strFund_orgin = "";
        public string strFund_orgin_country = "";
        public string strType = "";
        public string strInserted_By = "";
        public string strLast_Modified_By = "";
        /// <summary>
        /// Its XML element is the upper-case name SFID, and setXML matches it case-sensitively, so
        /// an element spelled sfid would be ignored.
        /// </summary>
        public string strSFID = "";
        public string strUBOBPNumber = "";
        /// <summary>
        /// Written as the XML element bc_entity and under the CSV header BC Name, the only header
        /// with a space in it.
        /// </summary>
        public string strBCEntity = "";
        public string strEncryptedRecordID = "";

        /// <summary>
        /// These request and record dates are DateTime values: they are formatted with
        /// Constants.DATE_FORMAT on output and parsed with the same format on input, and any that
        /// is never set stays at DateTime.MinValue.
        /// </summary>
        public DateTime SR_Creation_Date;
        public DateTime SR_LastModified;
        public DateTime SR_SubmittedDate;
        public string strUBOStatus = "";
        public DateTime UBO_Creation_Date;
        public string strUBO_ExemptReason = "";
        public string strUBO_Country = "";
        public string strUBO_ChangeHistory = "";
        public string strType_Indiv_ownership = "";
        public string strUBO_direct_indirect = "";
        /// <summary>
        /// Cessation_Date is a string, not a DateTime, so it is copied as text in both directions.
        /// Its XML element, cessation_Date, has a capital D, which the setXML label must match.
        /// </summary>
        public string Cessation_Date = "";
        /// <summary>
        /// The Old_ fields are plain text carried through unchanged; the element old_givenName has
        /// a capital N, and the switch in setXML depends on that exact casing.
        /// </summary>
        public string Old_GivenName = "";
        public string Old_Family_name = "";
        public string Old_Nationality = "";
        public string Old_Passport_no = "";
        public string Old_DOB = "";
        public string Old_Email = "";
        /// <summary>
        /// The three additional dates follow the same DateTime rules as the request dates. In XML
        /// they come after additional_field_3, while in CSV they come before Additional_Field_1,
        /// which matters only to readers that go by position.
        /// </summary>
        public DateTime Additional_Date_1;
        public DateTime Additional_Date_2;
        public DateTime Additional_Date_3;
        /// <summary>
        /// Twenty-three spare text fields, each written and read as additional_field_N in XML and
        /// Additional_Field_N in the CSV header.
        /// </summary>
        public string Additional_Field_1 = "";
        public string Additional_Field_2 = "";
        public string Additional_Field_3 = "";
        public string Additional_Field_4 = "";
        public string Additional_Field_5 = "";
        public string Additional_Field_6 = "";
        public string Additional_Field_7 = "";
        public string Additional_Field_8 = "";
        public string Additional_Field_9 = "";
        public string Additional_Field_10 = "";
        public string Additional_Field_11 = "";
        public string Additional_Field_12 = "";
        public string Additional_Field_13 = "";
        public string Additional_Field_14 = "";
        public string Additional_Field_15 = "";
        public string Additional_Field_16 = "";
        public string Additional_Field_17 = "";
        public string Additional_Field_18 = "";
        public string Additional_Field_19 = "";
        public string Additional_Field_20 = "";
        public string Additional_Field_21 = "";
        public string Additional_Field_22 = "";
        public string Additional_Field_23 = "";

        /// <summary>
        /// Builds the record as an XElement tree and returns its string form. XElement escapes
        /// characters such as &amp; and &lt; in the values, so the field text needs no preparation
        /// here. DateTime fields are formatted with Constants.DATE_FORMAT, and the element names
        /// double as the keys setXML switches on.
        /// </summary>
        public string getXML()
        {
            string result = "";
            try
            {
                // The child order sets the document order, but setXML finds elements by name, not
                // position. Renaming an element here without changing the matching case label in
                // setXML means that field is no longer read back. XElement.ToString returns
                // indented text without an XML declaration.
                result = new XElement("ubo",
                                            new XElement("title", this.strTitle),
                                            new XElement("gender", this.strGender),
                                            new XElement("givenname", this.strGivenName),
                                            new XElement("familyname", this.strFamilyName),
                                            new XElement("dob", this.strDOB),
                                            new XElement("placeofbirth", this.strPlaceOfBirth),
                                            new XElement("passportno", this.strPassportNo),
                                            new XElement("passportexpiry", this.strPassportExpiryDate),
                                            new XElement("nationality", this.strNationality),
                                            new XElement("phone", this.strPhone),
                                            new XElement("email", this.strEmailAddress),
                                            new XElement("currentname", this.strCurrentName),
                                            new XElement("dateofreg", this.strDateOfRegistration),
                                            new XElement("placeofreg", this.strPlaceOfRegistration),
                                            new XElement("phonenumber", this.strPhoneNumber),
                                            new XElement("aptno", this.strApartmentOrVillaNumber),
                                            new XElement("buildingname", this.strBuildingName),
                                            new XElement("streetaddr", this.strStreetAddress),
                                            new XElement("pobox", this.strPOBox),
                                            new XElement("city", this.strCityTown),
                                            new XElement("emiratessp", this.strEmiratesStateProvince),
                                            new XElement("postcode", this.strPostCode),
                                            new XElement("amendment", this.strAmendment),
                                            new XElement("quatefenid", this.strGalaxkeyID),
                                            new XElement("quatefenremarks", this.strGalaxkeyRemarks),
                                            new XElement("quatefenstatus", this.strGalaxkeyStatus),
                                            new XElement("benefits", this.strBenefits),
                                            new XElement("shareholder", this.strShareholderName),
                                            new XElement("servicerequestno", this.strServiceRequestNo),
                                            new XElement("relatedamendment", this.strRelatedAmendment),
                                            new XElement("companybp", this.strCompanyBP),
                                            new XElement("companyregno", this.strCompanyRegistrationNo),
                                            new XElement("createdon", this.dtCreatedOn.ToString(Constants.DATE_FORMAT)),
                                            new XElement("modifiedon", this.dtModifiedOn.ToString(Constants.DATE_FORMAT)),
                                            new XElement("middlename", strMiddlename),
                                            new XElement("formername", strFormername),
                                            new XElement("passport_date_of_issuance", strPassport_date_of_Issuance),
                                            new XElement("place_of_issuance", strPlace_of_issuance),
                                            new XElement("date_of_becoming_ubo", strDate_of_becoming_UBO),
                                            new XElement("income_source", strIncome_source),
                                            new XElement("wealth_source_country", strWealth_Source_country),
                                            new XElement("entity_type", strEntity_type),
                                            new XElement("regulator_name", strRegulator_name),
                                            new XElement("is_difc_entity", strIS_SYVETIA_Entity),
                                            new XElement("entity_name", strEntity_Name),
                                            new XElement("po_postcode", strPO_Postcode),
                                            new XElement("fund_orgin", strFund_orgin),
                                            new XElement("fund_orgin_country", strFund_orgin_country),
                                            new XElement("type", strType),
                                            new XElement("inserted_by", strInserted_By),
                                            new XElement("last_modified_by", strLast_Modified_By),
                                            new XElement("SFID", strSFID),
                                            new XElement("ubo_bpno", strUBOBPNumber),
                                            new XElement("bc_entity", strBCEntity),
                                            new XElement("id", strId),
                                            new XElement("srcreationdate", SR_Creation_Date.ToString(Constants.DATE_FORMAT)),
                                            new XElement("srlastmodified", SR_LastModified.ToString(Constants.DATE_FORMAT)),
                                            new XElement("srsubmitteddate", SR_SubmittedDate.ToString(Constants.DATE_FORMAT)),
                                            new XElement("ubostatus", strUBOStatus),
                                            new XElement("ubocreationdate", UBO_Creation_Date.ToString(Constants.DATE_FORMAT)),
                                            new XElement("uboexemptreason", strUBO_ExemptReason),
                                            new XElement("ubocountry", strUBO_Country),
                                            new XElement("ubochangehhistory", strUBO_ChangeHistory),
                                            new XElement("typeindivownership", strType_Indiv_ownership),
                                            new XElement("ubodirectindirect", strUBO_direct_indirect),
                                            new XElement("cessation_Date", Cessation_Date),
                                            new XElement("old_givenName", Old_GivenName),
                                            new XElement("old_family_name", Old_Family_name),
                                            new XElement("old_nationality", Old_Nationality),
                                            new XElement("old_passport_no", Old_Passport_no),
                                            new XElement("old_dob", Old_DOB),
                                            new XElement("old_email", Old_Email),
                                            new XElement("additional_field_1", Additional_Field_1),
                                            new XElement("additional_field_2", Additional_Field_2),
                                            new XElement("additional_field_3", Additional_Field_3),
                                            new XElement("additional_date_1", Additional_Date_1.ToString(Constants.DATE_FORMAT)),
                                            new XElement("additional_date_2", Additional_Date_2.ToString(Constants.DATE_FORMAT)),
                                            new XElement("additional_date_3", Additional_Date_3.ToString(Constants.DATE_FORMAT)),
                                            new XElement("additional_field_4", Additional_Field_4),
                                            new XElement("additional_field_5", Additional_Field_5),
                                            new XElement("additional_field_6", Additional_Field_6),
                                            new XElement("additional_field_7", Additional_Field_7),
                                            new XElement("additional_field_8", Additional_Field_8),
                                            new XElement("additional_field_9", Additional_Field_9),
                                            new XElement("additional_field_10", Additional_Field_10),
                                            new XElement("additional_field_11", Additional_Field_11),
                                            new XElement("additional_field_12", Additional_Field_12),
                                            new XElement("additional_field_13", Additional_Field_13),
                                            new XElement("additional_field_14", Additional_Field_14),
                                            new XElement("additional_field_15", Additional_Field_15),
                                            new XElement("additional_field_16", Additional_Field_16),
                                            new XElement("additional_field_17", Additional_Field_17),
                                            new XElement("additional_field_18", Additional_Field_18),
                                            new XElement("additional_field_19", Additional_Field_19),
                                            new XElement("additional_field_20", Additional_Field_20),
                                            new XElement("additional_field_21", Additional_Field_21),
                                            new XElement("additional_field_22", Additional_Field_22),
                                            new XElement("additional_field_23", Additional_Field_23)).ToString();
            }
            catch (Exception ex)
            {
                // Any exception while building or formatting yields an empty string. A successful
                // call returns at least the ubo root with its children, so callers can treat an
                // empty result as failure.
                result = "";
            }
            return result;
        }
        /// <summary>
        /// Returns one CSV record, preceded by a header line when bWithHeader is true. The header
        /// ends with CRLF but the data row has no line terminator, so a caller joining several
        /// records supplies the separators itself and asks for the header only with the first
        /// record. Header and row each hold 93 columns in the same order; a new field must go into
        /// both lists at the same position, or every later column shifts under the wrong heading.
        /// </summary>
        public string getCSV(bool bWithHeader)
        {
            string result = "";
            try
            {
                // Header names are written without quotes, and each entry except the last carries
                // its own trailing comma, so the line ends without a stray separator.
                if (bWithHeader)
                {
                    // The first 50 headers, Title through BC Name, correspond one-to-one with the
                    // 50 values from strTitle through strBCEntity below.
                    result += "Title,";
                    result += "Gender,";
                    result += "GivenName,";
                    result += "FamilyName,";
                    result += "DOB,";
                    result += "PlaceOfBirth,";
                    result += "PassportNo,";
                    result += "PassportExpiryDate,";
                    result += "Nationality,";
                    result += "Phone,";
                    result += "EmailAddress,";
                    result += "CurrentName,";
                    result += "DateOfRegistration,";
                    result += "PlaceOfRegistration,";
                    result += "PhoneNumber,";
                    result += "ApartmentOrVillaNumber,";
                    result += "BuildingName,";
                    result += "StreetAddress,";
                    result += "POBox,";
                    result += "CityTown,";
                    result += "EmiratesStateProvince,";
                    result += "PostCode,";
                    result += "Amendment,";
                    // Benefits sits right after Amendment because the strGalaxkey fields have no
                    // CSV columns; the data row skips them at the same point.
                    result += "Benefits,";
                    result += "ShareholderName,";
                    result += "ServiceRequestNo,";
                    result += "RelatedAmendment,";
                    result += "CompanyBP,";
                    result += "CompanyRegistrationNo,";
                    result += "Id,";
                    result += "Middlename,";
                    result += "Formername,";
                    result += "Passport_date_of_Issuance,";
                    result += "Place_of_issuance,";
                    result += "Date_of_becoming_UBO,";
                    result += "Income_source,";
                    result += "Wealth_Source_country,";
                    result += "Entity_type,";
                    result += "Regulator_name,";
                    result += "IS_DIFC_Entity,";
                    result += "Entity_Name,";
                    result += "PO_Postcode,";
                    result += "Fund_orgin,";
                    result += "Fund_orgin_country,";
                    result += "Type,";
                    result += "Inserted_By,";
                    result += "Last_Modified_By,";
                    result += "Salesforce_ID,";
                    result += "UBOBPNumber,";
                    // This column holds strBCEntity. A space in an unquoted header is accepted by
                    // ordinary CSV readers, since only commas, quotes and line breaks need
                    // quoting.
                    result += "BC Name,";

                    // The remaining 43 headers, SR_Creation_Date through Additional_Field_23,
                    // correspond with the 43 values written from SR_Creation_Date onward.
                    result += "SR_Creation_Date,";
                    result += "SR_LastModified,";
                    result += "SR_SubmittedDate,";
                    result += "UBOStatus,";
                    result += "UBO_Creation_Date,";
                    result += "UBO_ExemptReason,";
                    result += "UBO_Country,";
                    result += "UBO_ChangeHistory,";
                    result += "Type_Indiv_ownership,";
                    result += "UBO_direct_indirect,";
                    result += "Cessation_Date,";
                    result += "Old_GivenName,";
                    result += "Old_Family_name,";
                    result += "Old_Nationality,";
                    result += "Old_Passport_no,";
                    result += "Old_DOB,";
                    result += "Old_Email,";
                    // The three date headers come before Additional_Field_1, matching the value
                    // order below, unlike the XML, where the dates follow additional_field_3.
                    result += "Additional_Date_1,";
                    result += "Additional_Date_2,";
                    result += "Additional_Date_3,";
                    result += "Additional_Field_1,";
                    result += "Additional_Field_2,";
                    result += "Additional_Field_3,";
                    result += "Additional_Field_4,";
                    result += "Additional_Field_5,";
                    result += "Additional_Field_6,";
                    result += "Additional_Field_7,";
                    result += "Additional_Field_8,";
                    result += "Additional_Field_9,";
                    result += "Additional_Field_10,";
                    result += "Additional_Field_11,";
                    result += "Additional_Field_12,";
                    result += "Additional_Field_13,";
                    result += "Additional_Field_14,";
                    result += "Additional_Field_15,";
                    result += "Additional_Field_16,";
                    result += "Additional_Field_17,";
                    result += "Additional_Field_18,";
                    result += "Additional_Field_19,";
                    result += "Additional_Field_20,";
                    result += "Additional_Field_21,";
                    result += "Additional_Field_22,";
                    // The last header has no trailing comma, so the header and the data row both
                    // end on a column name or value rather than on a separator.
                    result += "Additional_Field_23";



                    // CRLF closes the header so the data row starts on its own line.
                    result += "\r\n";
                }
                // Each text value is wrapped in double quotes after fnCsvValue doubles any quote
                // inside it, so commas, quotes and line breaks in a value stay within one field.
                // For example, the text He said "hi", ok is written as "He said ""hi"", ok"
                // followed by the separating comma.
                result += "\"" + fnCsvValue(this.strTitle) + "\",";
                result += "\"" + fnCsvValue(this.strGender) + "\",";
                result += "\"" + fnCsvValue(this.strGivenName) + "\",";
                result += "\"" + fnCsvValue(this.strFamilyName) + "\",";
                result += "\"" + fnCsvValue(this.strDOB) + "\",";
                result += "\"" + fnCsvValue(this.strPlaceOfBirth) + "\",";
                result += "\"" + fnCsvValue(this.strPassportNo) + "\",";
                result += "\"" + fnCsvValue(this.strPassportExpiryDate) + "\",";
                result += "\"" + fnCsvValue(this.strNationality) + "\",";
                result += "\"" + fnCsvValue(this.strPhone) + "\",";
                result += "\"" + fnCsvValue(this.strEmailAddress) + "\",";
                result += "\"" + fnCsvValue(this.strCurrentName) + "\",";
                result += "\"" + fnCsvValue(this.strDateOfRegistration) + "\",";
                result += "\"" + fnCsvValue(this.strPlaceOfRegistration) + "\",";
                result += "\"" + fnCsvValue(this.strPhoneNumber) + "\",";
                result += "\"" + fnCsvValue(this.strApartmentOrVillaNumber) + "\",";
                result += "\"" + fnCsvValue(this.strBuildingName) + "\",";
                result += "\"" + fnCsvValue(this.strStreetAddress) + "\",";
                result += "\"" + fnCsvValue(this.strPOBox) + "\",";
                result += "\"" + fnCsvValue(this.strCityTown) + "\",";
                result += "\"" + fnCsvValue(this.strEmiratesStateProvince) + "\",";
                result += "\"" + fnCsvValue(this.strPostCode) + "\",";
                result += "\"" + fnCsvValue(this.strAmendment) + "\",";
                result += "\"" + fnCsvValue(this.strBenefits) + "\",";
                result += "\"" + fnCsvValue(this.strShareholderName) + "\",";
                result += "\"" + fnCsvValue(this.strServiceRequestNo) + "\",";
                result += "\"" + fnCsvValue(this.strRelatedAmendment) + "\",";
                result += "\"" + fnCsvValue(this.strCompanyBP) + "\",";
                result += "\"" + fnCsvValue(this.strCompanyRegistrationNo) + "\",";
                // strId lands in the thirtieth column, under the Id header; the XML writes it far
                // later, as element id, because the two formats do not share an order.
                result += "\"" + fnCsvValue(this.strId) + "\",";
                result += "\"" + fnCsvValue(this.strMiddlename) + "\",";
                result += "\"" + fnCsvValue(this.strFormername) + "\",";
                result += "\"" + fnCsvValue(this.strPassport_date_of_Issuance) + "\",";
                result += "\"" + fnCsvValue(this.strPlace_of_issuance) + "\",";
                result += "\"" + fnCsvValue(this.strDate_of_becoming_UBO) + "\",";
                result += "\"" + fnCsvValue(this.strIncome_source) + "\",";
                result += "\"" + fnCsvValue(this.strWealth_Source_country) + "\",";
                result += "\"" + fnCsvValue(this.strEntity_type) + "\",";
                result += "\"" + fnCsvValue(this.strRegulator_name) + "\",";
                result += "\"" + fnCsvValue(this.strIS_SYVETIA_Entity) + "\",";
                result += "\"" + fnCsvValue(this.strEntity_Name) + "\",";
                result += "\"" + fnCsvValue(this.strPO_Postcode) + "\",";
                result += "\"" + fnCsvValue(this.strFund_orgin) + "\",";
                result += "\"" + fnCsvValue(this.strFund_orgin_country) + "\",";
                result += "\"" + fnCsvValue(this.strType) + "\",";
                result += "\"" + fnCsvValue(this.strInserted_By) + "\",";
                result += "\"" + fnCsvValue(this.strLast_Modified_By) + "\",";
                // strSFID is written under the header at the same position, the forty-ninth
                // column, just before strUBOBPNumber.
                result += "\"" + fnCsvValue(this.strSFID) + "\",";
                result += "\"" + fnCsvValue(this.strUBOBPNumber) + "\",";
                result += "\"" + fnCsvValue(this.strBCEntity) + "\",";
                // Dates skip fnCsvValue and go straight through DateTime.ToString with
                // Constants.DATE_FORMAT. An unset date writes DateTime.MinValue in that format
                // rather than an empty cell.
                result += "\"" + SR_Creation_Date.ToString(Constants.DATE_FORMAT) + "\",";
                result += "\"" + SR_LastModified.ToString(Constants.DATE_FORMAT) + "\",";
                result += "\"" + SR_SubmittedDate.ToString(Constants.DATE_FORMAT) + "\",";
                result += "\"" + fnCsvValue(strUBOStatus) + "\",";
                result += "\"" + UBO_Creation_Date.ToString(Constants.DATE_FORMAT) + "\",";
                result += "\"" + fnCsvValue(strUBO_ExemptReason) + "\",";
                result += "\"" + fnCsvValue(strUBO_Country) + "\",";
                result += "\"" + fnCsvValue(strUBO_ChangeHistory) + "\",";
                result += "\"" + fnCsvValue(strType_Indiv_ownership) + "\",";
                result += "\"" + fnCsvValue(strUBO_direct_indirect) + "\",";
                // Cessation_Date is text, so unlike the DateTime columns around it, it goes
                // through fnCsvValue and is written exactly as stored.
                result += "\"" + fnCsvValue(Cessation_Date) + "\",";
                result += "\"" + fnCsvValue(Old_GivenName) + "\",";
                result += "\"" + fnCsvValue(Old_Family_name) + "\",";
                result += "\"" + fnCsvValue(Old_Nationality) + "\",";
                result += "\"" + fnCsvValue(Old_Passport_no) + "\",";
                result += "\"" + fnCsvValue(Old_DOB) + "\",";
                result += "\"" + fnCsvValue(Old_Email) + "\",";
                result += "\"" + Additional_Date_1.ToString(Constants.DATE_FORMAT) + "\",";
                result += "\"" + Additional_Date_2.ToString(Constants.DATE_FORMAT) + "\",";
                result += "\"" + Additional_Date_3.ToString(Constants.DATE_FORMAT) + "\",";
                result += "\"" + fnCsvValue(Additional_Field_1) + "\",";
                result += "\"" + fnCsvValue(Additional_Field_2) + "\",";
                result += "\"" + fnCsvValue(Additional_Field_3) + "\",";
                result += "\"" + fnCsvValue(Additional_Field_4) + "\",";
                result += "\"" + fnCsvValue(Additional_Field_5) + "\",";
                result += "\"" + fnCsvValue(Additional_Field_6) + "\",";
                result += "\"" + fnCsvValue(Additional_Field_7) + "\",";
                result += "\"" + fnCsvValue(Additional_Field_8) + "\",";
                result += "\"" + fnCsvValue(Additional_Field_9) + "\",";
                result += "\"" + fnCsvValue(Additional_Field_10) + "\",";
                result += "\"" + fnCsvValue(Additional_Field_11) + "\",";
                result += "\"" + fnCsvValue(Additional_Field_12) + "\",";
                result += "\"" + fnCsvValue(Additional_Field_13) + "\",";
                result += "\"" + fnCsvValue(Additional_Field_14) + "\",";
                result += "\"" + fnCsvValue(Additional_Field_15) + "\",";
                result += "\"" + fnCsvValue(Additional_Field_16) + "\",";
                result += "\"" + fnCsvValue(Additional_Field_17) + "\",";
                result += "\"" + fnCsvValue(Additional_Field_18) + "\",";
                result += "\"" + fnCsvValue(Additional_Field_19) + "\",";
                result += "\"" + fnCsvValue(Additional_Field_20) + "\",";
                result += "\"" + fnCsvValue(Additional_Field_21) + "\",";
                result += "\"" + fnCsvValue(Additional_Field_22) + "\",";
                // The last value closes its quote without a comma or line break, matching the last
                // header.
                result += "\"" + fnCsvValue(Additional_Field_23) + "\"";

            }
            catch (Exception)
            { }

            return result;
        }

        //A value inside a quoted CSV field: its double quotes doubled
        static string fnCsvValue(string strValue)
        {
            // A null value becomes an empty string, so getCSV writes an empty quoted cell instead
            // of failing; the surrounding quotes are added by getCSV. For example, a"b comes back
            // as a""b.
            return strValue == null ? "" : strValue.Replace("\"", "\"\"");
        }

        /// <summary>
        /// Parses strXML and copies each recognised child element of the root into its field.
        /// Fields whose elements are absent keep whatever value they already had, so on a fresh
        /// record they stay at their defaults, while on a filled record the call merges new values
        /// in. Returns false only when an exception reaches the outer catch, which in this code
        /// means the XML could not be loaded.
        /// </summary>
        public bool setXML(string strXML)
        {
            // Starts true and stays true for any document that loads, even one with no recognised
            // elements or with dates that fail to parse.
            bool result = true;
            try
            {
                System.Xml.XmlDocument xmlDoc = new XmlDocument();
                // LoadXml throws on malformed text, and the outer catch turns that into a false
                // result before any field has been touched.
                xmlDoc.LoadXml(strXML);
                // DocumentElement is the root element; its name is never compared, so a root named
                // ubo and a root with any other name are read alike.
                System.Xml.XmlNode docElem = xmlDoc.DocumentElement;
                if (docElem != null)
                {
                    // A root with no child nodes skips the loop and returns true with nothing
                    // changed.
                    if (docElem.ChildNodes != null && docElem.ChildNodes.Count > 0)
                    {
                        for (int i = 0; i < docElem.ChildNodes.Count; i++)
                        {
                            // Only direct children of the root are examined. Comment or text nodes
                            // directly under the root have names such as #comment or #text, which
                            // match no case and are passed over.
                            System.Xml.XmlNode nd = docElem.ChildNodes[i];
                            string strName = nd.Name;
                            // InnerText gives the text with escapes resolved, so an &amp; written
                            // by getXML comes back as a single &. For an element with nested
                            // elements it joins all the text beneath it.
                            string strValue = nd.InnerText;
                            // The switch is case-sensitive and has no default: an unknown or
                            // differently cased element name is ignored without error. If the same
                            // element appears twice, the later one overwrites the earlier.
                            switch (strName)
                            {
                                case "title":
                                    this.strTitle = strValue;
                                    break;
                                case "gender":
                                    this.strGender = strValue;
                                    break;
                                case "givenname":
                                    this.strGivenName = strValue;
                                    break;
                                case "familyname":
                                    this.strFamilyName = strValue;
                                    break;
                                case "dob":
                                    this.strDOB = strValue;
                                    break;
                                case "placeofbirth":
                                    this.strPlaceOfBirth = strValue;
                                    break;
                                case "passportno":
                                    this.strPassportNo = strValue;
                                    break;
                                case "passportexpiry":
                                    this.strPassportExpiryDate = strValue;
                                    break;
                                case "nationality":
                                    this.strNationality = strValue;
                                    break;
                                case "phone":
                                    this.strPhone = strValue;
                                    break;
                                case "email":
                                    this.strEmailAddress = strValue;
                                    break;
                                case "currentname":
                                    this.strCurrentName = strValue;
                                    break;
                                case "dateofreg":
                                    this.strDateOfRegistration = strValue;
                                    break;
                                case "placeofreg":
                                    this.strPlaceOfRegistration = strValue;
                                    break;
                                case "phonenumber":
                                    this.strPhoneNumber = strValue;
                                    break;
                                case "aptno":
                                    this.strApartmentOrVillaNumber = strValue;
                                    break;
                                case "buildingname":
                                    this.strBuildingName = strValue;
                                    break;
                                case "streetaddr":
                                    this.strStreetAddress = strValue;
                                    break;
                                case "pobox":
                                    this.strPOBox = strValue;
                                    break;
                                case "city":
                                    this.strCityTown = strValue;
                                    break;
                                case "emiratessp":
                                    this.strEmiratesStateProvince = strValue;
                                    break;
                                case "postcode":
                                    this.strPostCode = strValue;
                                    break;
                                case "amendment":
                                    this.strAmendment = strValue;
                                    break;
                                // The quatefen elements fill the strGalaxkey fields; these names
                                // are the only link between the two, so they must match getXML.
                                case "quatefenid":
                                    this.strGalaxkeyID = strValue;
                                    break;
                                case "quatefenremarks":
                                    this.strGalaxkeyRemarks = strValue;
                                    break;
                                case "quatefenstatus":
                                    this.strGalaxkeyStatus = strValue;
                                    break;
                                case "benefits":
                                    this.strBenefits = strValue;
                                    break;
                                case "shareholder":
                                    this.strShareholderName = strValue;
                                    break;
                                case "servicerequestno":
                                    this.strServiceRequestNo = strValue;
                                    break;
                                case "relatedamendment":
                                    this.strRelatedAmendment = strValue;
                                    break;
                                case "companybp":
                                    this.strCompanyBP = strValue;
                                    break;
                                case "companyregno":
                                    this.strCompanyRegistrationNo = strValue;
                                    break;
                                // Date elements are parsed with ParseExact against
                                // Constants.DATE_FORMAT and the invariant culture. A value that
                                // does not fit, including an empty one, throws inside this inner
                                // try and is dropped, leaving the field as it was, and the loop
                                // continues with the next element. For example, createdon holding
                                // the text abc leaves dtCreatedOn unchanged and the method still
                                // returns true.
                                case "createdon":
                                    try
                                    {
                                        dtCreatedOn = DateTime.ParseExact(strValue, Constants.DATE_FORMAT, CultureInfo.InvariantCulture);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    break;
                                case "modifiedon":
                                    try
                                    {
                                        dtModifiedOn = DateTime.ParseExact(strValue, Constants.DATE_FORMAT, CultureInfo.InvariantCulture);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    break;
                                    case "middlename":
                                    this.strMiddlename = strValue;
                                    break;
                                case "formername":
                                    this.strFormername = strValue;
                                    break;
                                case "passport_date_of_issuance":
                                    this.strPassport_date_of_Issuance = strValue;
                                    break;
                                case "place_of_issuance":
                                    this.strPlace_of_issuance = strValue;
                                    break;
                                case "date_of_becoming_ubo":
                                    this.strDate_of_becoming_UBO = strValue;
                                    break;
                                case "income_source":
                                    this.strIncome_source = strValue;
                                    break;
                                case "wealth_source_country":
                                    this.strWealth_Source_country = strValue;
                                    break;
                                case "entity_type":
                                    this.strEntity_type = strValue;
                                    break;
                                case "regulator_name":
                                    this.strRegulator_name = strValue;
                                    break;
                                // The element is_difc_entity fills strIS_SYVETIA_Entity; both
                                // sides of this mapping must keep the same element name.
                                case "is_difc_entity":
                                    this.strIS_SYVETIA_Entity = strValue;
                                    break;
                                case "entity_name":
                                    this.strEntity_Name = strValue;
                                    break;
                                case "po_postcode":
                                    this.strPO_Postcode = strValue;
                                    break;
                                case "fund_orgin":
                                    this.strFund_orgin = strValue;
                                    break;
                                case "fund_orgin_country":
                                    this.strFund_orgin_country = strValue;
                                    break;
                                case "type":
                                    this.strType = strValue;
                                    break;
                                case "inserted_by":
                                    this.strInserted_By = strValue;
                                    break;
                                case "last_modified_by":
                                    this.strLast_Modified_By = strValue;
                                    break;
                                // The label stays SFID in upper case to match getXML; a lower-case
                                // sfid element falls through the switch.
                                case "SFID":
                                    this.strSFID = strValue;
                                    break;
                                case "ubo_bpno":
                                    this.strUBOBPNumber = strValue;
                                    break;
                                case "bc_entity":
                                    this.strBCEntity = strValue;
                                    break;
                                case "id":
                                    this.strId = strValue;
                                    break;
                                // Request dates follow the same parse-or-keep rule: on a fresh
                                // record, a srcreationdate value that does not fit DATE_FORMAT
                                // leaves SR_Creation_Date at DateTime.MinValue.
                                case "srcreationdate":
                                    try
                                    {
                                        SR_Creation_Date = DateTime.ParseExact(strValue, Constants.DATE_FORMAT, CultureInfo.InvariantCulture);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    break;
                                case "srlastmodified":
                                    try
                                    {
                                        SR_LastModified = DateTime.ParseExact(strValue, Constants.DATE_FORMAT, CultureInfo.InvariantCulture);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    break;
                                case "srsubmitteddate":
                                    try
                                    {
                                        SR_SubmittedDate = DateTime.ParseExact(strValue, Constants.DATE_FORMAT, CultureInfo.InvariantCulture);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    break;
                                case "ubostatus":
                                    this.strUBOStatus = strValue;
                                    break;
                                // ubocreationdate fills UBO_Creation_Date under the same rule; the
                                // strUBO text fields around it are copied without checks.
                                case "ubocreationdate":
                                    try
                                    {
                                        UBO_Creation_Date = DateTime.ParseExact(strValue, Constants.DATE_FORMAT, CultureInfo.InvariantCulture);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    break;
                                case "uboexemptreason":
                                    this.strUBO_ExemptReason = strValue;
                                    break;
                                case "ubocountry":
                                    this.strUBO_Country = strValue;
                                    break;
                                // The element name ubochangehhistory, with its doubled h, is
                                // spelled the same way in getXML, and both must change together.
                                case "ubochangehhistory":
                                    this.strUBO_ChangeHistory = strValue;
                                    break;
                                case "typeindivownership":
                                    this.strType_Indiv_ownership = strValue;
                                    break;
                                case "ubodirectindirect":
                                    this.strUBO_direct_indirect = strValue;
                                    break;
                                // cessation_Date and old_givenName carry upper-case letters, and
                                // these labels match getXML's casing exactly; an all-lower-case
                                // element name would be skipped.
                                case "cessation_Date":
                                    Cessation_Date = strValue;
                                    break;
                                case "old_givenName":
                                    Old_GivenName = strValue;
                                    break;
                                case "old_family_name":
                                    Old_Family_name = strValue;
                                    break;
                                case "old_nationality":
                                    Old_Nationality = strValue;
                                    break;
                                case "old_passport_no":
                                    Old_Passport_no = strValue;
                                    break;
                                case "old_dob":
                                    Old_DOB = strValue;
                                    break;
                                case "old_email":
                                    Old_Email = strValue;
                                    break;
                                // The additional dates use the same ParseExact rule, so a bad
                                // value leaves the earlier date in place.
                                case "additional_date_1":
                                    try
                                    {
                                        Additional_Date_1 = DateTime.ParseExact(strValue, Constants.DATE_FORMAT, CultureInfo.InvariantCulture);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    break;
                                case "additional_date_2":
                                    try
                                    {
                                        Additional_Date_2 = DateTime.ParseExact(strValue, Constants.DATE_FORMAT, CultureInfo.InvariantCulture);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    break;
                                case "additional_date_3":
                                    try
                                    {
                                        Additional_Date_3 = DateTime.ParseExact(strValue, Constants.DATE_FORMAT, CultureInfo.InvariantCulture);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    break;
                                // The additional text fields are copied as given, with no trimming
                                // or validation.
                                case "additional_field_1":
                                    Additional_Field_1 = strValue;
                                    break;
                                case "additional_field_2":
                                    Additional_Field_2 = strValue;
                                    break;
                                case "additional_field_3":
                                    Additional_Field_3 = strValue;
                                    break;
                                case "additional_field_4":
                                    Additional_Field_4 = strValue;
                                    break;
                                case "additional_field_5":
                                    Additional_Field_5 = strValue;
                                    break;
                                case "additional_field_6":
                                    Additional_Field_6 = strValue;
                                    break;
                                case "additional_field_7":
                                    Additional_Field_7 = strValue;
                                    break;
                                case "additional_field_8":
                                    Additional_Field_8 = strValue;
                                    break;
                                case "additional_field_9":
                                    Additional_Field_9 = strValue;
                                    break;
                                case "additional_field_10":
                                    Additional_Field_10 = strValue;
                                    break;
                                case "additional_field_11":
                                    Additional_Field_11 = strValue;
                                    break;
                                case "additional_field_12":
                                    Additional_Field_12 = strValue;
                                    break;
                                case "additional_field_13":
                                    Additional_Field_13 = strValue;
                                    break;
                                case "additional_field_14":
                                    Additional_Field_14 = strValue;
                                    break;
                                case "additional_field_15":
                                    Additional_Field_15 = strValue;
                                    break;
                                case "additional_field_16":
                                    Additional_Field_16 = strValue;
                                    break;
                                case "additional_field_17":
                                    Additional_Field_17 = strValue;
                                    break;
                                case "additional_field_18":
                                    Additional_Field_18 = strValue;
                                    break;
                                case "additional_field_19":
                                    Additional_Field_19 = strValue;
                                    break;
                                case "additional_field_20":
                                    Additional_Field_20 = strValue;
                                    break;
                                case "additional_field_21":
                                    Additional_Field_21 = strValue;
                                    break;
                                case "additional_field_22":
                                    Additional_Field_22 = strValue;
                                    break;
                                case "additional_field_23":
                                    Additional_Field_23 = strValue;
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any field assigned before the exception keeps its new value. A load failure
                // happens before any assignment, so in that case the record is unchanged.
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Case-insensitive substring search over 19 text fields, checked in the order below and
        /// stopping at the first hit. OrdinalIgnoreCase compares characters without culture rules,
        /// so abc finds ABC, but accented and unaccented letters still differ. Fields outside these
        /// 19, such as the phone numbers, street address, dates and Additional_Field_ values, are
        /// not searched.
        /// </summary>
        public bool fnHasValue(string strSearchFor)
        {
            try
            {
                // An empty strSearchFor makes IndexOf return 0, so this first check matches and
                // every record counts as a hit. A null strSearchFor makes IndexOf throw, and the
                // catch turns that into false.
                if (strGivenName.IndexOf(strSearchFor, StringComparison.OrdinalIgnoreCase) >= 0)
                { return true; }
                if (strMiddlename.IndexOf(strSearchFor, StringComparison.OrdinalIgnoreCase) >= 0)
                { return true; }
                // Any field in this chain that is null makes IndexOf throw before the later fields
                // are checked, so the catch returns false even when one of those later fields
                // would have matched.
                if (strFamilyName.IndexOf(strSearchFor, StringComparison.OrdinalIgnoreCase) >= 0)
                { return true; }
                if (strPassportNo.IndexOf(strSearchFor, StringComparison.OrdinalIgnoreCase) >= 0)
                { return true; }
                if (strNationality.IndexOf(strSearchFor, StringComparison.OrdinalIgnoreCase) >= 0)
                { return true; }
                if (strGender.IndexOf(strSearchFor, StringComparison.OrdinalIgnoreCase) >= 0)
                { return true; }
                if (strPlaceOfBirth.IndexOf(strSearchFor, StringComparison.OrdinalIgnoreCase) >= 0)
                { return true; }
                if (strEmailAddress.IndexOf(strSearchFor, StringComparison.OrdinalIgnoreCase) >= 0)
                { return true; }
                // The income and wealth fields are searched as free text too, so a country name
                // typed into the search can match here as well as in strNationality.
                if (strIncome_source.IndexOf(strSearchFor, StringComparison.OrdinalIgnoreCase) >= 0)
                { return true; }
                if (strWealth_Source_country.IndexOf(strSearchFor, StringComparison.OrdinalIgnoreCase) >= 0)
                { return true; }
                if (strEntity_type.IndexOf(strSearchFor, StringComparison.OrdinalIgnoreCase) >= 0)
                { return true; }
                if (strShareholderName.IndexOf(strSearchFor, StringComparison.OrdinalIgnoreCase) >= 0)
                { return true; }
                if (strRegulator_name.IndexOf(strSearchFor, StringComparison.OrdinalIgnoreCase) >= 0)
                { return true; }
                if (strEntity_Name.IndexOf(strSearchFor, StringComparison.OrdinalIgnoreCase) >= 0)
                { return true; }
                // Only the city and state or province parts of the address are searched, not the
                // street, building, PO box or post code.
                if (strCityTown.IndexOf(strSearchFor, StringComparison.OrdinalIgnoreCase) >= 0)
                { return true; }
                if (strEmiratesStateProvince.IndexOf(strSearchFor, StringComparison.OrdinalIgnoreCase) >= 0)
                { return true; }
                // The request and company identifiers are matched as substrings, so a partial
                // number such as its first few digits is enough for a hit.
                if (strServiceRequestNo.IndexOf(strSearchFor, StringComparison.OrdinalIgnoreCase) >= 0)
                { return true; }
                if (strCompanyBP.IndexOf(strSearchFor, StringComparison.OrdinalIgnoreCase) >= 0)
                { return true; }
                if (strCompanyRegistrationNo.IndexOf(strSearchFor, StringComparison.OrdinalIgnoreCase) >= 0)
                { return true; }
            }
            catch (Exception)
            { }
            // Reached when none of the 19 fields contains the text, or after an exception caused
            // by a null search string or a null field was caught.
            return false;
        }
    }
}
