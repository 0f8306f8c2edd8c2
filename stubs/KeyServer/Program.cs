// Stand-in for the Galaxkey identity (public key) server (not the real server, which is a sign-in service).
// GET /identity/<email> answers that user's RSA public key XML. The first time an identity is asked for, a key pair
// is made and kept in the data folder as <email>.private.xml and <email>.public.xml, so that the user can take the
// private key from there to read records back.
// Start: KeyServer <port> <data folder>; it listens on 127.0.0.1 only.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

class Program
{
    static readonly object s_objLock = new object();

    static void Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: KeyServer <port> <data folder>");
            Environment.Exit(2);
        }
        string strFolder = args[1];
        Directory.CreateDirectory(strFolder);
        HttpListener objListener = new HttpListener();
        objListener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
        objListener.Start();
        Console.WriteLine("Identity server stand-in listening on 127.0.0.1:" + args[0]);
        while (true)
        {
            HttpListenerContext objContext = objListener.GetContext();
            int nStatus = 200;
            string strAnswer;
            Match objMatch = Regex.Match(Uri.UnescapeDataString(objContext.Request.Url.AbsolutePath), @"^/identity/([^/\\]+@[^/\\]+)$");
            if (!objMatch.Success)
            {
                nStatus = 404;
                strAnswer = "unknown path";
            }
            else
            {
                strAnswer = fnGetPublicKey(strFolder, objMatch.Groups[1].Value.Trim().ToLowerInvariant());
            }
            byte[] arrAnswer = Encoding.UTF8.GetBytes(strAnswer);
            objContext.Response.StatusCode = nStatus;
            objContext.Response.ContentType = "text/xml; charset=utf-8";
            objContext.Response.OutputStream.Write(arrAnswer, 0, arrAnswer.Length);
            objContext.Response.Close();
        }
    }

    static string fnGetPublicKey(string strFolder, string strEmail)
    {
        lock (s_objLock)
        {
            string strPublicFile = Path.Combine(strFolder, strEmail + ".public.xml");
            if (!File.Exists(strPublicFile))
            {
                using (RSA objRsa = RSA.Create(2048))
                {
                    File.WriteAllText(Path.Combine(strFolder, strEmail + ".private.xml"), objRsa.ToXmlString(true));
                    File.WriteAllText(strPublicFile, objRsa.ToXmlString(false));
                }
            }
            return File.ReadAllText(strPublicFile);
        }
    }
}
