/*
 * Holds one audit record: what action was taken, who took it, free-text details and when. Each
 * property reads and writes its private field directly, with no validation or defaults.
 */
using System;

namespace UBODataManager
{
    public class UBOAudit
    {
        #region Variables

        private string strAction;
        private string strActionBy;
        private string strDetails;
        /// <summary>
        /// As a value type, an unset timestamp reads as DateTime.MinValue rather than null.
        /// </summary>
        private DateTime dtActionOn;

        #endregion

        #region Properties

        public string Action
        {
            get { return strAction; }
            set { strAction = value; }
        }
        public string ActionBy
        {
            get { return strActionBy; }
            set { strActionBy = value; }
        }
        public string Details
        {
            get { return strDetails; }
            set { strDetails = value; }
        }
        public DateTime ActionOn
        {
            get { return dtActionOn; }
            set { dtActionOn = value; }
        }

        #endregion
    }
}
