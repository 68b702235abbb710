// Replacement for the Mirage framework's basics the game calls: messages (Mirage.Msg), the log (Mirage.Sys),
// CSV tables (Mirage.Data), Unix time (Mirage.Utils), i18n (Mirage.Unity.I18n) and input (Mirage.Unity.InputEvent).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Mirage.Data;
using Mirage.Unity.Res;

namespace Mirage.Msg
{
    public class MsgData
    {
        private readonly Dictionary<string, object> data = new Dictionary<string, object>();
        public string Name { get; }

        public MsgData(string name) { Name = name; }

        public MsgData SetData(string key, object value)
        {
            data[key] = value;
            return this;
        }

        /// <summary>0 when the key is absent.</summary>
        public int GetInt(string key) => data.TryGetValue(key, out var v) && v != null ? Convert.ToInt32(v, CultureInfo.InvariantCulture) : 0;

        public string GetString(string key) => data.TryGetValue(key, out var v) ? Convert.ToString(v, CultureInfo.InvariantCulture) : null;
    }
}

namespace Mirage.Sys
{
    /// <summary>Debug lines go to standard output, errors to standard error.</summary>
    public static class Log
    {
        public static void Debug(string mes) => Console.WriteLine(mes);
        public static void Error(string mes, object obj = null) => Console.Error.WriteLine(obj == null ? mes : mes + " " + obj);
    }
}

namespace Mirage.Data
{
    /// <summary>
    /// A CSV table (fields may be quoted, "" is a quote). The line before StartLine names the columns; rows start at
    /// StartLine (0-based); the first column is each row's key.
    /// </summary>
    public class CSVData
    {
        private readonly List<string[]> lines;
        private List<string> columns = new List<string>();
        public int StartLine = 1;

        public CSVData(string text) { lines = Parse(text); }

        public void ParseColumnName()
        {
            columns = lines.Count >= StartLine && StartLine > 0 ? lines[StartLine - 1].ToList() : new List<string>();
        }

        public int RowCount => Math.Max(0, lines.Count - StartLine);

        public string GetValue(int row, string column)
        {
            var c = columns.IndexOf(column);
            var line = row >= 0 && row < RowCount ? lines[StartLine + row] : null;
            return line != null && c >= 0 && c < line.Length ? line[c] : null;
        }

        public string GetValue(string key, string column)
        {
            for (var r = 0; r < RowCount; r++)
                if (lines[StartLine + r][0] == key) return GetValue(r, column);
            return null;
        }

        private static List<string[]> Parse(string text)
        {
            var result = new List<string[]>();
            var fields = new List<string>();
            var sb = new StringBuilder();
            var quoted = false;
            for (var i = 0; i <= text.Length; i++)
            {
                var ch = i < text.Length ? text[i] : '\n';
                if (quoted)
                {
                    if (ch == '"' && i + 1 < text.Length && text[i + 1] == '"') { sb.Append('"'); i++; }
                    else if (ch == '"') quoted = false;
                    else sb.Append(ch);
                }
                else if (ch == '"') quoted = true;
                else if (ch == ',') { fields.Add(sb.ToString()); sb.Clear(); }
                else if (ch == '\n')
                {
                    fields.Add(sb.ToString().TrimEnd('\r'));
                    sb.Clear();
                    if (fields.Count > 1 || fields[0] != "") result.Add(fields.ToArray());
                    fields.Clear();
                }
                else sb.Append(ch);
            }
            return result;
        }
    }
}

namespace Mirage.Utils
{
    public static class TimeUtils
    {
        private static long start;

        /// <summary>Unix seconds: the real time at the first call, moved on by the simulated clock.</summary>
        public static int GetTimeStamp()
        {
            if (start == 0) start = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - (long)UnityEngine.Time.timeAsDouble;
            return (int)(start + (long)UnityEngine.Time.timeAsDouble);
        }
    }
}

namespace Mirage.Unity.I18n
{
    /// <summary>Texts from a CSV table with a column per language code.</summary>
    public class I18nManager
    {
        private readonly CSVData csv;
        public string Lang { get; }

        public I18nManager(string lang, CSVData csv, ResManager res)
        {
            Lang = lang;
            this.csv = csv;
        }

        /// <summary>The text of key in the current language, formatted with args; the key itself when there is none.</summary>
        public string GetString(string key, params object[] args)
        {
            var text = csv?.GetValue(key, Lang);
            if (string.IsNullOrEmpty(text)) return key;
            return args == null || args.Length == 0 ? text : string.Format(text, args);
        }
    }
}

namespace Mirage.Unity.InputEvent
{
    /// <summary>Input comes from the host's commands; the manager only has to exist.</summary>
    public class InputEventManager { }
}
