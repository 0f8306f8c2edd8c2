/*
 * Defines a holder that pairs an email with a key and two credential coordinates, plus internal
 * helpers for the application's shared folder path and shared formatting and configuration
 * constants.
 */
using System;

namespace UBODataManager
{
    public class FidoConfig
    {
        #region Variables

        private string strEmail;
        private string strFidoKey;
        private string strCredentialKeyX;
        private string strCredentialKeyY;

        #endregion

        #region Properties

        public string Email
        {
            get { return strEmail; }
            set { strEmail = value; }
        }
        public string FidoKey
        {
            get { return strFidoKey; }
            set { strFidoKey = value; }
        }
        public string CredentialKeyX
        {
            get { return strCredentialKeyX; }
            set { strCredentialKeyX = value; }
        }
        public string CredentialKeyY
        {
            get { return strCredentialKeyY; }
            set { strCredentialKeyY = value; }
        }

        #endregion
    }

    class Utility
    {
        public static string fnGetAppBasePath()
        {
            // Joins with a literal backslash, not Path.Combine, so the result carries Windows
            // separators, e.g. C:\ProgramData becomes C:\ProgramData\ plus the folder name.
            return Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\" + "Galaxkey";
        }
    }

    class Constants
    {
        /// <summary>
        /// Day comes before month and HH is the 24-hour clock.
        /// </summary>
        public const string DATE_FORMAT = "dd/MM/yyyy HH:mm:ss";
        /// <summary>
        /// Being static rather than const, it can be reassigned at runtime.
        /// </summary>
        public static string CONFIG_AES = "<CONFIG_AES_KEY>";
    }
}
