// Stand-in for the RSLogix 5000 data model's naming rules (namespace RSLogix5000Interface.NamingRules).
using System;
using System.Collections.Generic;

namespace RSLogix5000Interface.NamingRules
{
    /// <summary>
    /// The structured-text keywords, which RSLogix 5000 does not take as names, whatever the case.
    /// </summary>
    public static class ReservedNames
    {
        private static readonly HashSet<string> words = new HashSet<string>(new string[] {
            "IF", "THEN", "ELSIF", "ELSE", "END_IF", "CASE", "OF", "END_CASE", "FOR", "TO", "BY", "DO", "END_FOR",
            "WHILE", "END_WHILE", "REPEAT", "UNTIL", "END_REPEAT", "EXIT", "RETURN",
            "AND", "OR", "XOR", "NOT", "MOD" }, StringComparer.OrdinalIgnoreCase);

        public static bool Contains(string name)
        {
            return words.Contains(name);
        }
    }
}
