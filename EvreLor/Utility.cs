/*
 * Helpers for the service's files and mail. They build a base path in the common application data
 * folder, create folders when they are missing, and load HTML email templates from a Templates
 * folder beside the running assembly. They also send HTML mail through the SMTP server, port, SSL
 * setting and credentials held in a VaultServiceConfig.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Mail;

namespace EvreLor
{
    class Utility
    {
        public static string fnGetAppBasePath()
        {
            // The parts are joined with a literal backslash rather than Path.Combine, so the
            // separator is the Windows one on every platform; IdentityManager builds the same path
            // for its Identities folder.
            return Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\" + "Galaxkey";
        }

        public static void fnCheckDirectory(string strPath)
        {
            if (!Directory.Exists(strPath))
            {
                // CreateDirectory also creates any missing parent folders of strPath.
                Directory.CreateDirectory(strPath);
            }
        }

        //Email templates ship beside the service in Templates\<name>.html
        public static string fnGetEmailTemplate(string strName)
        {
            // The template is found from the assembly's own location, not the current working
            // directory, so it does not matter where the process was started from.
            string strFile = Path.Combine(Path.GetDirectoryName(typeof(Utility).Assembly.Location), "Templates", strName + ".html");
            // A missing template gives an empty string rather than an exception, so the mail would
            // go out with an empty body.
            return File.Exists(strFile) ? File.ReadAllText(strFile) : "";
        }

        /// <summary>
        /// Never returns false: a failed send surfaces as an exception from Send, so callers must
        /// catch exceptions to learn of a failure.
        /// </summary>
        public static bool SendEmail(VaultServiceConfig objConfig, string strBody, string strTo, string strSubject)
        {
            using (MailMessage objMessage = new MailMessage())
            using (SmtpClient objClient = new SmtpClient(objConfig.strSMTPServer, objConfig.nSMTPPort))
            {
                objMessage.From = new MailAddress(objConfig.strSenderEmail, objConfig.strSenderName);
                // strTo may name several recipients separated by commas, because
                // MailAddressCollection.Add parses such a list.
                objMessage.To.Add(strTo);
                objMessage.Subject = strSubject;
                objMessage.Body = strBody;
                objMessage.IsBodyHtml = true;
                objClient.EnableSsl = objConfig.bUseSSL;
                // Credentials are set only when a username is configured; otherwise the message is
                // sent without authentication.
                if (!string.IsNullOrEmpty(objConfig.strSMTPUsername))
                {
                    objClient.Credentials = new NetworkCredential(objConfig.strSMTPUsername, objConfig.strSMTPPassword);
                }
                objClient.Send(objMessage);
            }
            return true;
        }
    }

    class Constants
    {
        public const string LOGS = "Logs";
        public const string LOG_FILE = "EvreLor.log";
    }
}
