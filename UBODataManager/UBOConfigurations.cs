/*
 * Keeps one configuration of users, phone numbers and break-glass flags, and converts it to and
 * from XML in two layouts. The flat layout is read by setXML and written by getXML, and maps the
 * children of a single config element onto the user, authoriser and id fields. The list layout is
 * read by setXML_New, which turns each config under a configuration root into a UBOConfig with its
 * requester, approvers and authorisers and appends it to lstUBOConfig. getXML_New writes the other
 * way, from clsUBOConfig plus the nID field only, so clsUBOConfig must be assigned before it is
 * called. The readers return false on any failure but keep the values set before it, and the
 * writers return an empty string instead of throwing.
 */
using System;
using System.Xml;
using System.Collections.Generic;


namespace UBODataManager
{
    public class UBOconfigurations
    {
        private string strUserOneIdentity;
        private string strUserOnePhone;
        private string strUserTwoIdentity;
        private string strUserTwoPhone;
        private string strAuthoriserIdentity;
        private string strUBOAdminIdentity;
        private string strAuthoriserPhone;
        private DateTime dtLastModified;
        private string strSecureConfig;
        /// <summary>
        /// Stays 0 until an id element is read. Both writers emit it as the id element, and
        /// setXML_New overwrites it once per config that has one, so after a multi-config read it
        /// holds the last parsed id.
        /// </summary>
        private int nID = 0;
        /// <summary>
        /// Both flags are set only by setXML_New, from the last config whose breakglass or
        /// breakglassenabled text parses. getXML_New writes the flags from clsUBOConfig, not from
        /// these fields.
        /// </summary>
        private bool bBreakGlass = false;
        private bool bIsBreakGlassEnabled = false;
        public string UserOneIdentity
        {
            get { return strUserOneIdentity; }
            set { strUserOneIdentity = value; }
        }
        public string UserOnePhone
        {
            get { return strUserOnePhone; }
            set { strUserOnePhone = value; }
        }
        /// <summary>
        /// Source of everything getXML_New writes except the id. setXML_New fills lstUBOConfig and
        /// never assigns this property.
        /// </summary>
        public UBOConfig clsUBOConfig { get; set; }
        public string UserTwoIdentity
        {
            get { return strUserTwoIdentity; }
            set { strUserTwoIdentity = value; }
        }
        public string UserTwoPhone
        {
            get { return strUserTwoPhone; }
            set { strUserTwoPhone = value; }
        }
        public string AuthoriserIdentity
        {
            get { return strAuthoriserIdentity; }
            set { strAuthoriserIdentity = value; }
        }
        public string AuthoriserPhone
        {
            get { return strAuthoriserPhone; }
            set { strAuthoriserPhone = value; }
        }
        public string UBOAdminIdentity
        {
            get { return strUBOAdminIdentity; }
            set { strUBOAdminIdentity = value; }
        }
        public DateTime LastModified
        {
            get { return dtLastModified; }
            set { dtLastModified = value; }
        }
        public string SecureConfig
        {
            get { return strSecureConfig; }
            set { strSecureConfig = value; }
        }
        public int Id
        {
            get { return nID; }
            set { nID = value; }
        }

        public bool BreakGlass
        {
            get { return bBreakGlass; }
            set { bBreakGlass = value; }
        }
        public bool BreakGlassEnabled
        {
            get { return bIsBreakGlassEnabled; }
            set { bIsBreakGlassEnabled = value; }
        }
        


        /// <summary>
        /// Reads the flat layout. Each of the seven known child paths under the root config element
        /// is optional, and a missing one leaves its field unchanged rather than clearing it.
        /// Returns false if the string is not well-formed XML or the id text is not an Int32, and
        /// true otherwise.
        /// </summary>
        public bool setXML(string strXml)
        {
            bool retValue = true;

            try
            {
                XmlDocument objDoc = new XmlDocument();
                // With no resolver, external DTDs or entities referenced by the input are not
                // fetched while loading.
                objDoc.XmlResolver = null;
                objDoc.LoadXml(strXml);

                XmlNode objUserOneIdentityNode = objDoc.SelectSingleNode("/config/user_one");
                if (objUserOneIdentityNode != null)
                {
                    strUserOneIdentity = objUserOneIdentityNode.InnerText;
                }

                XmlNode objUserTwoIdentityNode = objDoc.SelectSingleNode("/config/user_two");
                if (objUserTwoIdentityNode != null)
                {
                    strUserTwoIdentity = objUserTwoIdentityNode.InnerText;
                }

                XmlNode objAuthoriserIdentityNode = objDoc.SelectSingleNode("/config/authoriser");
                if (objAuthoriserIdentityNode != null)
                {
                    strAuthoriserIdentity = objAuthoriserIdentityNode.InnerText;
                }

                // The phone element names differ from the identity ones: useronephone,
                // usertwophone and userauthphone, the same names getXML writes.
                XmlNode objUserOnePhoneNode = objDoc.SelectSingleNode("/config/useronephone");
                if (objUserOnePhoneNode != null)
                {
                    strUserOnePhone = objUserOnePhoneNode.InnerText;
                }

                XmlNode objUserTwoPhoneNode = objDoc.SelectSingleNode("/config/usertwophone");
                if (objUserTwoPhoneNode != null)
                {
                    strUserTwoPhone = objUserTwoPhoneNode.InnerText;
                }

                XmlNode objAuthoriserPhoneNode = objDoc.SelectSingleNode("/config/userauthphone");
                if (objAuthoriserPhoneNode != null)
                {
                    strAuthoriserPhone = objAuthoriserPhoneNode.InnerText;
                }

                XmlNode objIdNode = objDoc.SelectSingleNode("/config/id");
                if (objIdNode != null)
                {
                    String id = objIdNode.InnerText;

                    // A bad id such as "12a" or an empty element makes Convert.ToInt32 throw
                    // FormatException, and a value above 2147483647 throws OverflowException. Only
                    // the return flag is cleared; the fields already read keep their values.
                    try
                    {
                        nID = Convert.ToInt32(id);
                    }
                    catch (Exception e)
                    {
                        retValue = false;
                    }
                }


            }
            catch (Exception ex)
            {
                // LoadXml throws XmlException on malformed input, which lands here before any
                // field has been set.
                retValue = false;
            }
            return retValue;
        }

       





        /// <summary>
        /// Reads the list layout: every config element under the configuration root becomes a new
        /// UBOConfig appended to lstUBOConfig, in document order. The list is not cleared first, so
        /// a second call adds to the entries from the first. A required element that is missing
        /// throws NullReferenceException into the outer catch, which returns false while keeping
        /// every config appended before it. Bad id or break-glass text only clears the flag, and
        /// parsing continues.
        /// </summary>
        public bool setXML_New(string strXml)
        {
            bool retValue = true;

            try
            {
                XmlDocument xmlConfigDoc = new XmlDocument();
                xmlConfigDoc.XmlResolver = null;
                xmlConfigDoc.LoadXml(strXml);

                // Declared outside the config loop, so requester IDs keep counting across configs:
                // two configs with one requester each get RequesterID 1 and 2.
                int iterator = 1;
                XmlNodeList xmlNodeConfiguration = xmlConfigDoc.SelectNodes("/configuration/config");
                foreach (XmlNode xmlNodeConfig in xmlNodeConfiguration)
                {
                    UBOConfig objConfig = new UBOConfig();
                    objConfig.objApprover = new List<Approver>();
                    objConfig.objAuthoriser = new List<Authoriser>();
                    // All requester elements of a config write into this single Requester. With
                    // several, a later one overwrites the email, phone and key flag of an earlier
                    // one, but an empty email or phone leaves the earlier value. With none, the
                    // config still gets an empty Requester with RequesterID 0.
                    XmlNodeList xmlNodeRequester = xmlNodeConfig.SelectNodes("requester");
                    Requester objRequester = new Requester();
                    foreach (XmlNode requesterNode in xmlNodeRequester)
                    {                        
                        // The element indexer returns null when the child is absent, so a
                        // requester without requesteremail or requesterphone throws here and ends
                        // the whole parse.
                        String RequesterEmail = requesterNode["requesteremail"].InnerText;
                        String RequesterPhone = requesterNode["requesterphone"].InnerText;
                        // A requester without requesteryubicokey counts as not configured. An
                        // empty one is skipped by the check below and leaves the flag as it was.
                        String RequesterYubicoStatus = "false";
                        if(requesterNode.SelectSingleNode("requesteryubicokey") != null)
                        {
                            RequesterYubicoStatus = requesterNode["requesteryubicokey"].InnerText;
                        }

                        if (!String.IsNullOrEmpty(RequesterEmail))
                        {
                            objRequester.RequesterEmail = RequesterEmail;                           
                        }
                        if (!String.IsNullOrEmpty(RequesterPhone))
                        {
                            objRequester.RequesterPhone = RequesterPhone;                         
                        }
                        if (!String.IsNullOrEmpty(RequesterYubicoStatus))
                        {
                            // Convert.ToBoolean accepts "true" or "false" in any case, including
                            // the "True" and "False" that getXML_New writes. Other text throws
                            // FormatException into the outer catch.
                            objRequester.bYubicoKeyConfigured = Convert.ToBoolean(RequesterYubicoStatus);
                        }

                        objRequester.RequesterID = iterator;
                        iterator = iterator + 1;
                        objConfig.clsObjRequester = objRequester;
                    }
                    // Assigned again after the loop so that a config without requester elements
                    // still gets the empty Requester.
                    objConfig.clsObjRequester = objRequester;

                    // Both the approvers wrapper and its approver items are read. A config without
                    // an approvers element throws here, while an empty wrapper yields an empty
                    // list.
                    XmlNodeList xmlNodeApprover = xmlNodeConfig.SelectSingleNode("approvers").SelectNodes("approver");
                    foreach (XmlNode approverNode in xmlNodeApprover)
                    {
                        Approver objApprover = new Approver();
                        String ApproverEmail = approverNode["approveremail"].InnerText;
                        String ApproverPhone = approverNode["approverphone"].InnerText;
                        String ApproverYubicoStatus = "false";
                        if (approverNode.SelectSingleNode("approveryubicokey") != null)
                        {
                            ApproverYubicoStatus = approverNode["approveryubicokey"].InnerText;
                        }

                        if (!String.IsNullOrEmpty(ApproverEmail))
                        {                          
                            objApprover.ApproverEmail = ApproverEmail;
                        }
                        if (!String.IsNullOrEmpty(ApproverPhone))
                        {
                            objApprover.ApproverPhone = ApproverPhone;
                        }
                        if (!String.IsNullOrEmpty(ApproverYubicoStatus))
                        {
                            objApprover.bYubicoKeyConfigured = Convert.ToBoolean(ApproverYubicoStatus);
                        }
                        objConfig.objApprover.Add(objApprover);
                    }

                    // Same rules as for approvers: the authorisers wrapper is required, each
                    // authoriser needs authoriseremail and authoriserphone, and the key flag
                    // defaults to false.
                    XmlNodeList xmlNodeAuthoriser = xmlNodeConfig.SelectSingleNode("authorisers").SelectNodes("authoriser");
                    foreach (XmlNode authoriserNode in xmlNodeAuthoriser)
                    {
                        Authoriser objNewAuthoriser = new Authoriser();
                        String AuthoriserEmail = authoriserNode["authoriseremail"].InnerText;
                        String AuthoriserPhone = authoriserNode["authoriserphone"].InnerText;
                        String AuthoriserYubicoStatus = "false";
                        if (authoriserNode.SelectSingleNode("authoriseryubicokey") != null)
                        {
                            AuthoriserYubicoStatus = authoriserNode["authoriseryubicokey"].InnerText;
                        }

                        if (!String.IsNullOrEmpty(AuthoriserEmail))
                        {
                            objNewAuthoriser.AuthoriserEmail = AuthoriserEmail;
                        }
                        if (!String.IsNullOrEmpty(AuthoriserPhone))
                        {
                            objNewAuthoriser.AuthoriserPhone = AuthoriserPhone;
                        }
                        if (!String.IsNullOrEmpty(AuthoriserYubicoStatus))
                        {
                            objNewAuthoriser.bYubicoKeyConfigured = Convert.ToBoolean(AuthoriserYubicoStatus);
                        }
                        objConfig.objAuthoriser.Add(objNewAuthoriser);
                    }


                    // The id is stored in the class field, not on the UBOConfig, so per-config ids
                    // are not kept; only the last one read survives in nID.
                    XmlNode objIdNode = xmlNodeConfig.SelectSingleNode("id");
                    if (objIdNode != null)
                    {
                        String id = objIdNode.InnerText;

                        try
                        {
                            nID = Convert.ToInt32(id);
                        }
                        catch (Exception e)
                        {
                            retValue = false;
                        }
                    }


                    // An empty breakglass element is skipped and leaves both flags as they were.
                    // Text other than true or false only clears the return flag.
                    XmlNode objBreakGlass = xmlNodeConfig.SelectSingleNode("breakglass");
                    if (objBreakGlass != null)
                    {
                        String breakglass = objBreakGlass.InnerText;

                        try
                        {
                            if (!string.IsNullOrEmpty(breakglass))
                            {
                                // The class field and the config's own flag are set together, so
                                // the field ends up reflecting the last config that had valid
                                // text.
                                bBreakGlass = Convert.ToBoolean(breakglass);
                                objConfig.bBreakGlass = Convert.ToBoolean(breakglass);
                            }
                        }
                        catch (Exception e)
                        {
                            retValue = false;
                        }


                    }

                    // Handled the same way as breakglass, for the enabled flag.
                    XmlNode objIsBreakGlassEnabledNode = xmlNodeConfig.SelectSingleNode("breakglassenabled");
                    if (objIsBreakGlassEnabledNode != null)
                    {
                        String breakglassenabled = objIsBreakGlassEnabledNode.InnerText;

                        try
                        {
                            if (!string.IsNullOrEmpty(breakglassenabled))
                            {
                                bIsBreakGlassEnabled = Convert.ToBoolean(breakglassenabled);
                                objConfig.bIsBreakGlassEnabled = Convert.ToBoolean(breakglassenabled);
                            }
                        }
                        catch (Exception e)
                        {
                            retValue = false;
                        }


                    }




                    // Reached only when the whole config parsed without an uncaught exception, so
                    // a config that fails midway is not added.
                    lstUBOConfig.Add(objConfig);

                }


            }
            catch (Exception ex)
            {
                retValue = false;
            }
            return retValue;
        }

        /// <summary>
        /// Filled only by setXML_New. Nothing in this class reads it back, and getXML_New writes
        /// from clsUBOConfig instead.
        /// </summary>
        public List<UBOConfig> lstUBOConfig = new List<UBOConfig>();
        

        /// <summary>
        /// Writes the flat layout that setXML reads: a declaration, then a config root with
        /// user_one, useronephone, user_two, usertwophone, authoriser, userauthphone and id, in
        /// that order. The admin identity, last-modified time, secure config and break-glass flags
        /// are not written. Returns an empty string if building the document throws.
        /// </summary>
        public string getXML()
        {
            string retValue = "";

            try
            {
                XmlDocument doc = new XmlDocument();
                XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                // On a fresh document DocumentElement is null, and InsertBefore with a null
                // reference node appends. The declaration therefore becomes the first node, and
                // the config root follows it.
                XmlElement root = doc.DocumentElement;

                doc.InsertBefore(xmldecl, root);

                XmlElement elementRoot = doc.CreateElement(String.Empty, "config", String.Empty);
                doc.AppendChild(elementRoot);

                XmlElement elementUserOneIdentity = doc.CreateElement(String.Empty, "user_one", String.Empty);
                elementRoot.AppendChild(elementUserOneIdentity);

                XmlText textUserOneIdentity = doc.CreateTextNode(strUserOneIdentity);
                elementUserOneIdentity.AppendChild(textUserOneIdentity);

                XmlElement elementUserOnePhone = doc.CreateElement(String.Empty, "useronephone", String.Empty);
                elementRoot.AppendChild(elementUserOnePhone);

                XmlText textUserOnePhone = doc.CreateTextNode(strUserOnePhone);
                elementUserOnePhone.AppendChild(textUserOnePhone);


                XmlElement elementUserTwoIdentity = doc.CreateElement(String.Empty, "user_two", String.Empty);
                elementRoot.AppendChild(elementUserTwoIdentity);

                XmlText textUserTwoIdentity = doc.CreateTextNode(strUserTwoIdentity);
                elementUserTwoIdentity.AppendChild(textUserTwoIdentity);

                XmlElement elementUserTwoPhone = doc.CreateElement(String.Empty, "usertwophone", String.Empty);
                elementRoot.AppendChild(elementUserTwoPhone);

                XmlText textUserTwoPhone = doc.CreateTextNode(strUserTwoPhone);
                elementUserTwoPhone.AppendChild(textUserTwoPhone);


                XmlElement elementAuthoriser = doc.CreateElement(String.Empty, "authoriser", String.Empty);
                elementRoot.AppendChild(elementAuthoriser);

                XmlText textAuthoriser = doc.CreateTextNode(strAuthoriserIdentity);
                elementAuthoriser.AppendChild(textAuthoriser);

                XmlElement elementUserAuthoriserPhone = doc.CreateElement(String.Empty, "userauthphone", String.Empty);
                elementRoot.AppendChild(elementUserAuthoriserPhone);

                XmlText textUserAuthoriserPhone = doc.CreateTextNode(strAuthoriserPhone);
                elementUserAuthoriserPhone.AppendChild(textUserAuthoriserPhone);


                XmlElement elementId = doc.CreateElement(String.Empty, "id", String.Empty);
                elementRoot.AppendChild(elementId);

                // Always written, so an instance whose id was never set emits 0, which setXML
                // reads back as 0.
                XmlText textId = doc.CreateTextNode(nID.ToString());
                elementId.AppendChild(textId);


                // OuterXml includes the declaration as well as the root element.
                retValue = doc.OuterXml;


            }
            catch (Exception e)
            {
                retValue = "";
            }

            return retValue;
        }




        /// <summary>
        /// Writes one config in the list layout from clsUBOConfig, with the id taken from nID. With
        /// isPrevConfigExist false the result is a full document: a declaration, a configuration
        /// root and one config inside it, which setXML_New reads back directly. With true, the
        /// config element itself is the root and no declaration is written, so it must sit under a
        /// configuration element before setXML_New can find it. A null clsUBOConfig or requester
        /// makes the build throw, and the method returns an empty string.
        /// </summary>
        public string getXML_New(bool isPrevConfigExist = false)
        {
            string retValue = "";

            XmlDocument doc = new XmlDocument();
            XmlElement elementRoot = null;

            try
            {
                if(isPrevConfigExist == false)
                {
                    XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                    XmlElement root = doc.DocumentElement;

                    doc.InsertBefore(xmldecl, root);

                    XmlElement configurations = doc.CreateElement(String.Empty, "configuration", String.Empty);
                    doc.AppendChild(configurations);

                    elementRoot = doc.CreateElement(String.Empty, "config", String.Empty);
                    configurations.AppendChild(elementRoot);
                }
                else
                {
                    elementRoot = doc.CreateElement(String.Empty, "config", String.Empty);
                    doc.AppendChild(elementRoot);
                }
                
                //Creating requester node
                XmlElement requester = doc.CreateElement(String.Empty, "requester", String.Empty);
                elementRoot.AppendChild(requester);


                XmlElement elementRequesterEmail = doc.CreateElement(String.Empty, "requesteremail", String.Empty);
                requester.AppendChild(elementRequesterEmail);
                // Requires clsUBOConfig and its clsObjRequester to be set. A null one throws here,
                // and the method returns an empty string.
                XmlText textRequesterEmail = doc.CreateTextNode(clsUBOConfig.clsObjRequester.RequesterEmail);
                elementRequesterEmail.AppendChild(textRequesterEmail);

                XmlElement elementRequesterPhone = doc.CreateElement(String.Empty, "requesterphone", String.Empty);
                requester.AppendChild(elementRequesterPhone);
                XmlText textRequesterPhone = doc.CreateTextNode(clsUBOConfig.clsObjRequester.RequesterPhone);
                elementRequesterPhone.AppendChild(textRequesterPhone);

                XmlElement elementRequesterYubicoKeyStatus = doc.CreateElement(String.Empty, "requesteryubicokey", String.Empty);
                requester.AppendChild(elementRequesterYubicoKeyStatus);
                // bool.ToString writes "True" or "False", which Convert.ToBoolean in setXML_New
                // reads back.
                XmlText textRequesterYubicoKeyStatus = doc.CreateTextNode(clsUBOConfig.clsObjRequester.bYubicoKeyConfigured.ToString());
                elementRequesterYubicoKeyStatus.AppendChild(textRequesterYubicoKeyStatus);
                // The requester is already the last child of the config, so appending it again
                // moves it to the same place and changes nothing.
                elementRoot.AppendChild(requester);


                //Creating approver node
                XmlElement approvers = doc.CreateElement(String.Empty, "approvers", String.Empty);
                elementRoot.AppendChild(approvers);
                // A null list still produces an empty approvers element, which setXML_New reads as
                // no approvers; setXML_New would throw if the wrapper were absent.
                if (clsUBOConfig.objApprover != null)
                {
                    foreach (Approver item in clsUBOConfig.objApprover)
                    {
                        // Each approver gets all three children, matching setXML_New, which
                        // requires email and phone on every item.
                        XmlElement objApprover = doc.CreateElement(String.Empty, "approver", String.Empty);
                        XmlElement elementApproverEmail = doc.CreateElement(String.Empty, "approveremail", String.Empty);
                        objApprover.AppendChild(elementApproverEmail);
                        XmlText textApproverEmail = doc.CreateTextNode(item.ApproverEmail);
                        elementApproverEmail.AppendChild(textApproverEmail);

                        XmlElement elementApproverPhone = doc.CreateElement(String.Empty, "approverphone", String.Empty);
                        objApprover.AppendChild(elementApproverPhone);
                        XmlText textApproverPhone = doc.CreateTextNode(item.ApproverPhone);
                        elementApproverPhone.AppendChild(textApproverPhone);

                        XmlElement elementApproverYubicoKeyStatus = doc.CreateElement(String.Empty, "approveryubicokey", String.Empty);
                        objApprover.AppendChild(elementApproverYubicoKeyStatus);
                        XmlText textApproverYubicoKeyStatus = doc.CreateTextNode(item.bYubicoKeyConfigured.ToString());
                        elementApproverYubicoKeyStatus.AppendChild(textApproverYubicoKeyStatus);

                        approvers.AppendChild(objApprover);
                    }
                }


                //Creating Authorisers node
                XmlElement authorisers = doc.CreateElement(String.Empty, "authorisers", String.Empty);
                elementRoot.AppendChild(authorisers);

                // As with approvers, a null list still gives an empty authorisers wrapper.
                if (clsUBOConfig.objAuthoriser != null)
                {
                    foreach (Authoriser item in clsUBOConfig.objAuthoriser)
                    {
                        XmlElement objAuthoriser = doc.CreateElement(String.Empty, "authoriser", String.Empty);
                        XmlElement elementAuthoriserEmail = doc.CreateElement(String.Empty, "authoriseremail", String.Empty);
                        objAuthoriser.AppendChild(elementAuthoriserEmail);
                        XmlText textAuthoriserEmail = doc.CreateTextNode(item.AuthoriserEmail);
                        elementAuthoriserEmail.AppendChild(textAuthoriserEmail);

                        XmlElement elementAuthoriserPhone = doc.CreateElement(String.Empty, "authoriserphone", String.Empty);
                        objAuthoriser.AppendChild(elementAuthoriserPhone);
                        XmlText textAuthoriserPhone = doc.CreateTextNode(item.AuthoriserPhone);
                        elementAuthoriserPhone.AppendChild(textAuthoriserPhone);

                        XmlElement elementAuthoriserYubicoKeyStatus = doc.CreateElement(String.Empty, "authoriseryubicokey", String.Empty);
                        objAuthoriser.AppendChild(elementAuthoriserYubicoKeyStatus);
                        XmlText textAuthoriserYubicoKeyStatus = doc.CreateTextNode(item.bYubicoKeyConfigured.ToString());
                        elementAuthoriserYubicoKeyStatus.AppendChild(textAuthoriserYubicoKeyStatus);

                        authorisers.AppendChild(objAuthoriser);
                    }
                }
                

                XmlElement elementId = doc.CreateElement(String.Empty, "id", String.Empty);
                elementRoot.AppendChild(elementId);

                // The id comes from the class field, since UBOConfig has no id of its own.
                XmlText textId = doc.CreateTextNode(nID.ToString());
                elementId.AppendChild(textId);


                XmlElement elementBreakGlass = doc.CreateElement(String.Empty, "breakglass", String.Empty);
                elementRoot.AppendChild(elementBreakGlass);

                // Both break-glass flags come from clsUBOConfig, not from the class's own
                // BreakGlass and BreakGlassEnabled properties.
                XmlText textBreakGlass = doc.CreateTextNode(clsUBOConfig.bBreakGlass.ToString());
                elementBreakGlass.AppendChild(textBreakGlass);


                XmlElement elementIsBreakGlassEnabled = doc.CreateElement(String.Empty, "breakglassenabled", String.Empty);
                elementRoot.AppendChild(elementIsBreakGlassEnabled);

                XmlText textIsBreakGlassEnabled = doc.CreateTextNode(clsUBOConfig.bIsBreakGlassEnabled.ToString());
                elementIsBreakGlassEnabled.AppendChild(textIsBreakGlassEnabled);



                retValue = doc.OuterXml;


            }
            catch (Exception e)
            {
                // Any exception, such as one from a null clsUBOConfig, is swallowed, and the
                // caller only sees an empty string.
                retValue = "";
            }

            return retValue;
        }



    }
}
