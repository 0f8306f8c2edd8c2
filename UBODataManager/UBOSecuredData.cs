/*
 * Carries one record of secured data as plain get/set properties: a name, two identifier strings,
 * the secured payload, a last-modified time and a numeric id. No property checks or transforms its
 * value.
 */
using System;

namespace UBODataManager
{
    public class UBOSecuredData
    {
        private string strName;
        public string Name
        {
            get { return strName; }
            set { strName = value; }
        }

        private string strGalaxkeyID;
        public string GalaxkeyID
        {
            get { return strGalaxkeyID; }
            set { strGalaxkeyID = value; }
        }

        private string strSFID;
        public string SFID
        {
            get { return strSFID; }
            set { strSFID = value; }
        }

        private string strSecuredData;
        public string SecuredData
        {
            get { return strSecuredData; }
            set { strSecuredData = value; }
        }

        /// <summary>
        /// DateTime is a value type, so a record whose LastModified was never set reads as
        /// DateTime.MinValue, not null.
        /// </summary>
        private DateTime dtLastModified;
        public DateTime LastModified
        {
            get { return dtLastModified; }
            set { dtLastModified = value; }
        }

        /// <summary>
        /// Id is a long and reads as 0 until assigned.
        /// </summary>
        private long nId;
        public long Id
        {
            get { return nId; }
            set { nId = value; }
        }
    }
}
