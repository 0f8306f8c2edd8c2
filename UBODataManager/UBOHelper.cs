/*
 * Plain data holders for the list layout. A UBOConfig groups one Requester, lists of Approver and
 * Authoriser, and two break-glass flags, and each person carries an email, a phone number and a
 * key flag.
 */
using System;
using System.Collections.Generic;


namespace UBODataManager
{
    public class Approver
    {
        public String ApproverEmail
        {
            get; set;
        }

        public String ApproverPhone
        {
            get; set;
        }

        public bool bYubicoKeyConfigured
        {
            get; set;
        }

    }
    


    public class Requester
    {
        public String RequesterEmail
        {
            get; set;
        }

        public String RequesterPhone
        {
            get; set;
        }

        /// <summary>
        /// Assigned by setXML_New from a counter that starts at 1 and runs across the whole parsed
        /// document. It is never written to XML.
        /// </summary>
        public int RequesterID
        {
            get; set;
        }

        public bool bYubicoKeyConfigured
        {
            get; set;
        }
    }

    public class Authoriser
    {
        public String AuthoriserEmail
        {
            get; set;
        }
        public String AuthoriserPhone
        {
            get; set;
        }

        public bool bYubicoKeyConfigured
        {
            get; set;
        }
    }



    /// <summary>
    /// Both lists are null until assigned, so code that iterates them must check first, as
    /// getXML_New does.
    /// </summary>
    public class UBOConfig
    {
        public List<Approver> objApprover
        {
            get; set;
        }

        public List<Authoriser> objAuthoriser
        {
            get; set;
        }

        public Requester clsObjRequester
        {
            get; set;
        }

        public bool bBreakGlass
        {
            get; set;
        }

        public bool bIsBreakGlassEnabled
        {
            get; set;
        }
    }
}
