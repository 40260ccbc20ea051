using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CALROREX.Standard.BasicFunc
{
    /// <summary>
    /// Liest eine INI-Datei nach den Windows-Regeln: sections and keys are case-insensitive, lines
    /// starting with ';' are comments, both sides of key=value are trimmed and the first
    /// occurrence of a key wins. The file is read once, in the constructor; a missing file reads
    /// as empty.
    /// </summary>
    public class CIniFile
    {
        private readonly Dictionary<string, Dictionary<string, string>> m_Sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public CIniFile(string fileName)
        {
            if (!File.Exists(fileName))
                return;

            // Windows reads INI files in the ANSI code page unless they start with a byte order mark.
            Dictionary<string, string> section = null;
            foreach (string sRawLine in File.ReadAllLines(fileName, Encoding.GetEncoding(1252)))
            {
                string sLine = sRawLine.Trim();
                if (sLine.Length == 0 || sLine[0] == ';')
                    continue;

                if (sLine[0] == '[')
                {
                    int nClose = sLine.IndexOf(']');
                    string sName = (nClose < 0 ? sLine.Substring(1) : sLine.Substring(1, nClose - 1)).Trim();
                    // A repeated section adds its keys to the first one; keys already read stay.
                    if (!m_Sections.TryGetValue(sName, out section))
                    {
                        section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        m_Sections.Add(sName, section);
                    }
                    continue;
                }

                int nEqual = sLine.IndexOf('=');
                // Keys before the first section and lines without '=' are ignored.
                if (section == null || nEqual < 0)
                    continue;

                string sKey = sLine.Substring(0, nEqual).Trim();
                string sValue = sLine.Substring(nEqual + 1).Trim();
                // Wie GetPrivateProfileString: umschliessende Anfuehrungszeichen entfallen.
                if (sValue.Length >= 2 && (sValue[0] == '"' || sValue[0] == '\'') && sValue[sValue.Length - 1] == sValue[0])
                    sValue = sValue.Substring(1, sValue.Length - 2);
                if (!section.ContainsKey(sKey))
                    section.Add(sKey, sValue);
            }
        }

        public string Read(string section, string key)
        {
            return Read(section, key, "");
        }

        /// <summary>
        /// A key that is present with an empty value gives "", not the default.
        /// </summary>
        public string Read(string section, string key, string defaultValue)
        {
            Dictionary<string, string> keys;
            string sValue;
            if (m_Sections.TryGetValue(section, out keys) && keys.TryGetValue(key, out sValue))
                return sValue;
            return defaultValue;
        }

        /// <summary>
        /// Like Read, but a non-empty value always ends in a directory separator.
        /// </summary>
        public string ReadPath(string section, string key)
        {
            string sPath = Read(section, key);
            if (sPath.Length > 0 && sPath[sPath.Length - 1] != Path.DirectorySeparatorChar)
                sPath += Path.DirectorySeparatorChar;
            return sPath;
        }

        /// <summary>
        /// 1/true/yes/on and 0/false/no/off, in any case; anything else gives the default.
        /// </summary>
        public bool ReadBool(string section, string key, bool defaultValue)
        {
            switch (Read(section, key).ToLowerInvariant())
            {
                case "1": case "true": case "yes": case "on":
                    return true;
                case "0": case "false": case "no": case "off":
                    return false;
                default:
                    return defaultValue;
            }
        }

        /// <summary>
        /// Like GetPrivateProfileInt: the integer at the start of the value, e.g. "3306 ; Port"
        /// gives 3306. The default is returned when the key is missing or the value does not start
        /// with a number.
        /// </summary>
        public int ReadInt32(string section, string key, int defaultValue)
        {
            string sValue = Read(section, key);
            int nDigit = (sValue.Length > 0 && (sValue[0] == '+' || sValue[0] == '-')) ? 1 : 0;
            if (nDigit >= sValue.Length || sValue[nDigit] < '0' || sValue[nDigit] > '9')
                return defaultValue;
            return CBasicFunc.StrToInt32(sValue);
        }
    }
}
