// Replacement for the maker's KSecure library (not the original), written from what its callers need:
// appends timestamped lines to a log file, rolling it over into numbered backups past its size.
using System;
using System.IO;

namespace KSecure
{
    public class KEventLogger
    {
        public const int INFORMATION = 0;
        public const int ERROR = 1;

        public int FileSizeInKb = 1024;
        public int NoOfBackups = 1;

        string m_strLogFile;
        readonly object m_objLock = new object();

        public KEventLogger(string strLogFile)
        {
            m_strLogFile = strLogFile;
        }

        public void fnLog(string strMessage, int nLevel)
        {
            lock (m_objLock)
            {
                try
                {
                    FileInfo objInfo = new FileInfo(m_strLogFile);
                    if (objInfo.Exists && objInfo.Length > (long)FileSizeInKb * 1024)
                    {
                        File.Delete(m_strLogFile + "." + NoOfBackups);
                        for (int i = NoOfBackups - 1; i >= 1; i--)
                        {
                            if (File.Exists(m_strLogFile + "." + i))
                            {
                                File.Move(m_strLogFile + "." + i, m_strLogFile + "." + (i + 1));
                            }
                        }
                        if (NoOfBackups > 0)
                        {
                            File.Move(m_strLogFile, m_strLogFile + ".1");
                        }
                        else
                        {
                            File.Delete(m_strLogFile);
                        }
                    }
                    string strLevel = nLevel == ERROR ? "ERROR" : "INFORMATION";
                    File.AppendAllText(m_strLogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + strLevel + "] " + strMessage + Environment.NewLine);
                }
                catch (Exception) { }
            }
        }
    }
}
