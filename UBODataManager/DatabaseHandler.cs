
/*
 * Stores the connection string given at construction and an error message that callers can set and
 * read.
 */
namespace UBODataManager
{
    internal class DatabaseHandler
    {
        private string m_strError;
        /// <summary>
        /// Error has no default, so it stays null until something assigns it.
        /// </summary>
        public string Error
        {
            get { return m_strError; }
            set { m_strError = value; }
        }
        private string m_strConnectionString = "";

        public DatabaseHandler(string strConnectionstring)
        {
            m_strConnectionString = strConnectionstring;
        }

        public UBOconfigurations fnGetConfigurations()
        {
            return null;
        }       
    }
}
