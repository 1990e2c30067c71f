// Stands in for the call-centre back end the program talks to: starts the HTTP API (Api.cs) on TCP and the PBX
// (Pbx.cs) on UDP with the same port number, both working from data.json beside the exe.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;

namespace StandInServer
{
    public static class Program
    {
        private static readonly object logLock = new object();

        public static string DataPath;
        public static volatile Data Data;

        public static int Main(string[] args)
        {
            int port = 8088;
            int tokenSeconds = 86400;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--token-seconds") tokenSeconds = int.Parse(args[++i]);
            }

            DataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            Data = Data.Load(DataPath);

            var pbx = new Pbx();
            pbx.Start(port);
            new Api(pbx, tokenSeconds).Start(port);
            Log($"stand-in server: HTTP on TCP {port}, PBX on UDP {port}, tokens last {tokenSeconds} s, data {DataPath}");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>One line on the console per request or SIP message.</summary>
        public static void Log(string line)
        {
            lock (logLock)
            {
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + line);
            }
        }
    }

    /// <summary>The contents of data.json.</summary>
    public class Data
    {
        public string SipPassword;
        public int OutsideRingSeconds = 3;
        public List<User> Users = new List<User>();
        public List<Extension> Extensions = new List<Extension>();
        public List<QueueInfo> Queues = new List<QueueInfo>();
        public List<BreakReason> BreakReasons = new List<BreakReason>();
        public List<FeatureCode> FeatureCodes = new List<FeatureCode>();
        public List<DirectoryEntry> Directory = new List<DirectoryEntry>();

        public static Data Load(string path)
        {
            return JsonConvert.DeserializeObject<Data>(File.ReadAllText(path));
        }

        public User UserByName(string username)
        {
            return Users.FirstOrDefault(u => u.Username == username);
        }

        public bool IsExtension(string number)
        {
            return Users.Any(u => u.Extension == number) || Extensions.Any(e => e.Number == number);
        }

        /// <summary>The name the PBX shows for a number: the user's, the extension's or the directory's.</summary>
        public string NameOf(string number)
        {
            return Users.FirstOrDefault(u => u.Extension == number)?.FullName
                ?? Extensions.FirstOrDefault(e => e.Number == number)?.Name
                ?? Directory.FirstOrDefault(c => c.Contact == number)?.Name
                ?? number;
        }

        public string Code(string type)
        {
            return FeatureCodes.FirstOrDefault(f => f.ExtensionType == type)?.Extension;
        }
    }

    public class User
    {
        public string Username, Password, Role, Extension, FullName;
        public List<string> Queues = new List<string>();
    }

    public class Extension
    {
        [JsonProperty("extension")] public string Number;
        public string Name;
    }

    public class QueueInfo
    {
        public string Queue, Name;
    }

    public class BreakReason
    {
        public string Id, Description;
    }

    public class FeatureCode
    {
        public string Id, Extension, Name, ExtensionType;
    }

    public class DirectoryEntry
    {
        public string Name, Contact, Department;
    }
}
