// Stand-in for SQL Server (not SQL Server). It speaks enough of TDS 7.4 (MS-TDS) for SqlClient: PRELOGIN without
// encryption, LOGIN7, SQL batches and RPC sp_executesql; and it runs the statements on SQLite, one file per database.
// Start: SqlServer <port> <data folder> <schema.sql>; it listens on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

class Program
{
    internal static string s_strDataFolder;
    internal static string s_strSchema;
    internal static Dictionary<string, string> s_dictColumnTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    internal static readonly object s_objLock = new object();

    static void Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.Error.WriteLine("usage: SqlServer <port> <data folder> <schema.sql>");
            Environment.Exit(2);
        }
        int nPort = int.Parse(args[0]);
        s_strDataFolder = args[1];
        Directory.CreateDirectory(s_strDataFolder);
        s_strSchema = File.ReadAllText(args[2]);
        //declared type of every column, by name, as the schema gives it
        foreach (Match objMatch in Regex.Matches(s_strSchema, @"^\s*(\w+)\s+(bigint|int|datetime|nvarchar|varchar)\b", RegexOptions.Multiline | RegexOptions.IgnoreCase))
        {
            s_dictColumnTypes[objMatch.Groups[1].Value] = objMatch.Groups[2].Value.ToLowerInvariant();
        }

        // Binds to the loopback address only, so only clients on the same machine can connect,
        // whereas SQL Server listens on the interfaces and port its configuration names.
        TcpListener objListener = new TcpListener(IPAddress.Loopback, nPort);
        objListener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + nPort);
        while (true)
        {
            TcpClient objClient = objListener.AcceptTcpClient();
            Thread objThread = new Thread(() => new TdsSession(objClient).fnRun());
            objThread.IsBackground = true;
            objThread.Start();
        }
    }

    //T-SQL that the product uses and SQLite lacks
    internal static string fnToSqlite(string strSql)
    {
        // Only GETDATE(), CONVERT(varchar(10), x, 102) and a leading SELECT TOP are rewritten; any
        // other T-SQL reaches SQLite unchanged and either fails there or behaves as SQLite does,
        // not as SQL Server would.
        strSql = strSql.Trim().TrimEnd(';');
        strSql = Regex.Replace(strSql, @"\bgetdate\s*\(\s*\)", "datetime('now','localtime')", RegexOptions.IgnoreCase);
        strSql = Regex.Replace(strSql, @"\bconvert\s*\(\s*varchar\s*\(\s*10\s*\)\s*,\s*(.+?)\s*,\s*102\s*\)", "strftime('%Y.%m.%d', $1)", RegexOptions.IgnoreCase);
        Match objTop = Regex.Match(strSql, @"^select\s+top\s*\(?\s*(@\w+|\d+)\s*\)?", RegexOptions.IgnoreCase);
        if (objTop.Success)
        {
            strSql = "select " + strSql.Substring(objTop.Length) + " LIMIT " + objTop.Groups[1].Value;
        }
        return strSql;
    }

    internal static string fnSchemaToSqlite(string strSchema)
    {
        strSchema = Regex.Replace(strSchema, @"\b(big)?int\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s*PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
        return Regex.Replace(strSchema, @"\(\s*max\s*\)", "", RegexOptions.IgnoreCase);
    }
}

class TdsSession
{
    const byte TYPE_INTN = 0x26, TYPE_DATETIMN = 0x6F, TYPE_NVARCHAR = 0xE7, TYPE_VARCHAR = 0xA7;
    static readonly byte[] COLLATION = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly DateTime SQL_EPOCH = new DateTime(1900, 1, 1);

    TcpClient m_objClient;
    NetworkStream m_objStream;
    SqliteConnection m_objDb;
    int m_nPacketSize = 4096;

    public TdsSession(TcpClient objClient)
    {
        m_objClient = objClient;
        m_objStream = objClient.GetStream();
    }

    public void fnRun()
    {
        try
        {
            byte nType;
            byte[] arrMessage;
            while (fnReadMessage(out nType, out arrMessage))
            {
                switch (nType)
                {
                    case 0x12: fnPreLogin(); break;
                    case 0x10: fnLogin(arrMessage); break;
                    case 0x01: fnBatch(arrMessage); break;
                    case 0x03: fnRpc(arrMessage); break;
                    case 0x06: fnSend(fnDone(0xFD, 0x0020, 0, 0)); break;
                    // Any other message type, such as a transaction manager request, gets an error
                    // reply here, whereas SQL Server handles it.
                    default: fnSend(fnError("Unsupported TDS message " + nType, 0xFD)); break;
                }
            }
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("session ended: " + ex.Message);
        }
        finally
        {
            if (m_objDb != null) m_objDb.Dispose();
            m_objClient.Close();
        }
    }

    bool fnReadMessage(out byte nType, out byte[] arrMessage)
    {
        nType = 0;
        arrMessage = null;
        MemoryStream objMessage = new MemoryStream();
        byte[] arrHeader = new byte[8];
        while (true)
        {
            if (!fnReadExactly(arrHeader, 8)) return false;
            nType = arrHeader[0];
            int nLength = (arrHeader[2] << 8) | arrHeader[3];
            byte[] arrBody = new byte[nLength - 8];
            if (!fnReadExactly(arrBody, arrBody.Length)) return false;
            objMessage.Write(arrBody, 0, arrBody.Length);
            if ((arrHeader[1] & 0x01) != 0) break;
        }
        arrMessage = objMessage.ToArray();
        return true;
    }

    bool fnReadExactly(byte[] arrBuffer, int nCount)
    {
        int nRead = 0;
        while (nRead < nCount)
        {
            int n = m_objStream.Read(arrBuffer, nRead, nCount - nRead);
            if (n <= 0) return false;
            nRead += n;
        }
        return true;
    }

    void fnSend(byte[] arrPayload)
    {
        int nMax = m_nPacketSize - 8;
        int nOffset = 0;
        byte nPacketId = 1;
        do
        {
            int nChunk = Math.Min(nMax, arrPayload.Length - nOffset);
            bool bLast = nOffset + nChunk >= arrPayload.Length;
            byte[] arrPacket = new byte[nChunk + 8];
            arrPacket[0] = 0x04;
            arrPacket[1] = (byte)(bLast ? 0x01 : 0x00);
            arrPacket[2] = (byte)((nChunk + 8) >> 8);
            arrPacket[3] = (byte)((nChunk + 8) & 0xFF);
            arrPacket[6] = nPacketId++;
            Array.Copy(arrPayload, nOffset, arrPacket, 8, nChunk);
            m_objStream.Write(arrPacket, 0, arrPacket.Length);
            nOffset += nChunk;
        } while (nOffset < arrPayload.Length);
    }

    void fnPreLogin()
    {
        //VERSION, ENCRYPTION (not supported), INSTOPT, MARS (off)
        byte[] arrData = { 0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02, 0x00, 0x00 };
        MemoryStream objOut = new MemoryStream();
        int nOffset = 4 * 5 + 1;
        int[] arrLengths = { 6, 1, 1, 1 };
        for (int i = 0; i < 4; i++)
        {
            objOut.WriteByte((byte)i);
            objOut.WriteByte((byte)(nOffset >> 8));
            objOut.WriteByte((byte)nOffset);
            objOut.WriteByte(0);
            objOut.WriteByte((byte)arrLengths[i]);
            nOffset += arrLengths[i];
        }
        objOut.WriteByte(0xFF);
        objOut.Write(arrData, 0, arrData.Length);
        fnSend(objOut.ToArray());
    }

    /// <summary>
    /// Accepts any user name and password without checking them, unlike SQL Server, which fails the
    /// login when the credentials are wrong.
    /// </summary>
    void fnLogin(byte[] arrLogin)
    {
        int nPacketSize = BitConverter.ToInt32(arrLogin, 8);
        int nDbOffset = BitConverter.ToUInt16(arrLogin, 68);
        int nDbLength = BitConverter.ToUInt16(arrLogin, 70);
        string strDatabase = Encoding.Unicode.GetString(arrLogin, nDbOffset, nDbLength * 2);
        if (string.IsNullOrEmpty(strDatabase)) strDatabase = "master";

        MemoryStream objOut = new MemoryStream();
        BinaryWriter objWriter = new BinaryWriter(objOut);
        try
        {
            fnOpenDatabase(strDatabase);
        }
        catch (Exception ex)
        {
            fnSend(fnError("Cannot open database \"" + strDatabase + "\": " + ex.Message, 0xFD));
            return;
        }

        fnEnvChange(objWriter, 1, fnBVarChar(strDatabase), fnBVarChar("master"));
        byte[] arrCollation = new byte[6];
        arrCollation[0] = 5;
        Array.Copy(COLLATION, 0, arrCollation, 1, 5);
        fnEnvChange(objWriter, 7, arrCollation, new byte[] { 0 });
        if (nPacketSize >= 512 && nPacketSize <= 32767)
        {
            fnEnvChange(objWriter, 4, fnBVarChar(nPacketSize.ToString()), fnBVarChar(m_nPacketSize.ToString()));
        }

        byte[] arrProgName = fnBVarChar("Microsoft SQL Server");
        objWriter.Write((byte)0xAD);
        objWriter.Write((ushort)(1 + 4 + arrProgName.Length + 4));
        objWriter.Write((byte)1);
        objWriter.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        objWriter.Write(arrProgName);
        objWriter.Write(new byte[] { 0x0F, 0x00, 0x07, 0xD0 });
        if ((arrLogin[27] & 0x10) != 0)
        {
            objWriter.Write((byte)0xAE);
            objWriter.Write((byte)0xFF);
        }
        objWriter.Write(fnDone(0xFD, 0, 0, 0));
        objWriter.Flush();
        fnSend(objOut.ToArray());
        if (nPacketSize >= 512 && nPacketSize <= 32767)
        {
            m_nPacketSize = nPacketSize;
        }
    }

    void fnOpenDatabase(string strDatabase)
    {
        string strFile = Path.Combine(Program.s_strDataFolder, Regex.Replace(strDatabase, @"[^\w.-]", "_") + ".db");
        lock (Program.s_objLock)
        {
            bool bNew = !File.Exists(strFile);
            m_objDb = new SqliteConnection("Data Source=" + strFile);
            m_objDb.Open();
            // A database that does not exist yet is created here as a new SQLite file holding the
            // schema, whereas SQL Server fails a login to an unknown database.
            if (bNew)
            {
                using (SqliteCommand objCommand = m_objDb.CreateCommand())
                {
                    objCommand.CommandText = Program.fnSchemaToSqlite(Program.s_strSchema);
                    objCommand.ExecuteNonQuery();
                }
            }
        }
    }

    static void fnEnvChange(BinaryWriter objWriter, byte nType, byte[] arrNew, byte[] arrOld)
    {
        objWriter.Write((byte)0xE3);
        objWriter.Write((ushort)(1 + arrNew.Length + arrOld.Length));
        objWriter.Write(nType);
        objWriter.Write(arrNew);
        objWriter.Write(arrOld);
    }

    static byte[] fnBVarChar(string strValue)
    {
        byte[] arrText = Encoding.Unicode.GetBytes(strValue);
        byte[] arrResult = new byte[arrText.Length + 1];
        arrResult[0] = (byte)strValue.Length;
        Array.Copy(arrText, 0, arrResult, 1, arrText.Length);
        return arrResult;
    }

    static int fnSkipAllHeaders(byte[] arrMessage)
    {
        //TDS 7.2+: ALL_HEADERS starts with its total length
        return arrMessage.Length >= 4 ? BitConverter.ToInt32(arrMessage, 0) : 0;
    }

    void fnBatch(byte[] arrMessage)
    {
        int nStart = fnSkipAllHeaders(arrMessage);
        string strSql = Encoding.Unicode.GetString(arrMessage, nStart, arrMessage.Length - nStart);
        fnSend(fnExecute(strSql, new Dictionary<string, object>(), false));
    }

    void fnRpc(byte[] arrMessage)
    {
        BinaryReader objReader = new BinaryReader(new MemoryStream(arrMessage));
        objReader.BaseStream.Position = fnSkipAllHeaders(arrMessage);
        ushort nNameLength = objReader.ReadUInt16();
        string strProc;
        if (nNameLength == 0xFFFF)
        {
            ushort nProcId = objReader.ReadUInt16();
            strProc = nProcId == 10 ? "sp_executesql" : "proc#" + nProcId;
        }
        else
        {
            strProc = Encoding.Unicode.GetString(objReader.ReadBytes(nNameLength * 2));
        }
        objReader.ReadUInt16(); //option flags

        List<KeyValuePair<string, object>> lstParams = new List<KeyValuePair<string, object>>();
        try
        {
            while (objReader.BaseStream.Position < objReader.BaseStream.Length)
            {
                string strName = Encoding.Unicode.GetString(objReader.ReadBytes(objReader.ReadByte() * 2));
                objReader.ReadByte(); //status flags
                lstParams.Add(new KeyValuePair<string, object>(strName, fnReadValue(objReader)));
            }
        }
        catch (Exception ex)
        {
            fnSend(fnError("Cannot read RPC parameters: " + ex.Message, 0xFE));
            return;
        }
        // Only sp_executesql is run; any other procedure name is reported as missing, even where
        // SQL Server would run that procedure.
        if (!strProc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || lstParams.Count == 0)
        {
            fnSend(fnError("Could not find stored procedure '" + strProc + "'.", 0xFE));
            return;
        }
        Dictionary<string, object> dictParams = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        // The parameter declaration string is skipped, so each parameter's type comes from the
        // value sent, not from the declarations SQL Server applies.
        for (int i = 2; i < lstParams.Count; i++)
        {
            dictParams[lstParams[i].Key] = lstParams[i].Value;
        }
        fnSend(fnExecute(Convert.ToString(lstParams[0].Value), dictParams, true));
    }

    //The parameter types the product sends: INT and BIGINT (INTN), DATETIME (DATETIMN), VARCHAR and NVARCHAR (also MAX, in PLP chunks), and NULL
    static object fnReadValue(BinaryReader objReader)
    {
        byte nType = objReader.ReadByte();
        switch (nType)
        {
            case TYPE_INTN:
            case TYPE_DATETIMN:
                {
                    objReader.ReadByte(); //max length
                    int nLength = objReader.ReadByte();
                    if (nLength == 0) return DBNull.Value;
                    byte[] arrValue = objReader.ReadBytes(nLength);
                    if (nType == TYPE_DATETIMN)
                    {
                        return SQL_EPOCH.AddDays(BitConverter.ToInt32(arrValue, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(arrValue, 4) * 10 / 3.0));
                    }
                    return nLength == 4 ? BitConverter.ToInt32(arrValue, 0) : BitConverter.ToInt64(arrValue, 0);
                }
            case TYPE_NVARCHAR:
            case TYPE_VARCHAR:
                {
                    ushort nMax = objReader.ReadUInt16();
                    objReader.ReadBytes(5); //collation
                    byte[] arrValue;
                    if (nMax == 0xFFFF)
                    {
                        arrValue = fnReadPlp(objReader);
                    }
                    else
                    {
                        ushort nLength = objReader.ReadUInt16();
                        arrValue = nLength == 0xFFFF ? null : objReader.ReadBytes(nLength);
                    }
                    if (arrValue == null) return DBNull.Value;
                    return nType == TYPE_NVARCHAR ? Encoding.Unicode.GetString(arrValue) : Encoding.Latin1.GetString(arrValue);
                }
            default:
                // Any other parameter type, such as decimal or bit, ends the call with an error
                // here, where SQL Server would accept it.
                throw new NotSupportedException("parameter type 0x" + nType.ToString("X2"));
        }
    }

    static byte[] fnReadPlp(BinaryReader objReader)
    {
        ulong nTotal = objReader.ReadUInt64();
        if (nTotal == 0xFFFFFFFFFFFFFFFF) return null;
        MemoryStream objValue = new MemoryStream();
        while (true)
        {
            uint nChunk = objReader.ReadUInt32();
            if (nChunk == 0) break;
            objValue.Write(objReader.ReadBytes((int)nChunk), 0, (int)nChunk);
        }
        return objValue.ToArray();
    }

    byte[] fnExecute(string strSql, Dictionary<string, object> dictParams, bool bRpc)
    {
        MemoryStream objOut = new MemoryStream();
        BinaryWriter objWriter = new BinaryWriter(objOut);
        byte nDoneToken = bRpc ? (byte)0xFF : (byte)0xFD;
        try
        {
            List<object[]> lstRows = new List<object[]>();
            string[] arrNames = null;
            int nAffected;
            // Every statement of every session runs under this one process-wide lock, so sessions
            // never execute at the same time, unlike SQL Server, which runs them concurrently
            // under its own locking.
            lock (Program.s_objLock)
            {
                using (SqliteCommand objCommand = m_objDb.CreateCommand())
                {
                    objCommand.CommandText = Program.fnToSqlite(strSql);
                    foreach (KeyValuePair<string, object> objParam in dictParams)
                    {
                        object objValue = objParam.Value is DateTime ? ((DateTime)objParam.Value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) : objParam.Value;
                        objCommand.Parameters.AddWithValue(objParam.Key.StartsWith("@") ? objParam.Key : "@" + objParam.Key, objValue ?? DBNull.Value);
                    }
                    using (SqliteDataReader objReader = objCommand.ExecuteReader())
                    {
                        if (objReader.FieldCount > 0)
                        {
                            arrNames = new string[objReader.FieldCount];
                            for (int i = 0; i < arrNames.Length; i++) arrNames[i] = objReader.GetName(i);
                            while (objReader.Read())
                            {
                                object[] arrRow = new object[arrNames.Length];
                                objReader.GetValues(arrRow);
                                lstRows.Add(arrRow);
                            }
                        }
                        nAffected = objReader.RecordsAffected;
                    }
                }
            }

            if (arrNames != null)
            {
                fnWriteResult(objWriter, arrNames, lstRows);
                objWriter.Write(fnDone(nDoneToken, 0x0010, 0xC1, lstRows.Count));
            }
            else
            {
                objWriter.Write(fnDone(nDoneToken, 0x0010, 0, Math.Max(nAffected, 0)));
            }
            if (bRpc)
            {
                objWriter.Write((byte)0x79);
                objWriter.Write(0);
                objWriter.Write(fnDone(0xFE, 0, 0xE0, 0));
            }
        }
        catch (Exception ex)
        {
            objOut.SetLength(0);
            objWriter.Write(fnError(ex.Message, bRpc ? (byte)0xFE : (byte)0xFD));
        }
        objWriter.Flush();
        return objOut.ToArray();
    }

    //Column types follow the schema's declared types; other columns (COUNT(...) and such) are INT when they hold integers
    static void fnWriteResult(BinaryWriter objWriter, string[] arrNames, List<object[]> lstRows)
    {
        string[] arrTypes = new string[arrNames.Length];
        for (int i = 0; i < arrNames.Length; i++)
        {
            if (!Program.s_dictColumnTypes.TryGetValue(arrNames[i], out arrTypes[i]))
            {
                bool bInteger = lstRows.Count > 0;
                bool bSmall = true;
                foreach (object[] arrRow in lstRows)
                {
                    if (arrRow[i] is long) bSmall &= (long)arrRow[i] >= int.MinValue && (long)arrRow[i] <= int.MaxValue;
                    else if (!(arrRow[i] is DBNull)) bInteger = false;
                }
                arrTypes[i] = bInteger ? (bSmall ? "int" : "bigint") : "nvarchar";
            }
        }

        objWriter.Write((byte)0x81);
        objWriter.Write((ushort)arrNames.Length);
        for (int i = 0; i < arrNames.Length; i++)
        {
            objWriter.Write(0u);
            objWriter.Write((ushort)0x0009);
            switch (arrTypes[i])
            {
                case "bigint": objWriter.Write(TYPE_INTN); objWriter.Write((byte)8); break;
                case "int": objWriter.Write(TYPE_INTN); objWriter.Write((byte)4); break;
                case "datetime": objWriter.Write(TYPE_DATETIMN); objWriter.Write((byte)8); break;
                // Every text column goes out as NVARCHAR(MAX), even one the schema declares as
                // varchar, and so does any unknown column that does not hold only integers,
                // whereas SQL Server reports each column's own type and length.
                default: objWriter.Write(TYPE_NVARCHAR); objWriter.Write((ushort)0xFFFF); objWriter.Write(COLLATION); break;
            }
            objWriter.Write(fnBVarChar(arrNames[i]));
        }

        foreach (object[] arrRow in lstRows)
        {
            objWriter.Write((byte)0xD1);
            for (int i = 0; i < arrNames.Length; i++)
            {
                object objValue = arrRow[i];
                switch (arrTypes[i])
                {
                    case "bigint":
                    case "int":
                        long nValue;
                        if (objValue is DBNull || !long.TryParse(Convert.ToString(objValue, CultureInfo.InvariantCulture), out nValue))
                        {
                            objWriter.Write((byte)0);
                        }
                        else if (arrTypes[i] == "int")
                        {
                            objWriter.Write((byte)4);
                            objWriter.Write((int)nValue);
                        }
                        else
                        {
                            objWriter.Write((byte)8);
                            objWriter.Write(nValue);
                        }
                        break;
                    case "datetime":
                        DateTime dtValue;
                        if (objValue is DBNull || !DateTime.TryParse(Convert.ToString(objValue, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out dtValue))
                        {
                            objWriter.Write((byte)0);
                        }
                        else
                        {
                            objWriter.Write((byte)8);
                            objWriter.Write((dtValue.Date - SQL_EPOCH).Days);
                            objWriter.Write((uint)Math.Min(25919999, Math.Round(dtValue.TimeOfDay.TotalMilliseconds * 0.3)));
                        }
                        break;
                    default:
                        if (objValue is DBNull)
                        {
                            objWriter.Write(0xFFFFFFFFFFFFFFFF);
                        }
                        else
                        {
                            byte[] arrText = Encoding.Unicode.GetBytes(Convert.ToString(objValue, CultureInfo.InvariantCulture));
                            objWriter.Write((ulong)arrText.Length);
                            if (arrText.Length > 0)
                            {
                                objWriter.Write((uint)arrText.Length);
                                objWriter.Write(arrText);
                            }
                            objWriter.Write(0u);
                        }
                        break;
                }
            }
        }
    }

    static byte[] fnDone(byte nToken, ushort nStatus, ushort nCommand, long nCount)
    {
        byte[] arrDone = new byte[13];
        arrDone[0] = nToken;
        BitConverter.GetBytes(nStatus).CopyTo(arrDone, 1);
        BitConverter.GetBytes(nCommand).CopyTo(arrDone, 3);
        BitConverter.GetBytes(nCount).CopyTo(arrDone, 5);
        return arrDone;
    }

    static byte[] fnError(string strMessage, byte nDoneToken)
    {
        MemoryStream objOut = new MemoryStream();
        BinaryWriter objWriter = new BinaryWriter(objOut);
        byte[] arrMessage = Encoding.Unicode.GetBytes(strMessage);
        byte[] arrServer = fnBVarChar("SqlServerStandIn");
        objWriter.Write((byte)0xAA);
        objWriter.Write((ushort)(4 + 1 + 1 + 2 + arrMessage.Length + arrServer.Length + 1 + 4));
        // Every error carries number 50000 and severity 16, where SQL Server reports the number
        // and severity of the actual error.
        objWriter.Write(50000);
        objWriter.Write((byte)1);
        objWriter.Write((byte)16);
        objWriter.Write((ushort)strMessage.Length);
        objWriter.Write(arrMessage);
        objWriter.Write(arrServer);
        objWriter.Write((byte)0);
        objWriter.Write(1);
        objWriter.Write(fnDone(nDoneToken, 0x0002, 0, 0));
        objWriter.Flush();
        return objOut.ToArray();
    }
}
