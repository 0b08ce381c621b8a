/*
 * Reads and writes small INI settings files for the server and the client. IniStore does the
 * parsing: each call reads the whole file, and Write rewrites it, all under one static lock, so
 * calls in this process never interleave. MSInfoManager owns the data folder. ClientInfoManager
 * rebuilds its file path from that folder on every access, so setting MSInfoManager.Path also
 * moves the client file.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MSLib.MSInfo
{
    /// <summary>A small INI file: sections of key=value lines, read and written whole.</summary>
    internal static class IniStore
    {
        /// <summary>
        /// One lock serves both files and both managers, so even reads of different files wait on
        /// each other. It does not guard against other processes.
        /// </summary>
        private static readonly object m_lock = new object();

        public static string Read(string strFile, string strSection, string strKey)
        {
            lock (m_lock)
            {
                // A missing file reads as an empty string, the same result as a missing section or
                // key.
                if (!File.Exists(strFile))
                {
                    return "";
                }
                // Null until the first header, so key lines before any [section] never match a
                // named section.
                string strCurrent = null;
                foreach (string line in File.ReadAllLines(strFile))
                {
                    string text = line.Trim();
                    // Headers are found on the trimmed line, so "  [COMMON]  " sets the current
                    // section to COMMON.
                    if (text.StartsWith("[") && text.EndsWith("]"))
                    {
                        strCurrent = text.Substring(1, text.Length - 2);
                    }
                    else if (string.Equals(strCurrent, strSection, StringComparison.OrdinalIgnoreCase) && text.Contains("="))
                    {
                        int idx = text.IndexOf('=');
                        // Section and key compare case-insensitively and the first match wins.
                        // With [COMMON] followed by " Language = en ", reading section common, key
                        // LANGUAGE returns en, trimmed on both sides.
                        if (string.Equals(text.Substring(0, idx).Trim(), strKey, StringComparison.OrdinalIgnoreCase))
                        {
                            return text.Substring(idx + 1).Trim();
                        }
                    }
                }
                return "";
            }
        }

        public static void Write(string strFile, string strSection, string strKey, string strValue)
        {
            lock (m_lock)
            {
                List<string> lines = File.Exists(strFile) ? new List<string>(File.ReadAllLines(strFile)) : new List<string>();
                // Finds the first header equal to [strSection], ignoring case. A missing section
                // is appended as a new header at the end of the file.
                int nSection = lines.FindIndex(l => string.Equals(l.Trim(), "[" + strSection + "]", StringComparison.OrdinalIgnoreCase));
                if (nSection < 0)
                {
                    lines.Add("[" + strSection + "]");
                    nSection = lines.Count - 1;
                }
                int nInsert = nSection + 1;
                // Scans only this section, stopping at the next line that starts with '['. nInsert
                // ends just past the section's last line, blank lines included, so a new key lands
                // at the section's end.
                for (int i = nSection + 1; i < lines.Count && !lines[i].Trim().StartsWith("["); i++)
                {
                    int idx = lines[i].IndexOf('=');
                    // idx > 0 skips lines with no '=' or with an empty key. A match is replaced
                    // with strKey's spelling and the new value, and the file is rewritten at once.
                    if (idx > 0 && string.Equals(lines[i].Substring(0, idx).Trim(), strKey, StringComparison.OrdinalIgnoreCase))
                    {
                        lines[i] = strKey + "=" + strValue;
                        File.WriteAllLines(strFile, lines);
                        return;
                    }
                    nInsert = i + 1;
                }
                lines.Insert(nInsert, strKey + "=" + strValue);
                // Creates the folder before writing a possibly new file. The replace branch needs
                // no such step, since a match can only come from lines read from an existing file.
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(strFile)));
                File.WriteAllLines(strFile, lines);
            }
        }
    }

    /// <summary>The client settings file (MediaGateway.ini in the data folder).</summary>
    public class ClientInfoManager
    {
        public const string MediaGatewaySession = "MEDIAGATEWAY";

        /// <summary>
        /// Rebuilt on every access from MSInfoManager.Path.
        /// </summary>
        private static string FilePath { get { return MSInfoManager.Path + "MediaGateway.ini"; } }

        public static string IniReadValue(string strSection, string strKey)
        {
            return IniStore.Read(FilePath, strSection, strKey);
        }

        public static void IniWriteValue(string strSection, string strKey, string strValue)
        {
            IniStore.Write(FilePath, strSection, strKey, strValue);
        }

        public static bool IsExist()
        {
            return File.Exists(FilePath);
        }

        public static void RemoveFile()
        {
            // File.Delete does not throw when the file is already gone.
            File.Delete(FilePath);
        }
    }

    /// <summary>The server's data folder and its settings file (MSInfo.ini).</summary>
    public class MSInfoManager
    {
        public const string CommonSession = "COMMON";
        public const string WatchDogSession = "WATCHDOG";

        /// <summary>
        /// Defaults to the application base directory until Path is set.
        /// </summary>
        private static string m_strPath = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>The data folder, always ending in a separator.</summary>
        public static string Path
        {
            get { return m_strPath; }
            // Appends the platform separator when missing: on Windows, D:\data becomes D:\data\. A
            // value that already ends in a backslash is kept as it is on every platform.
            set { m_strPath = value.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) || value.EndsWith("\\") ? value : value + System.IO.Path.DirectorySeparatorChar; }
        }

        /// <summary>One line a NIC: MAC|IP|gateway|name|...</summary>
        public static string NICInfoPath { get { return Path + "NICInfo.txt"; } }

        /// <summary>
        /// Reads MSInfo.ini in the data folder; SystemControl reads the COMMON section's Language
        /// key this way.
        /// </summary>
        public static string IniReadValue(string strSection, string strKey)
        {
            return IniStore.Read(Path + "MSInfo.ini", strSection, strKey);
        }

        public static void IniWriteValue(string strSection, string strKey, string strValue)
        {
            IniStore.Write(Path + "MSInfo.ini", strSection, strKey, strValue);
        }
    }
}
