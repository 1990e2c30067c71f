/*
 * Loads settings from the INI file into public static fields, once when the class is first used
 * and again on every reloadingINI call, and writes single keys back with UpdateKeyValue. ReadIni
 * parses the whole file into section and key maps that ignore case, Get pulls one value out with
 * "" as the fallback, and reloadingINI copies the values into the fields. UpdateKeyValue changes
 * only the file, so callers reload to see their change. File reads and rewrites share one lock.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;

namespace TaldeLia
{
    /// <summary>
    /// Settings read from TaldeLia.ini in the program's folder: [SETTINGS] for everything, [DEVICE]
    /// for the three audio devices. A missing key reads as "" (0 or false for the typed ones).
    /// Relative tone paths are taken from the program's folder.
    /// </summary>
    public static class ConfigureProperties
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ConfigureProperties));
        /// <summary>
        /// Held around both the read in ReadIni and the rewrite in UpdateKeyValue, so within this
        /// process a read never overlaps a rewrite of the file.
        /// </summary>
        private static readonly object _iniLock = new object();
        private static readonly string iniPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaldeLia.ini");

        public static string domain = "";
        public static string registrarServer = "";
        public static string transport = "";
        public static string sippassword = "";
        /// <summary>
        /// Not kept in the INI: Login sets it to the logged-in user, and a reload leaves it alone.
        /// </summary>
        public static string username = "";
        /// <summary>
        /// int.TryParse sets the field to 0 when the key is missing or not a whole number.
        /// </summary>
        public static int REGISTRATION_SECONDS;
        public static int RE_REGISTRATION_SECONDS;
        public static string echoCancel = "";
        public static string vad = "";
        public static string defaultCodec = "";
        public static string showVideoCall = "";
        /// <summary>
        /// bool.TryParse accepts only "true" or "false" in any letter case; "1", "yes" or a missing
        /// key give false.
        /// </summary>
        public static bool passivehold;
        public static bool autoanswer;
        public static bool singlemode;
        public static bool showDialer;
        public static bool DSS_API;
        public static bool DSS_BLF;
        public static string dssWidth = "";
        public static string dssHeight = "";
        public static string dssorderbyname = "";
        public static string dssorderbynumber = "";
        public static string appName = "";
        public static string ssl = "";
        public static bool longrbt;
        public static string TONES_RINGING_INCOMING = "";
        public static string TONES_RINGING_OUTGOING = "";
        public static string LONG_TONES_RINGING = "";
        public static string TONES_HOLD_MUSIC = "";
        public static string TONES_REGISTRATION_FAILURE = "";
        public static string ringdevice = "";
        public static string speakerdevice = "";
        public static string microphonedevice = "";

        /// <summary>
        /// Runs before any field is first read, so the fields are already filled; a missing file
        /// logs an error and leaves the strings "", the ints 0 and the bools false.
        /// </summary>
        static ConfigureProperties()
        {
            reloadingINI();
        }

        /// <summary>
        /// Reads the whole INI again into the fields above.
        /// </summary>
        public static void reloadingINI()
        {
            try
            {
                Dictionary<string, Dictionary<string, string>> ini = ReadIni();
                // tone keeps an empty value empty, so an unset tone is never turned into the
                // program folder itself. Path.Combine returns a rooted value unchanged, so
                // "tones\ring.wav" is resolved under the program folder while "D:\ring.wav" is
                // kept as written.
                Func<string, string> s = key => Get(ini, "SETTINGS", key);
                Func<string, string> tone = key => s(key).Equals("") ? "" : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, s(key));

                domain = s("domain");
                registrarServer = s("registrarServer");
                transport = s("transport");
                sippassword = s("sippassword");
                int.TryParse(s("REGISTRATION_SECONDS"), out REGISTRATION_SECONDS);
                int.TryParse(s("RE_REGISTRATION_SECONDS"), out RE_REGISTRATION_SECONDS);
                echoCancel = s("echoCancel");
                vad = s("vad");
                defaultCodec = s("defaultCodec");
                showVideoCall = s("showVideoCall");
                bool.TryParse(s("passivehold"), out passivehold);
                bool.TryParse(s("autoanswer"), out autoanswer);
                bool.TryParse(s("singlemode"), out singlemode);
                bool.TryParse(s("showDialer"), out showDialer);
                bool.TryParse(s("DSS_API"), out DSS_API);
                bool.TryParse(s("DSS_BLF"), out DSS_BLF);
                dssWidth = s("dssWidth");
                dssHeight = s("dssHeight");
                dssorderbyname = s("dssorderbyname");
                dssorderbynumber = s("dssorderbynumber");
                appName = s("appName");
                ssl = s("ssl");
                bool.TryParse(s("longrbt"), out longrbt);
                TONES_RINGING_INCOMING = tone("TONES_RINGING_INCOMING");
                TONES_RINGING_OUTGOING = tone("TONES_RINGING_OUTGOING");
                LONG_TONES_RINGING = tone("LONG_TONES_RINGING");
                TONES_HOLD_MUSIC = tone("TONES_HOLD_MUSIC");
                TONES_REGISTRATION_FAILURE = tone("TONES_REGISTRATION_FAILURE");
                // The audio devices are read from [DEVICE], not [SETTINGS].
                ringdevice = Get(ini, "DEVICE", "ringdevice");
                speakerdevice = Get(ini, "DEVICE", "speakerdevice");
                microphonedevice = Get(ini, "DEVICE", "microphonedevice");
                log.Info("Configuration loaded from " + iniPath + " domain:" + domain + ", transport:" + transport);
            }
            catch (Exception ex)
            {
                // An exception part way through leaves the fields before it with new values and
                // the rest with their old ones.
                log.Error(string.Format("Error in reloadingINI Error:{0}", ex));
            }
        }

        /// <summary>
        /// Writes one key into the INI file, adding the key or the section when missing. The fields
        /// change only on the next reloadingINI().
        /// </summary>
        public static void UpdateKeyValue(string section, string key, string value)
        {
            try
            {
                lock (_iniLock)
                {
                    List<string> lines = File.Exists(iniPath) ? new List<string>(File.ReadAllLines(iniPath)) : new List<string>();
                    string current = null;
                    // -1 means no non-blank line has been seen in the section yet. A value of 0 or
                    // more is the index just after the section's last non-blank line. -2 means the
                    // key was found and replaced in place.
                    int insertAt = -1;
                    for (int i = 0; i < lines.Count; i++)
                    {
                        string line = lines[i].Trim();
                        if (line.StartsWith("[") && line.EndsWith("]"))
                        {
                            // Section names are trimmed and compared without regard to case, so "[
                            // settings ]" is the same section as [SETTINGS].
                            current = line.Substring(1, line.Length - 2).Trim();
                            continue;
                        }
                        if (!string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
                            continue;
                        // Only non-blank lines move the insert point. With "[SETTINGS]",
                        // "domain=a", "" and "[DEVICE]", a new SETTINGS key goes in at index 2,
                        // after domain=a and before the blank line.
                        if (line.Length > 0)
                            insertAt = i + 1;
                        int eq = line.IndexOf('=');
                        if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                        {
                            // Only the first matching line is rewritten, using the caller's
                            // spelling of the key, and the scan stops there.
                            lines[i] = key + "=" + value;
                            insertAt = -2;
                            break;
                        }
                    }
                    if (insertAt == -1)
                    {
                        // The section has no entries yet, or does not exist.
                        int header = lines.FindIndex(l => string.Equals(l.Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase));
                        // When the section does not exist, its header is appended at the end of
                        // the file and the key goes on the line after it.
                        if (header < 0)
                        {
                            lines.Add("[" + section + "]");
                            header = lines.Count - 1;
                        }
                        insertAt = header + 1;
                    }
                    // -2 skips insertion because the key was already replaced.
                    if (insertAt >= 0)
                        lines.Insert(insertAt, key + "=" + value);
                    // Rewrites the whole file. Comments and other sections are kept as they were,
                    // apart from leading and trailing spaces.
                    File.WriteAllLines(iniPath, lines);
                }
                log.Info("Configuration updated [" + section + "] " + key + "=" + value);
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the caller cannot tell that the write
                // failed.
                log.Error(string.Format("Error in UpdateKeyValue [{0}] {1} Error:{2}", section, key, ex));
            }
        }

        /// <summary>
        /// Skips blank lines and lines starting with ";" or "#". Lines before the first header, and
        /// lines with no '=' or with '=' first, are ignored. A repeated section is merged into the
        /// first one, and a repeated key keeps its last value. Only the first '=' splits, so
        /// "a=b=c" gives key a the value "b=c".
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> ReadIni()
        {
            var ini = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            lock (_iniLock)
            {
                if (!File.Exists(iniPath))
                {
                    log.Error("Configuration file not found: " + iniPath);
                    // A missing file gives an empty map, so every Get returns "".
                    return ini;
                }
                Dictionary<string, string> current = null;
                foreach (string raw in File.ReadAllLines(iniPath))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                        continue;
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        string name = line.Substring(1, line.Length - 2).Trim();
                        if (!ini.TryGetValue(name, out current))
                        {
                            current = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            ini[name] = current;
                        }
                        continue;
                    }
                    int eq = line.IndexOf('=');
                    if (current != null && eq > 0)
                        current[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            return ini;
        }

        private static string Get(Dictionary<string, Dictionary<string, string>> ini, string section, string key)
        {
            Dictionary<string, string> values;
            string value;
            // Returns "" both for a missing key and for an empty value, so callers cannot tell
            // these apart.
            return ini.TryGetValue(section, out values) && values.TryGetValue(key, out value) ? value : "";
        }
    }
}
