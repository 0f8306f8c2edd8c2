// Example: lists the secured UBO records, decrypted with the two users' private keys, as the web portal does.
// mono ListRecords.exe "<secured database connection string>" <user one email> <user one private key file> <user two email> <user two private key file>
using System;
using System.Collections.Generic;
using System.IO;
using UBODataManager;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 5)
        {
            Console.Error.WriteLine("usage: ListRecords <secured db connection string> <user one email> <user one private key file> <user two email> <user two private key file>");
            return 2;
        }
        DataManager objManager = new DataManager("", args[0]);
        int nTotal;
        string strIds;
        List<UBOSFRecord> lstRecords = objManager.fnGetDecryptedList(File.ReadAllText(args[2]), File.ReadAllText(args[4]), args[1], args[3], "", 0, 0, false, out nTotal, out strIds);
        Console.WriteLine(nTotal + " secured records, " + lstRecords.Count + " decrypted");
        for (int i = 0; i < lstRecords.Count; i++)
        {
            Console.WriteLine(lstRecords[i].getCSV(i == 0));
        }
        if (!string.IsNullOrEmpty(objManager.Error))
        {
            Console.Error.WriteLine(objManager.Error);
        }
        return lstRecords.Count == nTotal ? 0 : 1;
    }
}
