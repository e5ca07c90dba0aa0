/*
 * Parses command-line switches once, in the constructor, into a case-insensitive map that
 * GetOption and CheckOption only read.
 */
using System;
using System.Collections.Generic;

namespace IXVEVO.CommonTools.CSI
{
    /// <summary>
    /// Startup switches: /Name or /Name=Value, names case-insensitive.
    /// </summary>
    public class InstallOptions : IInstallOptions
    {
        private readonly Dictionary<string, string> m_options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public InstallOptions(string[] args)
        {
            foreach (string arg in args)
            {
                // Arguments not starting with a slash are skipped.
                if (!arg.StartsWith("/"))
                {
                    continue;
                }
                int equals = arg.IndexOf('=');
                if (equals < 0)
                {
                    m_options[arg.Substring(1)] = string.Empty;
                }
                else
                {
                    // For "/Name=Value" the equals sign is at index 5, so the name is Substring(1,
                    // 4), "Name", and the value is everything after it, which may be empty or hold
                    // more equals signs; a repeated switch keeps its last value.
                    m_options[arg.Substring(1, equals - 1)] = arg.Substring(equals + 1);
                }
            }
        }

        public string GetOption(string name)
        {
            string value;
            return m_options.TryGetValue(name, out value) ? value : null;
        }

        public bool CheckOption(string name)
        {
            return m_options.ContainsKey(name);
        }
    }
}
