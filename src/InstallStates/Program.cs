/*
 * Runs the install-statistics job as a console program. Main runs Work.Do once, prints a
 * completion line, and waits for a key only when "/stop" is among the arguments.
 * DataAcquisitionHelper supplies the client id for the GA tracker; on first use it creates a GUID
 * and stores it in the 32-bit view of the local-machine registry. GALogger is handed to that
 * tracker and writes each message to the console under a timestamped header: errors go to standard
 * error, and info and warnings go to standard output.
 */
using MelraZo.InstallStats.BigData;
using MelraZo.AppEventDefinition;
using Ixtelin.GoogleAnalytics;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace MelraZo.InstallStates
{
    class Program
    {
        static void Main(string[] args)
        {
            new Work().Do();
            Console.WriteLine("Work complete.");
            // LINQ Contains on a string array compares whole arguments exactly and
            // case-sensitively, so "/STOP" or "-stop" does not pause.
            if (args.Contains("/stop"))
            {
                Console.ReadKey();
            }
        }
    }

    public static class DataAcquisitionHelper
    {
        public const string GAAppName = "MelraZo PC";

        public static string GetGAClientId()
        {
            // The 32-bit view is the same one Work reads and writes, so on 64-bit Windows all of
            // them use the same redirected key.
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                // CreateSubKey opens the key for writing, creating it if needed, so SetValue below
                // can persist a new id; this needs write access to the local-machine hive.
                using (var subKey = baseKey.CreateSubKey(@"SOFTWARE\Ixtelin\MelraZo"))
                {
                    var clientId = subKey.GetValue("ClientID") as string;
                    // A missing value, a non-string value (the "as" cast gives null) or a blank
                    // one all produce a fresh GUID; once stored, later runs reuse it, so the id
                    // stays stable per machine.
                    if (string.IsNullOrWhiteSpace(clientId))
                    {
                        clientId = Guid.NewGuid().ToString();
                        subKey.SetValue("ClientID", clientId);
                    }
                    return clientId;
                }
            }
        }
    }
    public class GALogger : IGALogger
    {
        public void Error(Exception ex, string msg, [CallerFilePath] string file = "", [CallerMemberName] string func = "", [CallerLineNumber] int line = 0)
        {
            Console.Error.WriteLine(FormatMessage("ERROR", ex, msg, file, func, line));
        }

        public void Info(string msg, [CallerFilePath] string file = "", [CallerMemberName] string func = "", [CallerLineNumber] int line = 0)
        {
            Console.WriteLine(FormatMessage("INFO", null, msg, file, func, line));
        }

        public void Warn(Exception ex, string msg, [CallerFilePath] string file = "", [CallerMemberName] string func = "", [CallerLineNumber] int line = 0)
        {
            Console.WriteLine(FormatMessage("WARN", ex, msg, file, func, line));
        }

        private string FormatMessage(string level, Exception ex, string msg, string file, string func, int line)
        {
            StringBuilder log = new StringBuilder();
            int threadId = Thread.CurrentThread.ManagedThreadId;
            string fileName = Path.GetFileName(file);
            // The header holds a timestamp down to ten-thousandths of a second, then the level
            // padded to 5, thread id and caller line padded to 4, member name padded to 20, and
            // only the file name; for example, level "INFO" becomes "INFO " and thread 1 becomes
            // "1   ".
            log.Append(string.Format("{0:yyyy-MM-dd HH:mm:ss:ffff}|{1,-5}|T:{2,-4}|L:{3,-4}|{4,-20}|{5}", DateTime.Now, level, threadId, line, func, fileName));
            // Message and exception text each start on their own line after the header and are
            // left out when empty or null.
            if (!string.IsNullOrEmpty(msg))
            {
                log.AppendLine();
                log.Append(msg);
            }
            if (ex != null)
            {
                log.AppendLine();
                log.Append(ex.ToString());
            }

            return log.ToString();
        }
    }

}
