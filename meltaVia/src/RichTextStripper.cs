using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace meltaVia
{
    /// <summary>Turns RTF into plain text: groups that are not text (font table, pictures, ...) are dropped.</summary>
    public static class RichTextStripper
    {
        /// <summary>
        /// Group 1 is a control word, with an optional signed number in group 2 and one trailing
        /// space eaten. Group 3 is a \'hh byte, group 4 a control symbol, group 5 a brace and group
        /// 6 any other single character. Raw CR/LF runs match no group and are dropped.
        /// </summary>
        private static readonly Regex Tokens = new Regex(@"\\([a-z]{1,32})(-?\d{1,10})?[ ]?|\\'([0-9a-f]{2})|\\([^a-z])|([{}])|[\r\n]+|(.)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly string[] Destinations = { "fonttbl", "colortbl", "stylesheet", "info", "pict", "header", "footer", "listtable", "listoverridetable", "rsidtbl", "generator", "themedata", "colorschememapping", "latentstyles", "datastore", "xmlnstbl", "fldinst", "object", "mmathPr" };

        public static string StripRichTextFormat(string inputRtf)
        {
            if (inputRtf == null)
            {
                return null;
            }
            Stack<bool> groups = new Stack<bool>();
            StringBuilder text = new StringBuilder();
            bool ignorable = false;
            int ucskip = 1;
            int curskip = 0;
            foreach (Match match in Tokens.Matches(inputRtf))
            {
                string word = match.Groups[1].Value;
                string arg = match.Groups[2].Value;
                string hex = match.Groups[3].Value;
                string symbol = match.Groups[4].Value;
                string brace = match.Groups[5].Value;
                string character = match.Groups[6].Value;
                if (brace != "")
                {
                    // Any brace, symbol or control word ends a pending fallback skip, so only hex
                    // escapes and plain characters are ever skipped.
                    curskip = 0;
                    if (brace == "{")
                    {
                        groups.Push(ignorable);
                    }
                    else if (groups.Count > 0)
                    {
                        // A closing brace with no open group is ignored instead of popping an
                        // empty stack.
                        ignorable = groups.Pop();
                    }
                }
                else if (symbol != "")
                {
                    curskip = 0;
                    if (symbol == "*")
                    {
                        // \* marks the current group's destination as ignorable, so an unknown
                        // destination such as {\*\foo ...} is skipped up to its closing brace.
                        ignorable = true;
                    }
                    else if (!ignorable)
                    {
                        // \~ becomes a no-break space and an escaped line break becomes a new
                        // line; other symbols such as \{, \} and \\ are kept as the character
                        // itself.
                        text.Append(symbol == "~" ? "\u00A0" : symbol == "\r" || symbol == "\n" ? Environment.NewLine : symbol);
                    }
                }
                else if (word != "")
                {
                    curskip = 0;
                    // Named destinations start skipping even without \*, until the brace that
                    // closes their group.
                    if (Destinations.Contains(word))
                    {
                        ignorable = true;
                    }
                    else if (ignorable)
                    {
                    }
                    else if (word == "par" || word == "line")
                    {
                        text.Append(Environment.NewLine);
                    }
                    else if (word == "tab")
                    {
                        text.Append('\t');
                    }
                    else if (word == "uc" && arg != "")
                    {
                        ucskip = int.Parse(arg);
                    }
                    else if (word == "u" && arg != "")
                    {
                        int code = int.Parse(arg);
                        text.Append((char)(code < 0 ? code + 0x10000 : code));
                        curskip = ucskip;
                    }
                }
                else if (hex != "" || character != "")
                {
                    if (curskip > 0)
                    {
                        curskip--;
                    }
                    else if (!ignorable)
                    {
                        // Hex escapes are read as Windows-1252 bytes whatever code page the RTF
                        // declares; \'e9 gives é.
                        text.Append(hex != "" ? Encoding.GetEncoding(1252).GetString(new[] { Convert.ToByte(hex, 16) }) : character);
                    }
                }
            }
            return text.ToString();
        }
    }
}
