/*
 * Starts and owns the processes the tests talk to, a SQL server and a key server built from the
 * repository's stubs, each on a free loopback port. One instance is shared by the whole collection
 * through StandInsCollection: its constructor runs before the first test and Dispose after the
 * last. Every process started through fnStart is recorded and killed at the end, including those a
 * test starts itself, such as ServiceTests' mail server. Static helpers cover SQL access, polling,
 * port checks, field encryption and storing the service's settings.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Xunit;

namespace Security.Tests
{
    //All tests share the stand-ins and the service's fixed data folder, so they run one after another
    [CollectionDefinition("StandIns")]
    public class StandInsCollection : ICollectionFixture<StandIns> { }

    public class StandIns : IDisposable
    {
        public static readonly string RepoRoot = fnFindRepoRoot();
        //Where the service and the library keep their files (Utility.fnGetAppBasePath)
        public static readonly string BasePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + "Galaxkey";
        /// <summary>
        /// One folder per fixture instance; it holds the SQL data and the keys and is deleted in
        /// Dispose.
        /// </summary>
        public readonly string TempFolder = Path.Combine(Path.GetTempPath(), "security-tests-" + Guid.NewGuid().ToString("N"));
        public int SqlPort;
        public int KeyPort;
        public string KeyFolder;
        readonly List<Process> m_lstProcesses = new List<Process>();

        public StandIns()
        {
            Directory.CreateDirectory(TempFolder);
            SqlPort = fnFreePort();
            // Arguments are the port, a data folder and the schema script; the key server's port
            // is chosen only after the SQL server is listening.
            fnStart("dotnet", fnQuote(Path.Combine(RepoRoot, "stubs", "SqlServer", "bin", "SqlServer.dll")) + " " + SqlPort + " " + fnQuote(Path.Combine(TempFolder, "sql")) + " " + fnQuote(Path.Combine(RepoRoot, "UBODataManager", "db", "schema.sql")), SqlPort);
            KeyPort = fnFreePort();
            KeyFolder = Path.Combine(TempFolder, "keys");
            // Tests read each user's public and private XML from KeyFolder.
            fnStart("dotnet", fnQuote(Path.Combine(RepoRoot, "stubs", "KeyServer", "bin", "KeyServer.dll")) + " " + KeyPort + " " + fnQuote(KeyFolder), KeyPort);
        }

        //A new, empty database of the stand-in
        public string fnNewDatabase()
        {
            return fnConnectionString("db" + Guid.NewGuid().ToString("N"));
        }

        public string fnConnectionString(string strDatabase)
        {
            return string.Format("Server = {0}; Database = {1}; User Id = {2};Password = {3};", "127.0.0.1," + SqlPort, strDatabase, "sa", "sa");
        }

        public Process fnStart(string strFile, string strArgs, int nPort)
        {
            ProcessStartInfo objInfo = new ProcessStartInfo(strFile, strArgs);
            objInfo.UseShellExecute = false;
            objInfo.RedirectStandardOutput = true;
            objInfo.RedirectStandardError = true;
            Process objProcess = Process.Start(objInfo);
            // Both streams are read with empty handlers so the child's output pipes are drained
            // and never fill up and block it.
            objProcess.OutputDataReceived += (s, e) => { };
            objProcess.ErrorDataReceived += (s, e) => { };
            objProcess.BeginOutputReadLine();
            objProcess.BeginErrorReadLine();
            m_lstProcesses.Add(objProcess);
            // The process is listed before the wait, so even if the wait throws TimeoutException,
            // Dispose still kills it.
            fnWaitFor(() => fnIsListening(nPort), 60, strFile + " " + strArgs + " did not start listening");
            return objProcess;
        }

        /// <summary>
        /// The condition is checked before any timeout test, so one that is already true returns at
        /// once; a false one is retried every 200 ms, about 300 times in 60 s, then
        /// TimeoutException carries strWhat.
        /// </summary>
        public static void fnWaitFor(Func<bool> fnCondition, int nSeconds, string strWhat)
        {
            DateTime dtEnd = DateTime.Now.AddSeconds(nSeconds);
            while (!fnCondition())
            {
                if (DateTime.Now > dtEnd)
                {
                    throw new TimeoutException(strWhat);
                }
                Thread.Sleep(200);
            }
        }

        static bool fnIsListening(int nPort)
        {
            try
            {
                using (TcpClient objClient = new TcpClient())
                {
                    // A completed connect means something listens; a refused one throws
                    // SocketException and yields false.
                    objClient.Connect(IPAddress.Loopback, nPort);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public static int fnFreePort()
        {
            // Port 0 lets the system choose a free port, and the listener is stopped before
            // returning so the caller can bind it.
            TcpListener objListener = new TcpListener(IPAddress.Loopback, 0);
            objListener.Start();
            int nPort = ((IPEndPoint)objListener.LocalEndpoint).Port;
            objListener.Stop();
            return nPort;
        }

        static string fnQuote(string strValue)
        {
            return "\"" + strValue + "\"";
        }

        static string fnFindRepoRoot()
        {
            DirectoryInfo objDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test output folder until the folder holding Security.sln is found.
            while (!File.Exists(Path.Combine(objDir.FullName, "Security.sln")))
            {
                objDir = objDir.Parent;
            }
            return objDir.FullName;
        }

        public static void fnExecute(string strConnection, string strSql, params object[] arrParams)
        {
            using (SqlConnection objConnection = new SqlConnection(strConnection))
            using (SqlCommand objCommand = new SqlCommand(strSql, objConnection))
            {
                objConnection.Open();
                for (int i = 0; i < arrParams.Length; i++)
                {
                    // Arguments become @p0, @p1, in order; null is sent as DBNull because a
                    // parameter with a null value is not sent to the server.
                    objCommand.Parameters.AddWithValue("@p" + i, arrParams[i] ?? DBNull.Value);
                }
                objCommand.ExecuteNonQuery();
            }
        }

        public static List<Dictionary<string, object>> fnQuery(string strConnection, string strSql)
        {
            List<Dictionary<string, object>> lstRows = new List<Dictionary<string, object>>();
            using (SqlConnection objConnection = new SqlConnection(strConnection))
            using (SqlCommand objCommand = new SqlCommand(strSql, objConnection))
            {
                objConnection.Open();
                using (SqlDataReader objReader = objCommand.ExecuteReader())
                {
                    while (objReader.Read())
                    {
                        // Keys ignore case, so a lookup such as "Galax_key_id" does not depend on
                        // the column's spelling; database nulls stay DBNull.Value.
                        Dictionary<string, object> dictRow = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < objReader.FieldCount; i++)
                        {
                            dictRow[objReader.GetName(i)] = objReader[i];
                        }
                        lstRows.Add(dictRow);
                    }
                }
            }
            return lstRows;
        }

        //A Salesforce-encrypted field: base64 of IV followed by AES-128-CBC, key = the SF key's UTF-8 bytes
        public static string fnSFEncrypt(string strKey, string strPlain)
        {
            // Aes.Create defaults to CBC with PKCS7 padding.
            using (Aes objAes = Aes.Create())
            {
                // The key's byte count picks the AES size, 16 bytes for SF_KEY; a length other
                // than 16, 24 or 32 bytes throws.
                objAes.Key = Encoding.UTF8.GetBytes(strKey);
                // A fresh random IV on each call makes equal plaintexts encrypt differently.
                objAes.GenerateIV();
                byte[] arrPlain = Encoding.UTF8.GetBytes(strPlain);
                byte[] arrCipher = objAes.CreateEncryptor().TransformFinalBlock(arrPlain, 0, arrPlain.Length);
                // E.g. "Amina" is 5 bytes, padded to 16, so 16 + 16 = 32 bytes become 44 base64
                // characters.
                byte[] arrAll = new byte[16 + arrCipher.Length];
                objAes.IV.CopyTo(arrAll, 0);
                arrCipher.CopyTo(arrAll, 16);
                return Convert.ToBase64String(arrAll);
            }
        }

        //As the settings are written: "mono EvreLor.exe <settings.xml>"; returns its exit status
        public static int fnSaveSettings(string strExe, string strSettingsFile)
        {
            Process objWrite = Process.Start(new ProcessStartInfo("mono", fnQuote(strExe) + " " + fnQuote(strSettingsFile)) { UseShellExecute = false });
            // The write must finish within 60 s or the test fails here.
            Assert.True(objWrite.WaitForExit(60000));
            return objWrite.ExitCode;
        }

        public static void fnKill(Process objProcess)
        {
            try
            {
                // Null or already exited processes are skipped, and all exceptions are swallowed
                // so cleanup goes on with the other processes.
                if (objProcess != null && !objProcess.HasExited)
                {
                    objProcess.Kill();
                    objProcess.WaitForExit(10000);
                }
            }
            catch (Exception) { }
        }

        public void Dispose()
        {
            m_lstProcesses.ForEach(fnKill);
            try
            {
                // Errors are ignored so a locked or missing folder does not fail the collection's
                // teardown.
                Directory.Delete(TempFolder, true);
            }
            catch (Exception) { }
        }
    }
}
